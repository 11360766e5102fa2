/*
 * Stand-in for the native mapping engine (not the engine itself): lidar classification and
 * feature extraction. The engine's processing is not rebuilt; each step is the plainest rule that
 * gives a right answer on the caller's points (distances in metres, spacing = the median distance
 * from a point to its nearest neighbour):
 *   ground      the lowest point of each cell (ResMult x spacing) is ground unless a cell within
 *               MaxWindowSizeM lies lower than the slope allows (SlopeDeg plus DeltaHeightMinM);
 *               points within DeltaHeightMinM of a ground cell's lowest point become ground;
 *   noise       per bin (MeanGridBinMult x spacing), the mean and deviation of the elevations in
 *               the moving window around it; a point more than MinNoiseStdDev deviations and the
 *               high (low) offset above (below) the mean, or outside the valid elevation or height
 *               range (a range counts when its maximum exceeds its minimum), is high (low) noise;
 *   building/   unclassified points at least MinHeightAboveGround above the nearest ground point:
 *   vegetation  those whose neighbours within a bin fit a plane (RMS within PlanarThresholdM, slope
 *               outside the invalid roof band) are buildings, the others high vegetation;
 *   graph       the same judgement per cluster of points linked within a bin;
 *   poles       clusters of unclassified elevated points no wider than MaxXDisOfGroup, at least
 *               MinHeightOfPole tall, steeper than MinDegreeOfPole and of MinSegmentCount points;
 *   wires       clusters of unclassified points in the height range above ground lying within
 *               MaxDistFromLine of their main axis and at least four times as long as wide.
 * A class of 0 in the pole or powerline setup means the standard class (transmission tower, wire
 * conductor). Each call reports through the message callback how many points it changed.
 * Extraction makes, in new vector layers in the current projection: building outlines (convex
 * hull of each cluster of building points, roof and footprint), trees (the top of each cluster of
 * vegetation points of a tree's width and height), powerlines (the points of each cluster of the
 * powerline class group along its main axis) and poles (the base, or top, of each cluster of
 * tower points), each with its HEIGHT.
 */
#include "gm.h"

#include <float.h>
#include <geos_c.h>
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { Classify_Buildings = 0x2, Classify_HighVeg = 0x4, Classify_Powerline = 0x8, Classify_Pole = 0x40 };
enum { ClassifyGround_ResetGroundPoints = 1, ClassifyGround_KeepNonGroundPoints = 2, ClassifyGround_HideProgress = 16 };
enum { ClassifyNoise_UnclassifiedOnly = 1, ClassifyNoise_NoHighNoise = 2, ClassifyNoise_NoLowNoise = 4,
       ClassifyNoise_ChangeClass = 16, ClassifyNoise_MarkWithheld = 32, ClassifyNoise_MarkDeleted = 64,
       ClassifyNoise_ResetNoisePoints = 128, ClassifyNoise_HideProgress = 512 };
enum { Classify_ResetPoints = 1, Classify_HideProgress = 32 };
enum { LidarResMult_Spacings, LidarResMult_Meters, LidarResMult_Feet };
enum { Class_LowVeg = 3, Class_MedVeg = 4, Class_HighVeg = 5, Class_Building = 6, Class_LowNoise = 7,
       Class_WireConductor = 14, Class_Tower = 15, Class_HighNoise = 18 };

typedef struct {
    uint32_t Flags;
    double ResMult, ConvergencePercent, Curvature;
    int32_t BaseWindowSizePix;
    double DeltaHeightMaxM, DeltaHeightMinM, MaxWindowSizeM, SlopeDeg;
} GM_ClassifyGroundSetup_t;
SIZE_CHECK(GM_ClassifyGroundSetup_t, 72);

typedef struct {
    uint32_t Flags;
    double MeanGridBinMult;
    int32_t MovingWindowSize;
    double MinNoiseStdDev;
    float MinHighNoiseOffsetM, MinLowNoiseOffsetM, MinValidElevM, MaxValidElevM, MinValidHeightM, MaxValidHeightM;
} GM_ClassifyNoiseSetup_t;
SIZE_CHECK(GM_ClassifyNoiseSetup_t, 56);

typedef struct {
    float MeanGridBinMult;
    int32_t GridBinSizeUnits;
    float MinHeightAboveGround, PlanarThresholdM, TreeThresholdM, RoofInvalidMinAngle, RoofInvalidMaxAngle,
        PlanarAngleMaxDiff;
} GM_ClassifyBuildingVegSetup_t;

typedef struct {
    uint32_t Types, Flags;
    GM_ClassifyBuildingVegSetup_t BuildingVegOpts;
} GM_ClassifyNonGroundSetup_t;
SIZE_CHECK(GM_ClassifyNonGroundSetup_t, 40);

typedef struct {
    uint8_t PowerlineClass;
    double BinSizeM;
    float MinHeightAboveGround, MaxHeightAboveGround, MaxGroundPtHeight, MaxVertDiffPerM, MinLineVertDiff,
        MaxDistFromLine;
    double MinAreaSqM;
} GM_ClassifyPowerlineSetup_t;

typedef struct {
    uint8_t PoleLikeObjectClass;
    double BinSizeM;
    float SmoothingDistance;
    int32_t SmoothingVal, MinSegmentCount;
    float MinHeightAboveGround, MaxHeightAboveGround, MinHeightOfPole, MinDegreeOfPole, MaxXDisOfGroup;
    double TruePointSpacing;
    int32_t GroundBase;
} GM_ClassifyPoleLikeObjectSetup_t;

typedef struct {
    uint32_t Types, Flags;
    GM_ClassifyPowerlineSetup_t PowerlineOpts;
    GM_ClassifyPoleLikeObjectSetup_t PoleLikeObjectsOpts;
} GM_ClassifyPolePowerSetup_t;
SIZE_CHECK(GM_ClassifyPolePowerSetup_t, 120);

typedef struct {
    uint32_t Types, Flags;
    struct { float MaxMahalanobisDistance; int32_t MinClusterSize; } SegmentationOpts;
    GM_ClassifyBuildingVegSetup_t BuildingVegOpts;
} GM_ClassifyGraphSetup_t;
SIZE_CHECK(GM_ClassifyGraphSetup_t, 48);

static GM_LidarPoint_t *point(const LidarPt *aPt)
{
    return &aPt->Layer->Lidar[aPt->Idx];
}

static int is_noise(uint8_t aClass)
{
    return aClass == Class_LowNoise || aClass == Class_HighNoise;
}

static int set_class(const LidarPt *aPt, uint8_t aClass)
{
    GM_LidarPoint_t *p = point(aPt);
    if (p->Class == aClass)
        return 0;
    p->Class = aClass;
    p->Flags |= LidarFlags_Modified;
    return 1;
}

static void report(uint64_t aCount, const char *aWhat)
{
    char text[128];
    snprintf(text, sizeof(text), "Classified %llu points as %s", (unsigned long long)aCount, aWhat);
    notify_message(text);
}

static double bin_size(const GM_ClassifyBuildingVegSetup_t *aOpts, double aSpacing)
{
    return aOpts->MeanGridBinMult * (aOpts->GridBinSizeUnits == LidarResMult_Meters ? 1.0
                                     : aOpts->GridBinSizeUnits == LidarResMult_Feet ? 0.3048 : aSpacing);
}

/* ---- ground ---- */

static GM_Error_t32 ground(LidarPt *aPts, size_t aNum, const GM_ClassifyGroundSetup_t *aSetup)
{
    if (aSetup == NULL || aSetup->ResMult <= 0)
        return Error_InvalidParam;
    double cell = aSetup->ResMult * lidar_spacing(aPts, aNum), slope = tan(aSetup->SlopeDeg * M_PI / 180.0);
    GM_Rectangle_t b;
    lidar_bounds(aPts, aNum, &b);
    for (size_t i = 0; i < aNum; i++)
        if ((aSetup->Flags & ClassifyGround_ResetGroundPoints) && point(&aPts[i])->Class == LidarClass_Ground)
            set_class(&aPts[i], 0);
    double minX = b.MinX, minY = b.MinY;
    int cols = (int)floor((b.MaxX - minX) / cell) + 1, rows = (int)floor((b.MaxY - minY) / cell) + 1;
    double *low = malloc(sizeof(double) * (size_t)cols * (size_t)rows);
    int *at = malloc(sizeof(int) * aNum + 1);
    for (long c = 0; c < (long)cols * rows; c++)
        low[c] = DBL_MAX;
    for (size_t i = 0; i < aNum; i++) {
        at[i] = (int)floor((aPts[i].Y - minY) / cell) * cols + (int)floor((aPts[i].X - minX) / cell);
        if (!is_noise(point(&aPts[i])->Class))
            low[at[i]] = fmin(low[at[i]], aPts[i].Z);
    }
    int reach = (int)fmin(16, ceil(aSetup->MaxWindowSizeM / cell));
    char *isGround = calloc((size_t)cols * (size_t)rows, 1);
    for (int r = 0; r < rows; r++)
        for (int c = 0; c < cols; c++) {
            double z = low[r * cols + c];
            isGround[r * cols + c] = z < DBL_MAX;
            for (int dr = -reach; isGround[r * cols + c] && dr <= reach; dr++)
                for (int dc = -reach; dc <= reach; dc++) {
                    int rr = r + dr, cc = c + dc;
                    if (rr < 0 || cc < 0 || rr >= rows || cc >= cols || low[rr * cols + cc] == DBL_MAX)
                        continue;
                    if (low[rr * cols + cc] + slope * cell * hypot(dr, dc) + aSetup->DeltaHeightMinM < z)
                        isGround[r * cols + c] = 0;
                }
        }
    uint64_t count = 0;
    for (size_t i = 0; i < aNum; i++) {
        uint8_t cls = point(&aPts[i])->Class;
        if (!isGround[at[i]] || is_noise(cls) || aPts[i].Z - low[at[i]] > aSetup->DeltaHeightMinM
            || ((aSetup->Flags & ClassifyGround_KeepNonGroundPoints) && cls > LidarClass_Unclassified))
            continue;
        count += set_class(&aPts[i], LidarClass_Ground);
    }
    report(count, "ground");
    free(isGround);
    free(at);
    free(low);
    return Error_None;
}

/* ---- noise ---- */

static GM_Error_t32 noise(LidarPt *aPts, size_t aNum, const GM_ClassifyNoiseSetup_t *aSetup)
{
    if (aSetup == NULL || aSetup->MeanGridBinMult <= 0)
        return Error_InvalidParam;
    double bin = aSetup->MeanGridBinMult * lidar_spacing(aPts, aNum), minZ = DBL_MAX;
    GM_Rectangle_t b;
    lidar_bounds(aPts, aNum, &b);
    for (size_t i = 0; i < aNum; i++)
        minZ = fmin(minZ, aPts[i].Z);
    double minX = b.MinX, minY = b.MinY;
    int cols = (int)floor((b.MaxX - minX) / bin) + 1, rows = (int)floor((b.MaxY - minY) / bin) + 1;
    int half = aSetup->MovingWindowSize > 1 ? aSetup->MovingWindowSize / 2 : 0;
    double *sum = calloc((size_t)cols * (size_t)rows * 3, sizeof(double));
    for (size_t i = 0; i < aNum; i++) {
        double *s = &sum[3 * ((long)floor((aPts[i].Y - minY) / bin) * cols + (long)floor((aPts[i].X - minX) / bin))];
        s[0] += 1;
        s[1] += aPts[i].Z;
        s[2] += aPts[i].Z * aPts[i].Z;
    }
    int elevRange = aSetup->MaxValidElevM > aSetup->MinValidElevM, heightRange = aSetup->MaxValidHeightM > aSetup->MinValidHeightM;
    uint64_t count = 0;
    for (size_t i = 0; i < aNum; i++) {
        GM_LidarPoint_t *p = point(&aPts[i]);
        int already = is_noise(p->Class) || (p->Flags & LidarFlags_Withheld);
        if ((already && !(aSetup->Flags & ClassifyNoise_ResetNoisePoints))
            || ((aSetup->Flags & ClassifyNoise_UnclassifiedOnly) && p->Class > LidarClass_Unclassified && !already))
            continue;
        int col = (int)floor((aPts[i].X - minX) / bin), row = (int)floor((aPts[i].Y - minY) / bin);
        double n = 0, s = 0, s2 = 0, z = aPts[i].Z, h = z - minZ;
        for (int r = row - half; r <= row + half; r++)
            for (int c = col - half; c <= col + half; c++)
                if (r >= 0 && c >= 0 && r < rows && c < cols) {
                    n += sum[3 * (r * cols + c)];
                    s += sum[3 * (r * cols + c) + 1];
                    s2 += sum[3 * (r * cols + c) + 2];
                }
        double mean = s / n, dev = sqrt(fmax(0.0, s2 / n - mean * mean));
        int high = !(aSetup->Flags & ClassifyNoise_NoHighNoise)
                   && ((z - mean > aSetup->MinNoiseStdDev * dev && z - mean >= aSetup->MinHighNoiseOffsetM)
                       || (elevRange && z > aSetup->MaxValidElevM) || (heightRange && h > aSetup->MaxValidHeightM));
        int lowNoise = !high && !(aSetup->Flags & ClassifyNoise_NoLowNoise)
                       && ((mean - z > aSetup->MinNoiseStdDev * dev && mean - z >= aSetup->MinLowNoiseOffsetM)
                           || (elevRange && z < aSetup->MinValidElevM) || (heightRange && h < aSetup->MinValidHeightM));
        if (!high && !lowNoise)
            continue;
        count++;
        if (aSetup->Flags & ClassifyNoise_ChangeClass)
            set_class(&aPts[i], high ? Class_HighNoise : Class_LowNoise);
        if (aSetup->Flags & ClassifyNoise_MarkWithheld)
            p->Flags |= LidarFlags_Withheld;
        if (aSetup->Flags & ClassifyNoise_MarkDeleted)
            p->Flags |= LidarFlags_Deleted;
    }
    report(count, "noise");
    free(sum);
    return Error_None;
}

/* ---- buildings and vegetation ---- */

/* The unclassified points at least aMinHeight above the ground (all but ground and noise reset
 * to never classified first when asked). */
static size_t elevated(LidarPt *aPts, size_t aNum, uint32_t aFlags, double aMinHeight, size_t *aSel, double *aHeights)
{
    size_t n = 0;
    for (size_t i = 0; i < aNum; i++) {
        uint8_t cls = point(&aPts[i])->Class;
        if ((aFlags & Classify_ResetPoints) && cls != LidarClass_Ground && !is_noise(cls))
            set_class(&aPts[i], 0);
    }
    lidar_heights(aPts, aNum, aHeights);
    for (size_t i = 0; i < aNum; i++) {
        uint8_t cls = point(&aPts[i])->Class;
        if (cls <= LidarClass_Unclassified && aHeights[i] >= aMinHeight)
            aSel[n++] = i;
    }
    return n;
}

static int planar(const LidarPt *aPts, const size_t *aIdx, size_t aNum, const GM_ClassifyBuildingVegSetup_t *aOpts)
{
    double slope, rms;
    return lidar_plane(aPts, aIdx, aNum, &slope, &rms) && rms <= aOpts->PlanarThresholdM
           && !(slope >= aOpts->RoofInvalidMinAngle && slope <= aOpts->RoofInvalidMaxAngle);
}

static uint64_t judge(const LidarPt *aPt, int aPlanar, uint32_t aTypes)
{
    if (aPlanar && (aTypes & Classify_Buildings))
        return set_class(aPt, Class_Building);
    if (!aPlanar && (aTypes & Classify_HighVeg))
        return set_class(aPt, Class_HighVeg);
    return 0;
}

static GM_Error_t32 building_veg(LidarPt *aPts, size_t aNum, const GM_ClassifyNonGroundSetup_t *aSetup)
{
    if (aSetup == NULL || !(aSetup->Types & (Classify_Buildings | Classify_HighVeg)))
        return Error_InvalidParam;
    double radius = bin_size(&aSetup->BuildingVegOpts, lidar_spacing(aPts, aNum)), *heights = malloc(sizeof(double) * aNum);
    size_t *sel = malloc(sizeof(size_t) * aNum), *near = NULL, cap = 0;
    size_t numSel = elevated(aPts, aNum, aSetup->Flags, aSetup->BuildingVegOpts.MinHeightAboveGround, sel, heights);
    PtIndex index;
    ptindex_build(&index, aPts, sel, numSel, radius);
    uint64_t count = 0;
    for (size_t i = 0; i < numSel; i++) {
        size_t n = ptindex_near(&index, aPts, aPts[sel[i]].X, aPts[sel[i]].Y, radius, &near, &cap);
        count += judge(&aPts[sel[i]], planar(aPts, near, n, &aSetup->BuildingVegOpts), aSetup->Types);
    }
    report(count, "buildings or vegetation");
    ptindex_free(&index);
    free(near);
    free(sel);
    free(heights);
    return Error_None;
}

/* The selected points that lidar_clusters put in the cluster. */
static size_t members_of(const size_t *aSel, size_t aNumSel, const int *aLabel, size_t aCluster, size_t *aMembers)
{
    size_t n = 0;
    for (size_t i = 0; i < aNumSel; i++)
        if (aLabel[aSel[i]] == (int)aCluster)
            aMembers[n++] = aSel[i];
    return n;
}

/* Types of 0 judge both buildings and vegetation. */
static GM_Error_t32 graph(LidarPt *aPts, size_t aNum, const GM_ClassifyGraphSetup_t *aSetup)
{
    if (aSetup == NULL)
        return Error_InvalidParam;
    uint32_t types = aSetup->Types ? aSetup->Types : Classify_Buildings | Classify_HighVeg;
    double link = bin_size(&aSetup->BuildingVegOpts, lidar_spacing(aPts, aNum)), *heights = malloc(sizeof(double) * aNum);
    size_t *sel = malloc(sizeof(size_t) * aNum), *members = malloc(sizeof(size_t) * aNum);
    int *label = malloc(sizeof(int) * aNum);
    size_t numSel = elevated(aPts, aNum, aSetup->Flags, aSetup->BuildingVegOpts.MinHeightAboveGround, sel, heights);
    size_t clusters = lidar_clusters(aPts, aNum, sel, numSel, link, label);
    uint64_t count = 0;
    for (size_t c = 0; c < clusters; c++) {
        size_t n = members_of(sel, numSel, label, c, members);
        if ((int32_t)n < aSetup->SegmentationOpts.MinClusterSize)
            continue;
        int flat = planar(aPts, members, n, &aSetup->BuildingVegOpts);
        for (size_t i = 0; i < n; i++)
            count += judge(&aPts[members[i]], flat, types);
    }
    report(count, "buildings or vegetation");
    free(label);
    free(members);
    free(sel);
    free(heights);
    return Error_None;
}

/* ---- poles and powerlines ---- */

typedef struct { double MinX, MinY, MaxX, MaxY, MinZ, MaxZ; size_t Count, Top, Base; } Extent;

static void extent_of(const LidarPt *aPts, const size_t *aMembers, size_t aNum, Extent *aOut)
{
    *aOut = (Extent){ DBL_MAX, DBL_MAX, -DBL_MAX, -DBL_MAX, DBL_MAX, -DBL_MAX, aNum, aMembers[0], aMembers[0] };
    for (size_t i = 0; i < aNum; i++) {
        const LidarPt *p = &aPts[aMembers[i]];
        aOut->MinX = fmin(aOut->MinX, p->X);
        aOut->MaxX = fmax(aOut->MaxX, p->X);
        aOut->MinY = fmin(aOut->MinY, p->Y);
        aOut->MaxY = fmax(aOut->MaxY, p->Y);
        if (p->Z < aOut->MinZ)
            aOut->MinZ = p->Z, aOut->Base = aMembers[i];
        if (p->Z > aOut->MaxZ)
            aOut->MaxZ = p->Z, aOut->Top = aMembers[i];
    }
}

/* The main horizontal axis of the points: its length and the largest distance from it. */
static void axis_of(const LidarPt *aPts, const size_t *aMembers, size_t aNum, double *aLength, double *aWidth,
                    double aDir[2])
{
    double mx = 0, my = 0, sxx = 0, sxy = 0, syy = 0, lo = DBL_MAX, hi = -DBL_MAX, wide = 0;
    for (size_t i = 0; i < aNum; i++) {
        mx += aPts[aMembers[i]].X / aNum;
        my += aPts[aMembers[i]].Y / aNum;
    }
    for (size_t i = 0; i < aNum; i++) {
        double x = aPts[aMembers[i]].X - mx, y = aPts[aMembers[i]].Y - my;
        sxx += x * x;
        sxy += x * y;
        syy += y * y;
    }
    double angle = 0.5 * atan2(2 * sxy, sxx - syy);
    aDir[0] = cos(angle);
    aDir[1] = sin(angle);
    for (size_t i = 0; i < aNum; i++) {
        double x = aPts[aMembers[i]].X - mx, y = aPts[aMembers[i]].Y - my, along = x * aDir[0] + y * aDir[1];
        lo = fmin(lo, along);
        hi = fmax(hi, along);
        wide = fmax(wide, fabs(-x * aDir[1] + y * aDir[0]));
    }
    *aLength = hi - lo;
    *aWidth = wide;
}

static GM_Error_t32 pole_power(LidarPt *aPts, size_t aNum, const GM_ClassifyPolePowerSetup_t *aSetup)
{
    if (aSetup == NULL || !(aSetup->Types & (Classify_Pole | Classify_Powerline)))
        return Error_InvalidParam;
    const GM_ClassifyPoleLikeObjectSetup_t *pole = &aSetup->PoleLikeObjectsOpts;
    const GM_ClassifyPowerlineSetup_t *wire = &aSetup->PowerlineOpts;
    double spacing = lidar_spacing(aPts, aNum), *heights = malloc(sizeof(double) * aNum), length, width, dir[2];
    size_t *sel = malloc(sizeof(size_t) * aNum), *members = malloc(sizeof(size_t) * aNum), numSel;
    int *label = malloc(sizeof(int) * aNum);
    uint64_t poles = 0, wires = 0;
    if (aSetup->Types & Classify_Pole) {
        numSel = elevated(aPts, aNum, aSetup->Flags, pole->MinHeightAboveGround, sel, heights);
        size_t clusters = lidar_clusters(aPts, aNum, sel, numSel, fmax(pole->BinSizeM, 1.5 * spacing), label);
        for (size_t c = 0; c < clusters; c++) {
            size_t n = 0;
            Extent e;
            for (size_t i = 0; i < numSel; i++)
                if (label[sel[i]] == (int)c && (pole->MaxHeightAboveGround <= pole->MinHeightAboveGround
                                                || heights[sel[i]] <= pole->MaxHeightAboveGround))
                    members[n++] = sel[i];
            if (n == 0 || (int32_t)n < pole->MinSegmentCount)
                continue;
            extent_of(aPts, members, n, &e);
            double across = fmax(e.MaxX - e.MinX, e.MaxY - e.MinY), tall = e.MaxZ - e.MinZ;
            if (across > pole->MaxXDisOfGroup || tall < pole->MinHeightOfPole
                || atan2(tall, across) * 180.0 / M_PI < pole->MinDegreeOfPole)
                continue;
            for (size_t i = 0; i < n; i++)
                poles += set_class(&aPts[members[i]], pole->PoleLikeObjectClass ? pole->PoleLikeObjectClass : Class_Tower);
        }
    }
    if (aSetup->Types & Classify_Powerline) {
        numSel = 0;
        lidar_heights(aPts, aNum, heights);
        for (size_t i = 0; i < aNum; i++) {
            uint8_t cls = point(&aPts[i])->Class;
            if (cls <= LidarClass_Unclassified && heights[i] >= wire->MinHeightAboveGround
                && (wire->MaxHeightAboveGround <= wire->MinHeightAboveGround || heights[i] <= wire->MaxHeightAboveGround))
                sel[numSel++] = i;
        }
        size_t clusters = lidar_clusters(aPts, aNum, sel, numSel, fmax(wire->BinSizeM, 2 * spacing), label);
        for (size_t c = 0; c < clusters; c++) {
            size_t n = members_of(sel, numSel, label, c, members);
            Extent e;
            extent_of(aPts, members, n, &e);
            axis_of(aPts, members, n, &length, &width, dir);
            if (n < 3 || width > wire->MaxDistFromLine || length < 4 * fmax(width, spacing)
                || (wire->MaxVertDiffPerM > 0 && e.MaxZ - e.MinZ > wire->MaxVertDiffPerM * length))
                continue;
            for (size_t i = 0; i < n; i++)
                wires += set_class(&aPts[members[i]], wire->PowerlineClass ? wire->PowerlineClass : Class_WireConductor);
        }
    }
    report(poles, "poles");
    report(wires, "wires");
    free(label);
    free(members);
    free(sel);
    free(heights);
    return Error_None;
}

/* ---- entry points: a layer list, or the address of a slot holding a query ---- */

typedef enum { Op_Ground, Op_Noise, Op_BuildingVeg, Op_Graph, Op_PolePower } Op;

static GM_Error_t32 classify(void **aLayers, uint32_t aCount, void **aQuerySlot, Op aOp, const void *aSettings)
{
    LidarPt *pts;
    size_t num;
    GM_Error_t32 err = aSettings ? lidar_points(aLayers, aCount, aQuerySlot, &pts, &num) : Error_InvalidParam;
    if (err != Error_None)
        return err;
    int canceled = 0;
    uint32_t op = progress_start("Classifying lidar points", &canceled);
    err = aOp == Op_Ground ? ground(pts, num, aSettings)
        : aOp == Op_Noise ? noise(pts, num, aSettings)
        : aOp == Op_BuildingVeg ? building_veg(pts, num, aSettings)
        : aOp == Op_Graph ? graph(pts, num, aSettings)
        : pole_power(pts, num, aSettings);
    progress_stop(op);
    free(pts);
    return err;
}

EXPORT GM_Error_t32 GM_LidarClassifyGround(void **aLayerList, uint32_t aLayerCount, GM_ClassifyGroundSetup_t *aSettings, void *aReserved)
{
    return classify(aLayerList, aLayerCount, NULL, Op_Ground, aSettings);
}

EXPORT GM_Error_t32 GM_LidarClassifyGroundFromQuery(void **aLidarQuery, GM_ClassifyGroundSetup_t *aSettings, void *aReserved)
{
    return classify(NULL, 0, aLidarQuery, Op_Ground, aSettings);
}

EXPORT GM_Error_t32 GM_LidarClassifyNoise(void **aLayerList, uint32_t aLayerCount, GM_ClassifyNoiseSetup_t *aSettings, void *aReserved)
{
    return classify(aLayerList, aLayerCount, NULL, Op_Noise, aSettings);
}

EXPORT GM_Error_t32 GM_LidarClassifyNoiseFromQuery(void **aLidarQuery, GM_ClassifyNoiseSetup_t *aSettings, void *aReserved)
{
    return classify(NULL, 0, aLidarQuery, Op_Noise, aSettings);
}

EXPORT GM_Error_t32 GM_LidarClassifyBuildingVeg(void **aLayerList, uint32_t aLayerCount, GM_ClassifyNonGroundSetup_t *aSettings,
                                                void *aReserved)
{
    return classify(aLayerList, aLayerCount, NULL, Op_BuildingVeg, aSettings);
}

EXPORT GM_Error_t32 GM_LidarClassifyBuildingVegFromQuery(void **aLidarQuery, GM_ClassifyNonGroundSetup_t *aSettings, void *aReserved)
{
    return classify(NULL, 0, aLidarQuery, Op_BuildingVeg, aSettings);
}

EXPORT GM_Error_t32 GM_LidarClassifyGraph(void **aLayerList, uint32_t aLayerCount, GM_ClassifyGraphSetup_t *aSettings, void *aReserved)
{
    return classify(aLayerList, aLayerCount, NULL, Op_Graph, aSettings);
}

EXPORT GM_Error_t32 GM_LidarClassifyGraphFromQuery(void **aLidarQuery, GM_ClassifyGraphSetup_t *aSettings, void *aReserved)
{
    return classify(NULL, 0, aLidarQuery, Op_Graph, aSettings);
}

EXPORT GM_Error_t32 GM_LidarClassifyPolePower(void **aLayerList, uint32_t aLayerCount, GM_ClassifyPolePowerSetup_t *aSettings,
                                              void *aReserved)
{
    return classify(aLayerList, aLayerCount, NULL, Op_PolePower, aSettings);
}

EXPORT GM_Error_t32 GM_LidarClassifyPolePowerFromQuery(void **aLidarQuery, GM_ClassifyPolePowerSetup_t *aSettings, void *aReserved)
{
    return classify(NULL, 0, aLidarQuery, Op_PolePower, aSettings);
}

/* ---- feature extraction ---- */

typedef struct {
    uint32_t Types, Flags;
    float GridBinMultBuildings;
    int32_t GridBinMultBuildingsUnits;
    float GridBinMultTrees;
    uint16_t BuildingFloorType, BuildingRoofType, BuildingWallType;
    float BuildingMinAreaSqM;
    int32_t SimplifyFootprints;
    float BuildingSimpEps;
    int32_t BuildingSimpEpsUnits, RegularizeFootprints, MinPointsInPlane;
    float MaxDistanceToPlane;
    int32_t CreateGroundFootprints, PinFootprintsToHeight;
    float FootprintHeight, MinFootprintAreaSqM;
    int32_t PseudoMeasurementsAtPlanarIntersections, CreateSideWalls, ColorVertices, IsMeshReconstructed;
    float ReconstructionRate, NormalWeight;
    int32_t MaxIterations;
    float TreeMinWidthM, TreeMaxWidthM, TreeMinHeightM;
    const char *TreeModelName;
    uint16_t TreeType;
    double PowerlineBinSizeM, PowerlineBinMult;
    uint16_t PowerlineClassGroupMask;
    float PowerlineMaxDistFromLineM, PowerlineMaxVertDiffPerM, PowerlineMaxAngleDeltaDeg, PowerLineMaxGapLenM,
        PowerlineMinLineLenM, PowerlineMinLineSegLenM;
    double PoleBinSizeM;
    int32_t PoleMinSegmentCount;
    float PoleMinHeightOfPole, PoleMaxXDisOfGroup;
    int32_t PoleHighPoint;
    uint16_t PoleType;
} GM_LidarExtractSetup_t;
SIZE_CHECK(GM_LidarExtractSetup_t, 208);

enum { Extract_Buildings = 1, Extract_Trees = 2, Extract_Powerlines = 4, Extract_Poles = 8 };
enum { Out_Hulls, Out_Footprints, Out_Walls, Out_Planes, Out_Pole, Out_Powerline, Out_Tree, Out_Count };
enum { LineClass_Powerline = 33 };

static void add_feature(Layer *aLayer, int aType, uint16_t aClass, const GM_Point_t *aPoints, int aCount, double aElev,
                        double aHeight)
{
    char text[32];
    Feature *f = layer_add_feature(aLayer, aType);
    f->Class = aClass;
    f->Outer.NumPoints = aCount;
    f->Outer.Points = malloc(sizeof(GM_Point_t) * (size_t)aCount);
    f->Outer.Elevs = malloc(sizeof(float) * (size_t)aCount);
    memcpy(f->Outer.Points, aPoints, sizeof(GM_Point_t) * (size_t)aCount);
    for (int i = 0; i < aCount; i++)
        f->Outer.Elevs[i] = (float)aElev;
    snprintf(text, sizeof(text), "%.2f", aHeight);
    f->NumAttrs = 1;
    f->Attrs = malloc(sizeof(GM_AttrValue_t));
    f->Attrs[0].Name = gm_strdup("HEIGHT");
    f->Attrs[0].Val = gm_strdup(text);
    Style style;
    class_style(aType, aClass, &style);
    style_copy(aType, &f->Style, &style);
}

static GM_Point_t at_point(const LidarPt *aPt)
{
    return (GM_Point_t){ aPt->CX, aPt->CY };
}

typedef int (*KeepFunc)(uint8_t aClass, const GM_LidarExtractSetup_t *aSetup);

static int keep_building(uint8_t aClass, const GM_LidarExtractSetup_t *aSetup)
{
    return aClass == Class_Building;
}

static int keep_tree(uint8_t aClass, const GM_LidarExtractSetup_t *aSetup)
{
    return aClass == Class_LowVeg || aClass == Class_MedVeg || aClass == Class_HighVeg;
}

static int keep_powerline(uint8_t aClass, const GM_LidarExtractSetup_t *aSetup)
{
    return (lidar_class_group(aClass) & aSetup->PowerlineClassGroupMask) != 0;
}

static int keep_pole(uint8_t aClass, const GM_LidarExtractSetup_t *aSetup)
{
    return aClass == Class_Tower;
}

typedef struct {
    const LidarPt *Pts;
    size_t Num, NumSel, Clusters, *Sel;
    int *Label;
} Groups;

/* The clusters of the points whose class aKeep takes, linked within aLink. */
static void group(Groups *aGroups, const LidarPt *aPts, size_t aNum, KeepFunc aKeep, const GM_LidarExtractSetup_t *aSetup,
                  double aLink)
{
    aGroups->Pts = aPts;
    aGroups->Num = aNum;
    aGroups->Sel = malloc(sizeof(size_t) * aNum);
    aGroups->Label = malloc(sizeof(int) * aNum);
    aGroups->NumSel = 0;
    for (size_t i = 0; i < aNum; i++)
        if (aKeep(point(&aPts[i])->Class, aSetup))
            aGroups->Sel[aGroups->NumSel++] = i;
    aGroups->Clusters = lidar_clusters(aPts, aNum, aGroups->Sel, aGroups->NumSel, aLink, aGroups->Label);
}

static void ungroup(Groups *aGroups)
{
    free(aGroups->Sel);
    free(aGroups->Label);
}

static void extract_buildings(const LidarPt *aPts, size_t aNum, const double *aHeights, const GM_LidarExtractSetup_t *aSetup,
                              double aSpacing, Layer *aHulls, Layer *aFootprints)
{
    Groups g;
    size_t *members = malloc(sizeof(size_t) * aNum);
    double unit = aSetup->GridBinMultBuildingsUnits == LidarResMult_Meters ? 1.0
                : aSetup->GridBinMultBuildingsUnits == LidarResMult_Feet ? 0.3048 : aSpacing;
    group(&g, aPts, aNum, keep_building, aSetup, aSetup->GridBinMultBuildings * unit);
    GEOSContextHandle_t h = GEOS_init_r();
    for (size_t c = 0; c < g.Clusters; c++) {
        size_t n = members_of(g.Sel, g.NumSel, g.Label, c, members);
        GEOSGeometry **points = malloc(sizeof(GEOSGeometry *) * n);
        double ground = 0;
        Extent e;
        extent_of(aPts, members, n, &e);
        for (size_t i = 0; i < n; i++) {
            points[i] = GEOSGeom_createPointFromXY_r(h, aPts[members[i]].X, aPts[members[i]].Y);
            ground += (aPts[members[i]].Z - aHeights[members[i]]) / n;
        }
        GEOSGeometry *all = GEOSGeom_createCollection_r(h, GEOS_MULTIPOINT, points, (unsigned)n);
        GEOSGeometry *hull = GEOSConvexHull_r(h, all);
        double area = 0;
        if (hull && GEOSGeomTypeId_r(h, hull) == GEOS_POLYGON && GEOSArea_r(h, hull, &area) && area >= aSetup->BuildingMinAreaSqM) {
            const GEOSCoordSequence *seq = GEOSGeom_getCoordSeq_r(h, GEOSGetExteriorRing_r(h, hull));
            unsigned size = 0;
            GEOSCoordSeq_getSize_r(h, seq, &size);
            GM_Point_t *ring = malloc(sizeof(GM_Point_t) * size);
            for (unsigned k = 0; k + 1 < size; k++) {
                double x, y;
                GEOSCoordSeq_getXY_r(h, seq, k, &x, &y);
                lidar_unmetric(x, y, &ring[k].X, &ring[k].Y);
            }
            add_feature(aHulls, FT_AREA, aSetup->BuildingRoofType, ring, (int)size - 1, e.MaxZ, e.MaxZ - ground);
            if (aFootprints)
                add_feature(aFootprints, FT_AREA, aSetup->BuildingFloorType, ring, (int)size - 1,
                            aSetup->PinFootprintsToHeight ? aSetup->FootprintHeight : ground, e.MaxZ - ground);
            free(ring);
        }
        if (hull)
            GEOSGeom_destroy_r(h, hull);
        GEOSGeom_destroy_r(h, all);
        free(points);
    }
    GEOS_finish_r(h);
    ungroup(&g);
    free(members);
}

static void extract_trees(const LidarPt *aPts, size_t aNum, const double *aHeights, const GM_LidarExtractSetup_t *aSetup,
                          double aSpacing, Layer *aOut)
{
    Groups g;
    size_t *members = malloc(sizeof(size_t) * aNum);
    group(&g, aPts, aNum, keep_tree, aSetup, aSetup->GridBinMultTrees * aSpacing);
    for (size_t c = 0; c < g.Clusters; c++) {
        Extent e;
        extent_of(aPts, members, members_of(g.Sel, g.NumSel, g.Label, c, members), &e);
        double width = fmax(e.MaxX - e.MinX, e.MaxY - e.MinY), height = aHeights[e.Top];
        if (width < aSetup->TreeMinWidthM || (aSetup->TreeMaxWidthM > 0 && width > aSetup->TreeMaxWidthM)
            || height < aSetup->TreeMinHeightM)
            continue;
        GM_Point_t top = at_point(&aPts[e.Top]);
        add_feature(aOut, FT_POINT, aSetup->TreeType, &top, 1, e.MaxZ, height);
    }
    ungroup(&g);
    free(members);
}

static int by_along(const void *aA, const void *aB)
{
    double a = ((const double *)aA)[0], b = ((const double *)aB)[0];
    return (a > b) - (a < b);
}

static void extract_powerlines(const LidarPt *aPts, size_t aNum, const GM_LidarExtractSetup_t *aSetup, double aSpacing,
                               Layer *aOut)
{
    Groups g;
    size_t *members = malloc(sizeof(size_t) * aNum);
    group(&g, aPts, aNum, keep_powerline, aSetup, fmax(aSetup->PowerlineBinSizeM * aSetup->PowerlineBinMult, 2 * aSpacing));
    for (size_t c = 0; c < g.Clusters; c++) {
        size_t n = members_of(g.Sel, g.NumSel, g.Label, c, members);
        double length, width, dir[2], top = -DBL_MAX;
        axis_of(aPts, members, n, &length, &width, dir);
        if (n < 2 || length < aSetup->PowerlineMinLineLenM)
            continue;
        double (*order)[2] = malloc(sizeof(double[2]) * n);
        for (size_t i = 0; i < n; i++) {
            order[i][0] = aPts[members[i]].X * dir[0] + aPts[members[i]].Y * dir[1];
            order[i][1] = (double)members[i];
            top = fmax(top, aPts[members[i]].Z);
        }
        qsort(order, n, sizeof(double[2]), by_along);
        GM_Point_t *line = malloc(sizeof(GM_Point_t) * n);
        int count = 0;
        double last = order[0][0];
        for (size_t i = 0; i < n; i++)
            if (i == 0 || i == n - 1 || order[i][0] - last >= aSetup->PowerlineMinLineSegLenM) {
                line[count++] = at_point(&aPts[(size_t)order[i][1]]);
                last = order[i][0];
            }
        add_feature(aOut, FT_LINE, LineClass_Powerline, line, count, top, length);
        free(line);
        free(order);
    }
    ungroup(&g);
    free(members);
}

static void extract_poles(const LidarPt *aPts, size_t aNum, const double *aHeights, const GM_LidarExtractSetup_t *aSetup,
                          double aSpacing, Layer *aOut)
{
    Groups g;
    size_t *members = malloc(sizeof(size_t) * aNum);
    group(&g, aPts, aNum, keep_pole, aSetup, fmax(aSetup->PoleBinSizeM, 1.5 * aSpacing));
    for (size_t c = 0; c < g.Clusters; c++) {
        size_t n = members_of(g.Sel, g.NumSel, g.Label, c, members);
        Extent e;
        extent_of(aPts, members, n, &e);
        double across = fmax(e.MaxX - e.MinX, e.MaxY - e.MinY), height = aHeights[e.Top];
        if ((int32_t)n < aSetup->PoleMinSegmentCount || height < aSetup->PoleMinHeightOfPole || across > aSetup->PoleMaxXDisOfGroup)
            continue;
        size_t at = aSetup->PoleHighPoint ? e.Top : e.Base;
        GM_Point_t pos = at_point(&aPts[at]);
        add_feature(aOut, FT_POINT, aSetup->PoleType, &pos, 1, aPts[at].Z, height);
    }
    ungroup(&g);
    free(members);
}

static GM_Error_t32 extract(void **aLayers, uint32_t aCount, void **aQuerySlot, const GM_LidarExtractSetup_t *aSetup,
                            void **aOutput)
{
    static const char *kNames[Out_Count] = { "Building Outlines", "Building Footprints", NULL, NULL, "Poles", "Powerlines",
                                             "Trees" };
    LidarPt *pts;
    size_t num;
    if (aSetup == NULL || aOutput == NULL || aSetup->Types == 0)
        return Error_InvalidParam;
    GM_Error_t32 err = lidar_points(aLayers, aCount, aQuerySlot, &pts, &num);
    if (err != Error_None)
        return err;
    int canceled = 0;
    uint32_t op = progress_start("Extracting lidar features", &canceled);
    double spacing = lidar_spacing(pts, num), *heights = malloc(sizeof(double) * num);
    lidar_heights(pts, num, heights);
    Layer *out[Out_Count] = { NULL };
    int wanted[Out_Count] = { aSetup->Types & Extract_Buildings, (aSetup->Types & Extract_Buildings) && aSetup->CreateGroundFootprints,
                              0, 0, aSetup->Types & Extract_Poles, aSetup->Types & Extract_Powerlines, aSetup->Types & Extract_Trees };
    for (int i = 0; i < Out_Count; i++) {
        if (wanted[i])
            out[i] = GM_CreateCustomVectorLayer(kNames[i], &gCurProj);
        aOutput[i] = out[i];
    }
    if (out[Out_Hulls])
        extract_buildings(pts, num, heights, aSetup, spacing, out[Out_Hulls], out[Out_Footprints]);
    if (out[Out_Tree])
        extract_trees(pts, num, heights, aSetup, spacing, out[Out_Tree]);
    if (out[Out_Powerline])
        extract_powerlines(pts, num, aSetup, spacing, out[Out_Powerline]);
    if (out[Out_Pole])
        extract_poles(pts, num, heights, aSetup, spacing, out[Out_Pole]);
    progress_stop(op);
    free(heights);
    free(pts);
    return Error_None;
}

EXPORT GM_Error_t32 GM_LidarExtractFeatures(void **aLayerList, uint32_t aLayerCount, const GM_LidarExtractSetup_t *aExtractOpts,
                                            void **aOutput, void *aReserved)
{
    return extract(aLayerList, aLayerCount, NULL, aExtractOpts, aOutput);
}

EXPORT GM_Error_t32 GM_LidarExtractFeaturesFromQuery(void **aLidarQuery, const GM_LidarExtractSetup_t *aExtractOpts,
                                                     void **aOutput, void *aReserved)
{
    return extract(NULL, 0, aLidarQuery, aExtractOpts, aOutput);
}
