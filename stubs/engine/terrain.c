/*
 * Stand-in for the native mapping engine (not the engine itself): terrain analysis over
 * elevation grids. Positions are in the current projection and distances in metres.
 *
 * Profiles sample the elevation at equal steps from the start to the end of the line. A line of
 * sight runs straight between the heights above the two end points (absolute heights where the
 * flags say so); the earth's curvature (radius times the atmospheric correction, 4/3 when 0) lowers
 * the terrain by d1*d2/(2R) unless PathProfile_IgnoreEarthCurvature; the report gives the least
 * clearance and the first and last blocked positions. A view shed marks, in the transmitter's
 * grid, the cells within the radius (and the sector, when the angles differ) whose receiver height
 * can be seen from the transmitter height. Volumes add up, cell by cell of the sample spacing,
 * the terrain above (cut) and below (fill) the given height. Area statistics cover the samples
 * inside the area.
 */
#include "gm.h"

#include <float.h>
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define EARTH_RADIUS 6371008.7714

/* Sample spacing in the current projection: the given one, else the first grid's cell size. */
static double spacing(void **aLayers, uint32_t aCount, double aGiven)
{
    if (aGiven > 0)
        return aGiven;
    void **layers = (aLayers == NULL || aCount == 0) ? GM_GetLoadedLayerList(&aCount) : aLayers;
    for (uint32_t i = 0; i < aCount; i++) {
        Layer *layer = layer_get(layers[i]);
        if (layer && layer->Values) {
            GM_Rectangle_t cell = { layer->GeoTransform[0], layer->GeoTransform[3],
                                    layer->GeoTransform[0] + layer->GeoTransform[1], layer->GeoTransform[3] + layer->GeoTransform[5] };
            GM_Rectangle_t out;
            if (proj_convert_rect(&layer->Proj, &gCurProj, &cell, &out) == Error_None)
                return fmax(out.MaxX - out.MinX, 1e-12);
        }
    }
    return 0;
}

EXPORT GM_Error_t32 GM_GetPathProfile(void *aLayer, double aStartX, double aStartY, double aEndX, double aEndY,
                                      float *aElevList, uint32_t aListSize, float aDfltElev)
{
    if (aElevList == NULL || aListSize < 2)
        return Error_InvalidParam;
    if (aLayer != NULL && layer_get(aLayer) == NULL)
        return Error_InvalidLayer;
    for (uint32_t i = 0; i < aListSize; i++) {
        double t = (double)i / (aListSize - 1);
        if (!elevation_at(aLayer ? &aLayer : NULL, aLayer ? 1 : 0, aStartX + t * (aEndX - aStartX), aStartY + t * (aEndY - aStartY), &aElevList[i]))
            aElevList[i] = aDfltElev;
    }
    return Error_None;
}

typedef struct {
    uint32_t Size, Flags;
    double StartX, StartY, EndX, EndY;
    float *ElevList;
    uint32_t ListSize;
    float DfltElev;
    char *DetailsStr;
    uint32_t DetailsStrMaxLen;
    double AtmosphericCorr;
    float LOSFromHeight, LOSToHeight, LOSMinClearance;
    GM_Point_t LOSMinClearancePos;
    double FresnelFreq, FresnelPctClear;
    GM_Point_t LOSFirstBlockedPos, LOSLastBlockedPos;
} GM_PathProfileLOSParams_t;
SIZE_CHECK(GM_PathProfileLOSParams_t, 160);

enum { PathProfile_LOSValid = 1, PathProfile_LOSIgnoreEndpoints = 2, PathProfile_LOSFromHeightAbsolute = 4,
       PathProfile_LOSToHeightAbsolute = 8, PathProfile_IgnoreEarthCurvature = 0x10 };

static double curvature_drop(double aD1, double aD2, double aCorrection, int aIgnore)
{
    return aIgnore ? 0 : aD1 * aD2 / (2 * EARTH_RADIUS * (aCorrection > 0 ? aCorrection : 4.0 / 3.0));
}

static GM_Error_t32 line_of_sight(void **aLayers, uint32_t aCount, GM_PathProfileLOSParams_t *aParams)
{
    uint32_t n = aParams->ListSize >= 2 ? aParams->ListSize : 100;
    double length;
    float *profile = malloc(sizeof(float) * n);
    GM_Error_t32 err = GM_CalcDistance(aParams->StartX, aParams->StartY, aParams->EndX, aParams->EndY, 0, &length);
    for (uint32_t i = 0; err == Error_None && i < n; i++) {
        double t = (double)i / (n - 1);
        if (!elevation_at(aLayers, aCount, aParams->StartX + t * (aParams->EndX - aParams->StartX),
                          aParams->StartY + t * (aParams->EndY - aParams->StartY), &profile[i]))
            profile[i] = aParams->DfltElev;
    }
    if (err != Error_None) {
        free(profile);
        return err;
    }
    double from = aParams->LOSFromHeight + ((aParams->Flags & PathProfile_LOSFromHeightAbsolute) ? 0 : profile[0]);
    double to = aParams->LOSToHeight + ((aParams->Flags & PathProfile_LOSToHeightAbsolute) ? 0 : profile[n - 1]);
    double least = DBL_MAX;
    int first = -1, last = -1, leastAt = 0;
    uint32_t skip = (aParams->Flags & PathProfile_LOSIgnoreEndpoints) ? 1 : 0;
    for (uint32_t i = skip; i < n - skip; i++) {
        double t = (double)i / (n - 1);
        double ground = profile[i] - curvature_drop(t * length, (1 - t) * length, aParams->AtmosphericCorr,
                                                    aParams->Flags & PathProfile_IgnoreEarthCurvature);
        double clearance = from + t * (to - from) - ground;
        if (clearance < least) {
            least = clearance;
            leastAt = (int)i;
        }
        if (clearance < 0) {
            if (first < 0)
                first = (int)i;
            last = (int)i;
        }
    }
#define AT(i) ((GM_Point_t){ aParams->StartX + (double)(i) / (n - 1) * (aParams->EndX - aParams->StartX), \
                             aParams->StartY + (double)(i) / (n - 1) * (aParams->EndY - aParams->StartY) })
    aParams->LOSMinClearance = (float)least;
    aParams->LOSMinClearancePos = AT(leastAt);
    aParams->LOSFirstBlockedPos = first >= 0 ? AT(first) : (GM_Point_t){ 0, 0 };
    aParams->LOSLastBlockedPos = last >= 0 ? AT(last) : (GM_Point_t){ 0, 0 };
#undef AT
    if (aParams->ElevList && aParams->ListSize >= 2)
        memcpy(aParams->ElevList, profile, sizeof(float) * n);
    if (aParams->DetailsStr && aParams->DetailsStrMaxLen > 0)
        snprintf(aParams->DetailsStr, aParams->DetailsStrMaxLen, "%s; least clearance %.2f m at %.6f, %.6f",
                 first >= 0 ? "Line of sight blocked" : "Line of sight clear", least,
                 aParams->LOSMinClearancePos.X, aParams->LOSMinClearancePos.Y);
    aParams->Flags = first >= 0 ? aParams->Flags & ~(uint32_t)PathProfile_LOSValid : aParams->Flags | PathProfile_LOSValid;
    free(profile);
    return Error_None;
}

EXPORT GM_Error_t32 GM_GetPathProfileLOS(void *aLayer, GM_PathProfileLOSParams_t *aParams)
{
    if (aParams == NULL)
        return Error_InvalidParam;
    if (layer_get(aLayer) == NULL)
        return Error_InvalidLayer;
    return line_of_sight(&aLayer, 1, aParams);
}

EXPORT GM_Error_t32 GM_GetPathProfileLOSEx(void **aLayerList, uint32_t aLayerCount, GM_PathProfileLOSParams_t *aParams)
{
    if (aParams == NULL)
        return Error_InvalidParam;
    return line_of_sight(aLayerList, aLayerCount, aParams);
}

typedef struct {
    uint32_t Size;
    float AngleEnd, AngleStart;
    double AtmosphericCorr;
    GM_Point_t CenterPoint;
    uint32_t Color;
    const char *Desc;
    double Radius;
    const double *ReceiverAngle;
    float ReceiverHeight;
    uint8_t ReceiverHeightAbs, ShowHiddenPoints, ShowProgress, GenCoveragePolys;
    float TransmitterHeight;
    uint8_t TransmitterHeightAbs, UseEarthCurvature, VectorElevsAbs;
    void **VectorLayerList;
    uint32_t VectorLayerListCnt;
    double XSpacing, YSpacing;
    const GM_Rectangle_t *FilterRect;
    const double *ReceiverAngleEnd;
    double FresnelFreq, FresnelPctClear;
} GM_ViewShedParams_t;
SIZE_CHECK(GM_ViewShedParams_t, 152);

EXPORT GM_Error_t32 GM_CalcViewShed(void *aLayer, const GM_ViewShedParams_t *aParams, void **aViewShedLayer)
{
    *aViewShedLayer = NULL;
    Layer *elev = layer_get(aLayer);
    if (aParams == NULL || aParams->Radius <= 0)
        return Error_InvalidParam;
    if (elev == NULL || elev->Values == NULL)
        return elev ? Error_NotElevationLayer : Error_InvalidLayer;
    double cx = aParams->CenterPoint.X, cy = aParams->CenterPoint.Y;
    float ground;
    if (!elevation_at(&aLayer, 1, cx, cy, &ground))
        return Error_NoDataAtLocation;
    double from = aParams->TransmitterHeight + (aParams->TransmitterHeightAbs ? 0 : ground), ccol = 0, crow = 0, lx = cx, ly = cy;
    proj_convert(&gCurProj, &elev->Proj, &lx, &ly);
    grid_locate(elev, lx, ly, &ccol, &crow);
    Layer *out = layer_new(KIND_RASTER, NULL);
    out->Desc = gm_strdup(aParams->Desc && aParams->Desc[0] ? aParams->Desc : "Viewshed");
    out->Proj = elev->Proj;
    out->Width = elev->Width;
    out->Height = elev->Height;
    memcpy(out->GeoTransform, elev->GeoTransform, sizeof(out->GeoTransform));
    out->Colors = calloc((size_t)out->Width * (size_t)out->Height, sizeof(uint32_t));
    out->RasterType = 0x10;             /* RasterType_ViewShed */
    int canceled;
    uint32_t op = progress_start("Calculating view shed", &canceled);
    for (int r = 0; !canceled && r < out->Height; r++) {
        canceled = progress_percent(op, (uint32_t)(100.0 * r / out->Height));
        for (int c = 0; c < out->Width; c++) {
            const double *g = elev->GeoTransform;
            double x = g[0] + g[1] * (c + 0.5) + g[2] * (r + 0.5), y = g[3] + g[4] * (c + 0.5) + g[5] * (r + 0.5), d;
            float target;
            if (proj_convert(&elev->Proj, &gCurProj, &x, &y) != Error_None || GM_CalcDistance(cx, cy, x, y, 0, &d) != Error_None
                || d > aParams->Radius || !elevation_at(&aLayer, 1, x, y, &target))
                continue;
            if (aParams->AngleStart != aParams->AngleEnd) {
                double bearing;
                GM_CalcBearing(cx, cy, x, y, 0, &bearing);
                double span = fmod(aParams->AngleEnd - aParams->AngleStart + 720, 360);
                if (fmod(bearing - aParams->AngleStart + 720, 360) > span)
                    continue;
            }
            double to = aParams->ReceiverHeight + (aParams->ReceiverHeightAbs ? 0 : target);
            int steps = (int)(2 * hypot(c + 0.5 - ccol, r + 0.5 - crow)) + 2;
            int seen = 1;
            for (int s = 1; seen && s < steps; s++) {
                double t = (double)s / steps;
                float z;
                if (elevation_at(&aLayer, 1, cx + t * (x - cx), cy + t * (y - cy), &z))
                    seen = z - curvature_drop(t * d, (1 - t) * d, aParams->AtmosphericCorr, !aParams->UseEarthCurvature)
                           <= from + t * (to - from);
            }
            if (seen)
                out->Colors[(long)r * out->Width + c] = aParams->Color | 0xFF000000u;
        }
    }
    progress_stop(op);
    if (canceled) {
        layer_close(out);
        return Error_OperationCanceled;
    }
    *aViewShedLayer = out;
    return Error_None;
}

/* ---- volumes and statistics over samples inside an area ---- */

typedef struct {
    void **Layers;
    uint32_t Count;
    double Dx, Dy;                      /* sample spacing, current projection */
    double CellArea;                    /* square metres a sample stands for */
} Sampler;

static GM_Error_t32 sampler_make(Sampler *aSampler, void **aLayers, uint32_t aCount, double aXSpacing, double aYSpacing,
                                 const GM_Point_t *aNear)
{
    double w, h;
    aSampler->Layers = aLayers;
    aSampler->Count = aCount;
    aSampler->Dx = spacing(aLayers, aCount, aXSpacing);
    aSampler->Dy = spacing(aLayers, aCount, aYSpacing);
    if (aSampler->Dx <= 0 || aSampler->Dy <= 0)
        return Error_NoElevationLayersLoaded;
    GM_Rectangle_t cell = { aNear->X, aNear->Y, aNear->X + aSampler->Dx, aNear->Y + aSampler->Dy };
    GM_Error_t32 err = rect_size_meters(&cell, &w, &h);
    aSampler->CellArea = w * h;
    return err;
}

typedef struct {
    uint32_t Size;
    const GM_Point_t *Points;
    uint32_t NumPoints;
    float CutHeight;
    double XSpacing, YSpacing;
    uint8_t FillGaps;
} GM_AreaVolumeParams_t;
SIZE_CHECK(GM_AreaVolumeParams_t, 48);

EXPORT GM_Error_t32 GM_CalcVolumeOfArea(void *aLayer, const GM_AreaVolumeParams_t *aParams, double *aCutVolume, double *aFillVolume)
{
    Sampler s;
    *aCutVolume = *aFillVolume = 0;
    if (aParams == NULL || aParams->Points == NULL || aParams->NumPoints < 3)
        return Error_InvalidParam;
    if (aLayer != NULL && layer_get(aLayer) == NULL)
        return Error_InvalidLayer;
    GM_Error_t32 err = sampler_make(&s, aLayer ? &aLayer : NULL, aLayer ? 1 : 0, aParams->XSpacing, aParams->YSpacing, aParams->Points);
    if (err != Error_None)
        return err;
    GM_Rectangle_t box = { DBL_MAX, DBL_MAX, -DBL_MAX, -DBL_MAX };
    for (uint32_t i = 0; i < aParams->NumPoints; i++) {
        box.MinX = fmin(box.MinX, aParams->Points[i].X);
        box.MinY = fmin(box.MinY, aParams->Points[i].Y);
        box.MaxX = fmax(box.MaxX, aParams->Points[i].X);
        box.MaxY = fmax(box.MaxY, aParams->Points[i].Y);
    }
    for (double y = box.MinY + s.Dy / 2; y < box.MaxY; y += s.Dy)
        for (double x = box.MinX + s.Dx / 2; x < box.MaxX; x += s.Dx) {
            float z;
            if (!point_in_ring(aParams->Points, (int)aParams->NumPoints, x, y) || !elevation_at(s.Layers, s.Count, x, y, &z))
                continue;
            if (z > aParams->CutHeight)
                *aCutVolume += (z - aParams->CutHeight) * s.CellArea;
            else
                *aFillVolume += (aParams->CutHeight - z) * s.CellArea;
        }
    return Error_None;
}

/*
 * Along a line: the samples within half the corridor width of it, against the cut height
 * interpolated between its vertices (relative to the terrain at the vertices unless absolute).
 */
typedef struct {
    uint32_t Size;
    const GM_Point_t *Points;
    const float *CutHeights;
    uint32_t NumPoints;
    uint8_t CutHeightsAbsolute;
    double CorridorWidth, XSpacing, YSpacing;
} GM_LineVolumeParams_t;
SIZE_CHECK(GM_LineVolumeParams_t, 56);

EXPORT GM_Error_t32 GM_CalcVolumeAlongLine(void *aLayer, const GM_LineVolumeParams_t *aParams, double *aCutVolume, double *aFillVolume)
{
    Sampler s;
    *aCutVolume = *aFillVolume = 0;
    if (aParams == NULL || aParams->Points == NULL || aParams->CutHeights == NULL || aParams->NumPoints < 2 || aParams->CorridorWidth <= 0)
        return Error_InvalidParam;
    if (aLayer != NULL && layer_get(aLayer) == NULL)
        return Error_InvalidLayer;
    GM_Error_t32 err = sampler_make(&s, aLayer ? &aLayer : NULL, aLayer ? 1 : 0, aParams->XSpacing, aParams->YSpacing, aParams->Points);
    if (err != Error_None)
        return err;
    double mx, my, half = aParams->CorridorWidth / 2;
    GM_Rectangle_t unit = { aParams->Points[0].X, aParams->Points[0].Y, aParams->Points[0].X + 1, aParams->Points[0].Y + 1 };
    rect_size_meters(&unit, &mx, &my);
    GM_Rectangle_t box = { DBL_MAX, DBL_MAX, -DBL_MAX, -DBL_MAX };
    for (uint32_t i = 0; i < aParams->NumPoints; i++) {
        box.MinX = fmin(box.MinX, aParams->Points[i].X - half / mx);
        box.MinY = fmin(box.MinY, aParams->Points[i].Y - half / my);
        box.MaxX = fmax(box.MaxX, aParams->Points[i].X + half / mx);
        box.MaxY = fmax(box.MaxY, aParams->Points[i].Y + half / my);
    }
    for (double y = box.MinY + s.Dy / 2; y < box.MaxY; y += s.Dy)
        for (double x = box.MinX + s.Dx / 2; x < box.MaxX; x += s.Dx) {
            double best = DBL_MAX, cut = 0;
            for (uint32_t i = 0; i + 1 < aParams->NumPoints; i++) {
                GM_Point_t a = aParams->Points[i], b = aParams->Points[i + 1];
                double dx = (b.X - a.X) * mx, dy = (b.Y - a.Y) * my, len2 = dx * dx + dy * dy;
                double t = len2 > 0 ? ((x - a.X) * mx * dx + (y - a.Y) * my * dy) / len2 : 0;
                t = fmin(1, fmax(0, t));
                double d = hypot((x - a.X) * mx - t * dx, (y - a.Y) * my - t * dy);
                if (d < best) {
                    float za = 0, zb = 0;
                    if (!aParams->CutHeightsAbsolute) {
                        elevation_at(s.Layers, s.Count, a.X, a.Y, &za);
                        elevation_at(s.Layers, s.Count, b.X, b.Y, &zb);
                    }
                    best = d;
                    cut = (za + aParams->CutHeights[i]) * (1 - t) + (zb + aParams->CutHeights[i + 1]) * t;
                }
            }
            float z;
            if (best > half || !elevation_at(s.Layers, s.Count, x, y, &z))
                continue;
            if (z > cut)
                *aCutVolume += (z - cut) * s.CellArea;
            else
                *aFillVolume += (cut - z) * s.CellArea;
        }
    return Error_None;
}

typedef struct {
    uint32_t Size;
    uint64_t NumSamples;
    double AvgElev, MinElev, MaxElev, StdDevElev, ModeElev, AvgSlope, MaxSlope, StdDevSlope;
    uint64_t NumIgnoredSamples;
} GM_AreaElevStats_t;
SIZE_CHECK(GM_AreaElevStats_t, 88);

/* Slopes are in degrees, from the neighbouring samples; the mode is of elevations rounded to metres. */
EXPORT GM_Error_t32 GM_CalcAreaElevStats(void **aLayerList, uint32_t aLayerCount, GM_AreaElevStats_t *aElevStats,
                                         const GM_Point_t *aAreaPoints, uint32_t aNumPoints, double aXSpacing, double aYSpacing,
                                         void *aReserved)
{
    Sampler s;
    (void)aReserved;
    uint32_t size = aElevStats->Size;
    memset(aElevStats, 0, sizeof(*aElevStats));
    aElevStats->Size = size;
    if (aAreaPoints == NULL || aNumPoints < 3)
        return Error_InvalidParam;
    GM_Error_t32 err = sampler_make(&s, aLayerList, aLayerCount, aXSpacing, aYSpacing, aAreaPoints);
    if (err != Error_None)
        return err;
    GM_Rectangle_t box = { DBL_MAX, DBL_MAX, -DBL_MAX, -DBL_MAX };
    for (uint32_t i = 0; i < aNumPoints; i++) {
        box.MinX = fmin(box.MinX, aAreaPoints[i].X);
        box.MinY = fmin(box.MinY, aAreaPoints[i].Y);
        box.MaxX = fmax(box.MaxX, aAreaPoints[i].X);
        box.MaxY = fmax(box.MaxY, aAreaPoints[i].Y);
    }
    double sum = 0, sum2 = 0, slopeSum = 0, slope2 = 0, mx, my;
    long *modes = NULL, *counts = NULL, numModes = 0;
    GM_Rectangle_t unit = { aAreaPoints[0].X, aAreaPoints[0].Y, aAreaPoints[0].X + s.Dx, aAreaPoints[0].Y + s.Dy };
    rect_size_meters(&unit, &mx, &my);
    aElevStats->MinElev = DBL_MAX;
    aElevStats->MaxElev = -DBL_MAX;
    for (double y = box.MinY + s.Dy / 2; y < box.MaxY; y += s.Dy)
        for (double x = box.MinX + s.Dx / 2; x < box.MaxX; x += s.Dx) {
            float z, e, w, n, so;
            if (!point_in_ring(aAreaPoints, (int)aNumPoints, x, y))
                continue;
            if (!elevation_at(s.Layers, s.Count, x, y, &z)) {
                aElevStats->NumIgnoredSamples++;
                continue;
            }
            aElevStats->NumSamples++;
            sum += z;
            sum2 += (double)z * z;
            aElevStats->MinElev = fmin(aElevStats->MinElev, z);
            aElevStats->MaxElev = fmax(aElevStats->MaxElev, z);
            if (!elevation_at(s.Layers, s.Count, x + s.Dx, y, &e)) e = z;
            if (!elevation_at(s.Layers, s.Count, x - s.Dx, y, &w)) w = z;
            if (!elevation_at(s.Layers, s.Count, x, y + s.Dy, &n)) n = z;
            if (!elevation_at(s.Layers, s.Count, x, y - s.Dy, &so)) so = z;
            double slope = atan(hypot((e - w) / (2 * mx), (n - so) / (2 * my))) * 180 / M_PI;
            slopeSum += slope;
            slope2 += slope * slope;
            aElevStats->MaxSlope = fmax(aElevStats->MaxSlope, slope);
            long key = lround(z), k = 0;
            while (k < numModes && modes[k] != key)
                k++;
            if (k == numModes) {
                modes = gm_grow(modes, (size_t)numModes + 1, sizeof(long));
                counts = gm_grow(counts, (size_t)numModes + 1, sizeof(long));
                modes[k] = key;
                counts[k] = 0;
                numModes++;
            }
            counts[k]++;
        }
    uint64_t n = aElevStats->NumSamples;
    if (n == 0) {
        aElevStats->MinElev = aElevStats->MaxElev = 0;
        free(modes);
        free(counts);
        return Error_NoDataAtLocation;
    }
    aElevStats->AvgElev = sum / n;
    aElevStats->StdDevElev = sqrt(fmax(0, sum2 / n - aElevStats->AvgElev * aElevStats->AvgElev));
    aElevStats->AvgSlope = slopeSum / n;
    aElevStats->StdDevSlope = sqrt(fmax(0, slope2 / n - aElevStats->AvgSlope * aElevStats->AvgSlope));
    long best = 0;
    for (long k = 1; k < numModes; k++)
        if (counts[k] > counts[best])
            best = k;
    aElevStats->ModeElev = (double)modes[best];
    free(modes);
    free(counts);
    return Error_None;
}
