/*
 * Stand-in for the native mapping engine (not the engine itself): lidar utilities, each by the
 * plainest rule that gives a right answer on the caller's points (distances in metres, spacing =
 * the median distance from a point to its nearest neighbour):
 *   colorize  each point takes the colour of the first image layer that covers it (8-bit values
 *             widened to 16 bits unless asked to keep them), its intensity from the grey, red,
 *             green or blue of it as asked; points with a colour keep it unless overwriting;
 *   compare   a point of one set with fewer than MinNearbyNewCount points of the other set within
 *             MaxDistResMult x spacing (in 3D) has changed; changed points go to a new point cloud
 *             and are deleted from their own when asked; points outside the other set's bounds
 *             are judged only with LidarCompare_CheckOutsideBounds;
 *   thin      the points of each cell of ResMult x spacing, in order of elevation, keep the
 *             NthCount lowest, highest, middle or at the median percentile, or every Nth, or all
 *             but every Nth (only first returns unless all are kept); into a new cloud, or the
 *             others are deleted;
 *   swath     per cell of GridBinMult x spacing over the bounds, the difference between the
 *             highest and lowest mean elevation of the swaths (point source ids, or layers) with
 *             points there, shaded as elevations are, written as a BMP (and its world and
 *             projection files), and its image layer handed back.
 * Layer and query arguments that the library passes as the address of a one-handle slot are
 * read through it.
 */
#include "gm.h"

#include <float.h>
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* ---- colorize ---- */

typedef struct {
    uint8_t Fields, Flags, IntensityMethod;
    uint64_t NumModifiedPoints;
} GM_LidarColorizeSetup_t;
SIZE_CHECK(GM_LidarColorizeSetup_t, 16);

enum { Colorize_RGB, Colorize_RGBI, Colorize_Inten };
enum { Colorize_OverwriteExisting = 1, Colorize_Keep8BitValues = 2 };
enum { ColorizeInten_Gray, ColorizeInten_Red, ColorizeInten_Green, ColorizeInten_Blue };

static int image_color(void **aImages, uint32_t aCount, const Layer *aFrom, GM_Point_t aPos, uint32_t *aColor)
{
    for (uint32_t i = 0; i < aCount; i++) {
        Layer *image = layer_get(aImages[i]);
        double x = aPos.X, y = aPos.Y, col, row;
        if (image == NULL || image->Colors == NULL || proj_convert(&aFrom->Proj, &image->Proj, &x, &y) != Error_None
            || !grid_locate(image, x, y, &col, &row))
            continue;
        *aColor = image->Colors[(size_t)row * (size_t)image->Width + (size_t)col];
        return 1;
    }
    return 0;
}

static GM_Error_t32 colorize(void **aLayerSlot, void **aQuerySlot, void **aImages, uint32_t aNumImages,
                             GM_LidarColorizeSetup_t *aSetup)
{
    LidarPt *pts;
    size_t num;
    if (aSetup == NULL || aImages == NULL || aNumImages == 0)
        return Error_InvalidParam;
    int images = 0;
    for (uint32_t i = 0; i < aNumImages; i++)
        images |= layer_get(aImages[i]) && ((Layer *)aImages[i])->Colors != NULL;
    if (!images)
        return Error_NotImageLayer;
    GM_Error_t32 err = lidar_points(aLayerSlot, aLayerSlot ? 1 : 0, aQuerySlot, &pts, &num);
    if (err != Error_None)
        return err;
    aSetup->NumModifiedPoints = 0;
    for (size_t i = 0; i < num; i++) {
        GM_LidarPoint_t *p = &pts[i].Layer->Lidar[pts[i].Idx];
        uint32_t c;
        int rgb = aSetup->Fields != Colorize_Inten;
        if ((rgb && (p->Flags & LidarFlags_ColorValid) && !(aSetup->Flags & Colorize_OverwriteExisting))
            || !image_color(aImages, aNumImages, pts[i].Layer, p->Pos, &c))
            continue;
        uint16_t scale = (aSetup->Flags & Colorize_Keep8BitValues) ? 1 : 257;
        uint16_t red = (uint16_t)((c & 0xFF) * scale), green = (uint16_t)((c >> 8 & 0xFF) * scale),
                 blue = (uint16_t)((c >> 16 & 0xFF) * scale);
        if (rgb) {
            p->Red = red;
            p->Green = green;
            p->Blue = blue;
            p->Flags |= LidarFlags_ColorValid;
        }
        if (aSetup->Fields != Colorize_RGB)
            p->Intensity = aSetup->IntensityMethod == ColorizeInten_Red ? red
                         : aSetup->IntensityMethod == ColorizeInten_Green ? green
                         : aSetup->IntensityMethod == ColorizeInten_Blue ? blue
                         : (uint16_t)((red * 30 + green * 59 + blue * 11) / 100);
        p->Flags |= LidarFlags_Modified;
        aSetup->NumModifiedPoints++;
    }
    free(pts);
    return Error_None;
}

EXPORT GM_Error_t32 GM_LidarColorize(void **aLidarLayer, void **aImageLayers, uint32_t aNumImageLayers,
                                     GM_LidarColorizeSetup_t *aSetup, void *aReserved)
{
    if (aLidarLayer == NULL)
        return Error_InvalidParam;
    return colorize(aLidarLayer, NULL, aImageLayers, aNumImageLayers, aSetup);
}

EXPORT GM_Error_t32 GM_LidarColorizeQuery(void **aLidarQuery, void **aImageLayers, uint32_t aNumImageLayers,
                                          GM_LidarColorizeSetup_t *aSetup, void *aReserved)
{
    if (aLidarQuery == NULL)
        return Error_InvalidParam;
    return colorize(NULL, aLidarQuery, aImageLayers, aNumImageLayers, aSetup);
}

/* ---- compare ---- */

typedef struct {
    uint32_t Flags;
    const GM_Rectangle_t *BoundsGlobal;
    float MaxDistResMult;
    uint32_t MinNearbyNewCount;
    const char *NewLayerDesc;
    void *QueryNewComparePoints, *QueryNewCompareToPoints;
    void *NewComparePointsLayer, *NewCompareToPointsLayer;
} GM_LidarCompareSetup_t;
SIZE_CHECK(GM_LidarCompareSetup_t, 64);

enum { Compare_CheckOutsideBounds = 1, Compare_BothDirs = 2, Compare_DelNewPoints = 4, Compare_CreateNewLayers = 8 };

/* The points of aNew that aOld does not explain, into a new cloud when asked. */
static void *changes(const LidarPt *aOld, size_t aNumOld, const LidarPt *aNew, size_t aNumNew,
                     const GM_LidarCompareSetup_t *aSetup)
{
    double reach = aSetup->MaxDistResMult * lidar_spacing(aOld, aNumOld);
    GM_Rectangle_t old;
    lidar_bounds(aOld, aNumOld, &old);
    PtIndex index;
    ptindex_build(&index, aOld, NULL, aNumOld, reach);
    size_t *near = NULL, cap = 0;
    uint64_t count = 0;
    Layer *out = NULL;
    const GM_Rectangle_t *b = aSetup->BoundsGlobal;
    for (size_t i = 0; i < aNumNew; i++) {
        const LidarPt *p = &aNew[i];
        if ((b && (p->CX < b->MinX || p->CX > b->MaxX || p->CY < b->MinY || p->CY > b->MaxY))
            || (!(aSetup->Flags & Compare_CheckOutsideBounds) && (p->X < old.MinX || p->X > old.MaxX || p->Y < old.MinY || p->Y > old.MaxY)))
            continue;
        size_t n = ptindex_near(&index, aOld, p->X, p->Y, reach, &near, &cap), close = 0;
        for (size_t k = 0; k < n; k++)
            close += hypot(hypot(aOld[near[k]].X - p->X, aOld[near[k]].Y - p->Y), aOld[near[k]].Z - p->Z) <= reach;
        if (close >= (aSetup->MinNearbyNewCount ? aSetup->MinNearbyNewCount : 1))
            continue;
        count++;
        GM_LidarPoint_t *point = &p->Layer->Lidar[p->Idx];
        if (aSetup->Flags & Compare_CreateNewLayers) {
            out = out ? out : lidar_layer_new(aSetup->NewLayerDesc ? aSetup->NewLayerDesc : "Changed Points");
            lidar_layer_add(out, point, p->CX, p->CY);
        }
        if (aSetup->Flags & Compare_DelNewPoints)
            point->Flags |= LidarFlags_Deleted;
    }
    char text[96];
    snprintf(text, sizeof(text), "Found %llu changed points", (unsigned long long)count);
    notify_message(text);
    free(near);
    ptindex_free(&index);
    return out;
}

static GM_Error_t32 compare(void **aOldLayers, uint32_t aNumOld, void **aOldSlot, void **aNewLayers, uint32_t aNumNew,
                            void **aNewSlot, GM_LidarCompareSetup_t *aSetup)
{
    LidarPt *old, *new;
    size_t numOld, numNew;
    if (aSetup == NULL || aSetup->MaxDistResMult <= 0)
        return Error_InvalidParam;
    GM_Error_t32 err = lidar_points(aOldLayers, aNumOld, aSetup->QueryNewCompareToPoints ? &aSetup->QueryNewCompareToPoints : aOldSlot,
                                    &old, &numOld);
    if (err != Error_None)
        return err;
    err = lidar_points(aNewLayers, aNumNew, aSetup->QueryNewComparePoints ? &aSetup->QueryNewComparePoints : aNewSlot, &new, &numNew);
    if (err != Error_None) {
        free(old);
        return err;
    }
    aSetup->NewComparePointsLayer = changes(old, numOld, new, numNew, aSetup);
    aSetup->NewCompareToPointsLayer = (aSetup->Flags & Compare_BothDirs) ? changes(new, numNew, old, numOld, aSetup) : NULL;
    free(new);
    free(old);
    return Error_None;
}

EXPORT GM_Error_t32 GM_LidarCompare(void **aLayersToCompareTo, uint32_t aNumLayersToCompareTo, void **aLayersToCompare,
                                    uint32_t aNumLayersToCompare, GM_LidarCompareSetup_t *aSetup, void *aReserved)
{
    if (aLayersToCompareTo == NULL || aNumLayersToCompareTo == 0 || aLayersToCompare == NULL || aNumLayersToCompare == 0)
        return Error_InvalidParam;
    return compare(aLayersToCompareTo, aNumLayersToCompareTo, NULL, aLayersToCompare, aNumLayersToCompare, NULL, aSetup);
}

EXPORT GM_Error_t32 GM_LidarCompareQuery(void **aQueryCompareTo, void **aQueryCompare, GM_LidarCompareSetup_t *aSetup,
                                         void *aReserved)
{
    if (aQueryCompareTo == NULL || aQueryCompare == NULL)
        return Error_InvalidParam;
    return compare(NULL, 0, aQueryCompareTo, NULL, 0, aQueryCompare, aSetup);
}

/* ---- thin ---- */

typedef struct {
    const char *LayerDesc;
    uint32_t MedianPercentile, NthCount;
    double ResMult;
    float ElevResMult;
    uint8_t KeepAllReturns, CreateNewCloud, ThinAlg, HideProgress;
    void *ThinnedLayer;
    uint64_t DeletedCount;
} GM_LidarSpatialThinSetup_t;
SIZE_CHECK(GM_LidarSpatialThinSetup_t, 48);

enum { ThinAlg_Min, ThinAlg_Max, ThinAlg_Med, ThinAlg_3D, ThinAlg_KeepNth, ThinAlg_SkipNth, ThinAlg_NumTypes };

typedef struct { int64_t Cell; double Z; size_t Idx; } ThinEntry;

static int by_cell_then_z(const void *aA, const void *aB)
{
    const ThinEntry *a = aA, *b = aB;
    if (a->Cell != b->Cell)
        return (a->Cell > b->Cell) - (a->Cell < b->Cell);
    return (a->Z > b->Z) - (a->Z < b->Z);
}

/* Whether the i-th of m points of a cell, in order of elevation, stays. */
static int stays(const GM_LidarSpatialThinSetup_t *aSetup, size_t aI, size_t aM)
{
    size_t n = aSetup->NthCount ? aSetup->NthCount : 1, first;
    switch (aSetup->ThinAlg) {
    case ThinAlg_Min: first = 0; break;
    case ThinAlg_Max: first = aM > n ? aM - n : 0; break;
    case ThinAlg_Med: first = aM > n ? (aM - n) / 2 : 0; break;
    case ThinAlg_3D: first = (size_t)floor(fmin(aSetup->MedianPercentile, 100) / 100.0 * (double)(aM - 1)); break;
    case ThinAlg_KeepNth: return aI % n == 0;
    default: return n < 2 || aI % n != n - 1;
    }
    first = first + n > aM ? (aM > n ? aM - n : 0) : first;
    return aI >= first && aI < first + n;
}

EXPORT GM_Error_t32 GM_LidarThin(void **aLayer, GM_LidarSpatialThinSetup_t *aSetup, void *aReserved)
{
    LidarPt *pts;
    size_t num;
    if (aLayer == NULL || aSetup == NULL || aSetup->ResMult <= 0 || aSetup->ThinAlg >= ThinAlg_NumTypes)
        return Error_InvalidParam;
    Layer *layer = layer_get(*aLayer);
    if (layer == NULL)
        return Error_InvalidLayer;
    GM_Error_t32 err = lidar_points(aLayer, 1, NULL, &pts, &num);
    if (err != Error_None)
        return err;
    double cell = aSetup->ResMult * lidar_spacing(pts, num), minX, minY;
    GM_Rectangle_t b;
    lidar_bounds(pts, num, &b);
    minX = b.MinX;
    minY = b.MinY;
    ThinEntry *entries = malloc(sizeof(ThinEntry) * num);
    char *keep = calloc(num, 1);
    size_t n = 0;
    for (size_t i = 0; i < num; i++)
        if (aSetup->KeepAllReturns || layer->Lidar[pts[i].Idx].RetNum <= 1)
            entries[n++] = (ThinEntry){ (int64_t)floor((pts[i].X - minX) / cell) * 4294967296LL + (int64_t)floor((pts[i].Y - minY) / cell),
                                        pts[i].Z, i };
    qsort(entries, n, sizeof(ThinEntry), by_cell_then_z);
    for (size_t start = 0, end; start < n; start = end) {
        for (end = start; end < n && entries[end].Cell == entries[start].Cell; end++)
            ;
        for (size_t i = start; i < end; i++)
            keep[entries[i].Idx] = (char)stays(aSetup, i - start, end - start);
    }
    Layer *out = NULL;
    if (aSetup->CreateNewCloud) {
        char desc[512];
        snprintf(desc, sizeof(desc), "%s (thinned)", layer->Desc ? layer->Desc : "Lidar");
        out = lidar_layer_new(aSetup->LayerDesc ? aSetup->LayerDesc : desc);
        out->Proj = layer->Proj;
    }
    aSetup->DeletedCount = 0;
    for (size_t i = 0; i < num; i++) {
        GM_LidarPoint_t *p = &layer->Lidar[pts[i].Idx];
        if (!keep[i])
            aSetup->DeletedCount++;
        if (out && keep[i])
            lidar_layer_add(out, p, p->Pos.X, p->Pos.Y);
        else if (!out && !keep[i])
            p->Flags |= LidarFlags_Deleted;
    }
    aSetup->ThinnedLayer = out;
    free(keep);
    free(entries);
    free(pts);
    return Error_None;
}

/* ---- swath separation image ---- */

typedef struct {
    uint32_t Flags;
    void **PointCloudLayerList;
    uint32_t PointCloudLayerListCount;
    const GM_Rectangle_t *Bounds;
    uint32_t ClassFilter[8];
    uint32_t ReturnMask;
    uint8_t GridAlg;
    double GridBinMult;
    const char *ShaderName;
} GM_SwathSeparationImageSetup_t;
SIZE_CHECK(GM_SwathSeparationImageSetup_t, 88);

enum { SSI_UseLayerForFlightLine = 1, SSI_SaveWorldFile = 8, SSI_SavePRJFile = 0x10, SSI_LoadGeneratedImage = 0x20 };

typedef struct { int64_t Cell, Swath; double Z; } SwathEntry;

static int by_cell_then_swath(const void *aA, const void *aB)
{
    const SwathEntry *a = aA, *b = aB;
    if (a->Cell != b->Cell)
        return (a->Cell > b->Cell) - (a->Cell < b->Cell);
    return (a->Swath > b->Swath) - (a->Swath < b->Swath);
}

EXPORT GM_Error_t32 GM_CreateSwathSeparationImage(const char *aOutputImageFilename, const GM_SwathSeparationImageSetup_t *aSetup,
                                                  void ***aOutputLayer, void *aReserved)
{
    LidarPt *pts;
    size_t num;
    if (aOutputImageFilename == NULL || aSetup == NULL || aSetup->GridBinMult <= 0)
        return Error_InvalidParam;
    GM_Error_t32 err = lidar_points(aSetup->PointCloudLayerList, aSetup->PointCloudLayerListCount, NULL, &pts, &num);
    if (err != Error_None)
        return err;
    GM_Rectangle_t bounds = { DBL_MAX, DBL_MAX, -DBL_MAX, -DBL_MAX };
    for (size_t i = 0; i < num && aSetup->Bounds == NULL; i++) {
        bounds.MinX = fmin(bounds.MinX, pts[i].CX);
        bounds.MaxX = fmax(bounds.MaxX, pts[i].CX);
        bounds.MinY = fmin(bounds.MinY, pts[i].CY);
        bounds.MaxY = fmax(bounds.MaxY, pts[i].CY);
    }
    if (aSetup->Bounds)
        bounds = *aSetup->Bounds;
    /* the cell in the current projection's units, from its size in metres at the middle */
    double metres = aSetup->GridBinMult * lidar_spacing(pts, num), mx = 0, my = 0, x0, y0, x1, y1;
    for (size_t i = 0; i < num; i++) {
        mx += pts[i].X / num;
        my += pts[i].Y / num;
    }
    lidar_unmetric(mx, my, &x0, &y0);
    lidar_unmetric(mx + metres, my + metres, &x1, &y1);
    double cellX = fabs(x1 - x0), cellY = fabs(y1 - y0);
    int width = (int)fmin(4096, ceil((bounds.MaxX - bounds.MinX) / cellX)), height = (int)fmin(4096, ceil((bounds.MaxY - bounds.MinY) / cellY));
    width = width > 0 ? width : 1;
    height = height > 0 ? height : 1;
    cellX = fmax(cellX, (bounds.MaxX - bounds.MinX) / width);
    cellY = fmax(cellY, (bounds.MaxY - bounds.MinY) / height);
    SwathEntry *entries = malloc(sizeof(SwathEntry) * num);
    size_t n = 0;
    for (size_t i = 0; i < num; i++) {
        const GM_LidarPoint_t *p = &pts[i].Layer->Lidar[pts[i].Idx];
        int col = (int)floor((pts[i].CX - bounds.MinX) / cellX), row = (int)floor((bounds.MaxY - pts[i].CY) / cellY);
        col = col == width ? width - 1 : col;
        row = row == height ? height - 1 : row;
        if (col < 0 || row < 0 || col >= width || row >= height || !((aSetup->ClassFilter[p->Class / 32] >> (p->Class % 32)) & 1)
            || (aSetup->ReturnMask && !(aSetup->ReturnMask & lidar_return_types(p))))
            continue;
        entries[n++] = (SwathEntry){ (int64_t)row * width + col,
                                     (aSetup->Flags & SSI_UseLayerForFlightLine) ? (int64_t)(intptr_t)pts[i].Layer : p->SourceId,
                                     pts[i].Z };
    }
    qsort(entries, n, sizeof(SwathEntry), by_cell_then_swath);
    float *diff = malloc(sizeof(float) * (size_t)width * (size_t)height);
    double most = 0;
    for (long c = 0; c < (long)width * height; c++)
        diff[c] = -1;
    for (size_t start = 0, end; start < n; start = end) {
        double low = DBL_MAX, high = -DBL_MAX;
        int swaths = 0;
        for (end = start; end < n && entries[end].Cell == entries[start].Cell;) {
            size_t from = end;
            double sum = 0;
            for (; end < n && entries[end].Cell == entries[start].Cell && entries[end].Swath == entries[from].Swath; end++)
                sum += entries[end].Z;
            low = fmin(low, sum / (double)(end - from));
            high = fmax(high, sum / (double)(end - from));
            swaths++;
        }
        if (swaths >= 2) {
            diff[entries[start].Cell] = (float)(high - low);
            most = fmax(most, high - low);
        }
    }
    Layer *layer = layer_new(KIND_RASTER, aOutputImageFilename);
    layer->Width = width;
    layer->Height = height;
    layer->Colors = malloc(sizeof(uint32_t) * (size_t)width * (size_t)height);
    for (long c = 0; c < (long)width * height; c++)
        layer->Colors[c] = diff[c] < 0 ? 0 : shade_color(diff[c], 0, most > 0 ? most : 1);
    double geo[6] = { bounds.MinX, cellX, 0, bounds.MaxY, 0, -cellY };
    memcpy(layer->GeoTransform, geo, sizeof(geo));
    GM_Rectangle_t covered = { bounds.MinX, bounds.MaxY - cellY * height, bounds.MinX + cellX * width, bounds.MaxY };
    err = write_image(aOutputImageFilename, Export_BMP, layer->Colors, width, height);
    if (err == Error_None && (aSetup->Flags & SSI_SaveWorldFile))
        err = write_georeference(aOutputImageFilename, &covered, width, height, (aSetup->Flags & SSI_SavePRJFile) != 0);
    if (!(aSetup->Flags & SSI_LoadGeneratedImage))
        layer_hide(layer);
    if (aOutputLayer && *aOutputLayer)
        **aOutputLayer = layer;
    free(diff);
    free(entries);
    free(pts);
    return err;
}
