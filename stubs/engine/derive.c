/*
 * Stand-in for the native mapping engine (not the engine itself): layers derived from others,
 * each by the plainest rule that gives a right answer:
 *   contours      line pieces per grid cell (marching squares over cell centres), each with its
 *                 ELEVATION attribute and vertex elevations;
 *   elevation     a grid by inverse distance (power 2) from the elevations of vector features and
 *                 lidar points, and a TIN of their Delaunay triangles (GEOS) when its slot is given;
 *   density       per cell, the points within the kernel radius, weighted by the kernel (circle 1,
 *                 Epanechnikov 1 - (d/r)^2, Gaussian exp(-4.5 (d/r)^2));
 *   roughness     per land-cover cell, the roughness length (m) of its class in the named table
 *                 (NLCD, CORINE summer and winter; other tables are not supported);
 *   watershed     steepest-descent flow over 8 neighbours and its accumulation; stream segments
 *                 where the accumulation reaches the threshold; drainage areas (one area per run of
 *                 cells of one basin in a row) when Watershed_CreateAreas;
 *   equal values  one area per run of equal cells in a row (values binned by ElevDist);
 *   combine       the GM_CombineOp_t8 of two grids, cell by cell over the first one's cells.
 */
#include "gm.h"

#include <float.h>
#include <geos_c.h>
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { RasterType_Density = 4, RasterType_Roughness = 8 };

static void **list_or_loaded(void **aLayers, uint32_t *aCount)
{
    return (aLayers == NULL || *aCount == 0) ? GM_GetLoadedLayerList(aCount) : aLayers;
}

static Layer *new_grid(const Layer *aLike, const char *aDesc, int aWidth, int aHeight, const double aGeo[6])
{
    Layer *out = layer_new(KIND_GRID, NULL);
    out->Desc = gm_strdup(aDesc);
    out->Proj = aLike->Proj;
    out->Width = aWidth;
    out->Height = aHeight;
    memcpy(out->GeoTransform, aGeo, sizeof(double) * 6);
    out->Values = malloc(sizeof(float) * (size_t)aWidth * (size_t)aHeight);
    for (long i = 0; i < (long)aWidth * aHeight; i++)
        out->Values[i] = out->NoData;
    return out;
}

static void cell_centre(const Layer *aLayer, double aCol, double aRow, double *aX, double *aY)
{
    const double *g = aLayer->GeoTransform;
    *aX = g[0] + g[1] * (aCol + 0.5) + g[2] * (aRow + 0.5);
    *aY = g[3] + g[4] * (aCol + 0.5) + g[5] * (aRow + 0.5);
}

static Feature *add_segment(Layer *aLayer, GM_Point_t aA, GM_Point_t aB, uint16_t aClass, double aValue, const char *aAttr)
{
    char text[64];
    Feature *f = layer_add_feature(aLayer, FT_LINE);
    f->Class = aClass;
    f->Outer.NumPoints = 2;
    f->Outer.Points = malloc(2 * sizeof(GM_Point_t));
    f->Outer.Points[0] = aA;
    f->Outer.Points[1] = aB;
    f->Outer.Elevs = malloc(2 * sizeof(float));
    f->Outer.Elevs[0] = f->Outer.Elevs[1] = (float)aValue;
    snprintf(text, sizeof(text), "%g", aValue);
    f->Name = gm_strdup(text);
    f->NumAttrs = 1;
    f->Attrs = malloc(sizeof(GM_AttrValue_t));
    f->Attrs[0].Name = gm_strdup(aAttr);
    f->Attrs[0].Val = gm_strdup(text);
    Style style;
    class_style(FT_LINE, aClass, &style);
    style_copy(FT_LINE, &f->Style, &style);
    return f;
}

/* ---- contours ---- */

typedef struct {
    uint32_t Size;
    const char *Desc;
    GM_Rectangle_t ContourBounds;
    float ContourInterval;
    uint8_t IntervalInFeet, GenerateAreas, GenerateSpotElevs, NumberOnlyLabels, ShowProgress, DisableSmoothing,
        CreateFromAbove, SingleLevelOnly;
    double XSpacing, YSpacing, SimpThreshold;
    uint8_t CreateNonOverlappingAreas;
} GM_ContourParams_t;
SIZE_CHECK(GM_ContourParams_t, 96);

#define LFC_CONTOUR 36

static GM_Point_t crossing(GM_Point_t aA, double aZa, GM_Point_t aB, double aZb, double aLevel)
{
    double t = (aLevel - aZa) / (aZb - aZa);
    return (GM_Point_t){ aA.X + t * (aB.X - aA.X), aA.Y + t * (aB.Y - aA.Y) };
}

static void contour_cell(Layer *aOut, const GM_Point_t aCorner[4], const float aZ[4], double aLevel)
{
    /* corners in order around the cell: top-left, top-right, bottom-right, bottom-left */
    GM_Point_t hits[4];
    int n = 0;
    for (int e = 0; e < 4; e++) {
        int a = e, b = (e + 1) % 4;
        if ((aZ[a] >= aLevel) != (aZ[b] >= aLevel))
            hits[n++] = crossing(aCorner[a], aZ[a], aCorner[b], aZ[b], aLevel);
    }
    if (n == 2)
        add_segment(aOut, hits[0], hits[1], LFC_CONTOUR, aLevel, "ELEVATION");
    else if (n == 4) {
        double centre = (aZ[0] + aZ[1] + aZ[2] + aZ[3]) / 4;
        int pairFirst = (aZ[0] >= aLevel) == (centre >= aLevel);
        add_segment(aOut, hits[0], hits[pairFirst ? 3 : 1], LFC_CONTOUR, aLevel, "ELEVATION");
        add_segment(aOut, hits[2], hits[pairFirst ? 1 : 3], LFC_CONTOUR, aLevel, "ELEVATION");
    }
}

EXPORT GM_Error_t32 GM_GenerateContoursEx(void **aLayerList, uint32_t aLayerCount, GM_ContourParams_t *aParams, void **aContourLayer)
{
    *aContourLayer = NULL;
    if (aParams == NULL || aParams->ContourInterval <= 0)
        return Error_InvalidParam;
    double interval = aParams->ContourInterval * (aParams->IntervalInFeet ? 0.3048 : 1);
    void **layers = list_or_loaded(aLayerList, &aLayerCount);
    const GM_Rectangle_t *b = &aParams->ContourBounds;
    int bounded = b->MaxX > b->MinX && b->MaxY > b->MinY;
    Layer *out = NULL;
    for (uint32_t i = 0; i < aLayerCount; i++) {
        Layer *grid = layer_get(layers[i]);
        if (grid == NULL) {
            if (out)
                layer_close(out);
            return Error_InvalidLayer;
        }
        if (grid->Values == NULL)
            continue;
        if (out == NULL) {
            out = GM_CreateCustomVectorLayer(aParams->Desc && aParams->Desc[0] ? aParams->Desc : "Contours", &grid->Proj);
            out->TypeName = gm_strdup("Contours");
        }
        for (int r = 0; r + 1 < grid->Height; r++)
            for (int c = 0; c + 1 < grid->Width; c++) {
                static const int kDc[4] = { 0, 1, 1, 0 }, kDr[4] = { 0, 0, 1, 1 };
                GM_Point_t corner[4];
                float z[4], lo = FLT_MAX, hi = -FLT_MAX;
                int valid = 1;
                for (int k = 0; k < 4 && valid; k++) {
                    valid = grid_value(grid, c + kDc[k], r + kDr[k], &z[k]);
                    cell_centre(grid, c + kDc[k], r + kDr[k], &corner[k].X, &corner[k].Y);
                    lo = fminf(lo, z[k]);
                    hi = fmaxf(hi, z[k]);
                }
                if (!valid || (bounded && !(corner[0].X >= b->MinX && corner[2].X <= b->MaxX
                                            && fmin(corner[0].Y, corner[2].Y) >= b->MinY && fmax(corner[0].Y, corner[2].Y) <= b->MaxY)))
                    continue;
                for (double level = ceil(lo / interval) * interval; level <= hi; level += interval)
                    contour_cell(out, corner, z, level);
            }
    }
    if (out == NULL)
        return Error_NotElevationLayer;
    *aContourLayer = out;
    return out->NumFeat[FT_LINE] > 0 ? Error_None : Error_GenerateContours;
}

/* ---- elevation grid from features ---- */

typedef struct {
    const char *Desc;
    uint32_t Flags;
    double XRes, YRes;
    int16_t ElevUnits;
    uint8_t GridAlg, LidarField, BandType, LidarBreaklineBinMult;
    const GM_Rectangle_t *Bounds;
    double TightnessMult, GridBinMult, TaperValue;
    struct { uint8_t GapFillAlg; } GapFillSetup;
} GM_GridGenSetup_t;
SIZE_CHECK(GM_GridGenSetup_t, 80);

typedef struct { double X, Y, Z; } Sample;

static void add_sample(Sample **aSamples, size_t *aCount, const Layer *aFrom, const GM_Projection_t *aTo, GM_Point_t aAt, double aZ)
{
    if (proj_convert(&aFrom->Proj, aTo, &aAt.X, &aAt.Y) != Error_None)
        return;
    *aSamples = gm_grow(*aSamples, *aCount + 1, sizeof(Sample));
    (*aSamples)[(*aCount)++] = (Sample){ aAt.X, aAt.Y, aZ };
}

/* The Delaunay triangles of the samples as a layer of areas (GEOS). */
static Layer *make_tin(const Sample *aSamples, size_t aCount, const GM_Projection_t *aProj)
{
    GEOSContextHandle_t h = GEOS_init_r();
    GEOSGeometry **points = malloc(aCount * sizeof(GEOSGeometry *));
    for (size_t i = 0; i < aCount; i++)
        points[i] = GEOSGeom_createPointFromXY_r(h, aSamples[i].X, aSamples[i].Y);
    GEOSGeometry *all = GEOSGeom_createCollection_r(h, GEOS_MULTIPOINT, points, (unsigned)aCount);
    GEOSGeometry *tris = all ? GEOSDelaunayTriangulation_r(h, all, 0, 0) : NULL;
    Layer *tin = tris ? GM_CreateCustomVectorLayer("TIN", aProj) : NULL;
    for (int t = 0; tin && t < GEOSGetNumGeometries_r(h, tris); t++) {
        const GEOSCoordSequence *seq = GEOSGeom_getCoordSeq_r(h, GEOSGetExteriorRing_r(h, GEOSGetGeometryN_r(h, tris, t)));
        Feature *f = layer_add_feature(tin, FT_AREA);
        f->Outer.NumPoints = 3;
        f->Outer.Points = malloc(3 * sizeof(GM_Point_t));
        f->Outer.Elevs = malloc(3 * sizeof(float));
        for (int k = 0; k < 3; k++) {
            GEOSCoordSeq_getXY_r(h, seq, (unsigned)k, &f->Outer.Points[k].X, &f->Outer.Points[k].Y);
            for (size_t i = 0; i < aCount; i++)
                if (aSamples[i].X == f->Outer.Points[k].X && aSamples[i].Y == f->Outer.Points[k].Y)
                    f->Outer.Elevs[k] = (float)aSamples[i].Z;
        }
        Style style;
        class_style(FT_AREA, 0, &style);
        style_copy(FT_AREA, &f->Style, &style);
    }
    if (tris)
        GEOSGeom_destroy_r(h, tris);
    if (all)
        GEOSGeom_destroy_r(h, all);
    free(points);
    GEOS_finish_r(h);
    return tin;
}

EXPORT GM_Error_t32 GM_GenerateElevationGrid(void **aLayerList, uint32_t aLayerCount, const GM_GridGenSetup_t *aSetup,
                                             void **aGridLayer, void **aTinLayer)
{
    Sample *samples = NULL;
    size_t count = 0;
    const Layer *first = NULL;
    *aGridLayer = NULL;
    if (aTinLayer)
        *aTinLayer = NULL;
    if (aSetup == NULL)
        return Error_InvalidParam;
    void **layers = list_or_loaded(aLayerList, &aLayerCount);
    for (uint32_t l = 0; l < aLayerCount; l++) {
        const Layer *layer = layer_get(layers[l]);
        if (layer == NULL) {
            free(samples);
            return Error_InvalidLayer;
        }
        if (first == NULL && (layer->NumFeat[FT_POINT] + layer->NumFeat[FT_LINE] + layer->NumFeat[FT_AREA] > 0 || layer->NumLidar > 0))
            first = layer;
        for (int t = 0; first && t < FT_COUNT; t++)
            for (int i = 0; i < layer->NumFeat[t]; i++) {
                const Feature *f = &layer->Feat[t][i];
                float z;
                for (int p = 0; !f->Deleted && p < f->Outer.NumPoints; p++)
                    if (f->Outer.Elevs)
                        add_sample(&samples, &count, layer, &first->Proj, f->Outer.Points[p], f->Outer.Elevs[p] * elev_unit_meters(layer->ElevUnits));
                    else if (feature_elevation(layer, f, &z) == Error_None)
                        add_sample(&samples, &count, layer, &first->Proj, f->Outer.Points[p], z);
            }
        for (uint64_t i = 0; first && i < layer->NumLidar; i++)
            add_sample(&samples, &count, layer, &first->Proj, layer->Lidar[i].Pos, layer->Lidar[i].ElevMeters);
    }
    if (count < 3) {
        free(samples);
        return Error_NoFeatureElev;
    }
    GM_Rectangle_t box = { DBL_MAX, DBL_MAX, -DBL_MAX, -DBL_MAX };
    for (size_t i = 0; i < count; i++) {
        box.MinX = fmin(box.MinX, samples[i].X);
        box.MinY = fmin(box.MinY, samples[i].Y);
        box.MaxX = fmax(box.MaxX, samples[i].X);
        box.MaxY = fmax(box.MaxY, samples[i].Y);
    }
    if (aSetup->Bounds && proj_convert_rect(&gCurProj, &first->Proj, aSetup->Bounds, &box) != Error_None)
        box = *aSetup->Bounds;
    double dx = aSetup->XRes > 0 ? aSetup->XRes : fmax(box.MaxX - box.MinX, box.MaxY - box.MinY) / 100;
    double dy = aSetup->YRes > 0 ? aSetup->YRes : dx;
    int w = (int)floor((box.MaxX - box.MinX) / dx) + 1, h = (int)floor((box.MaxY - box.MinY) / dy) + 1;
    if (dx <= 0 || (double)w * h > 4e7) {
        free(samples);
        return Error_InvalidParam;
    }
    double geo[6] = { box.MinX - dx / 2, dx, 0, box.MaxY + dy / 2, 0, -dy };
    Layer *grid = new_grid(first, aSetup->Desc && aSetup->Desc[0] ? aSetup->Desc : "Elevation Grid", w, h, geo);
    for (int r = 0; r < h; r++)
        for (int c = 0; c < w; c++) {
            double x, y, num = 0, den = 0;
            cell_centre(grid, c, r, &x, &y);
            for (size_t i = 0; i < count && den >= 0; i++) {
                double d2 = (samples[i].X - x) * (samples[i].X - x) + (samples[i].Y - y) * (samples[i].Y - y);
                if (d2 < 1e-18) {
                    num = samples[i].Z;
                    den = -1;
                } else {
                    num += samples[i].Z / d2;
                    den += 1 / d2;
                }
            }
            grid->Values[(long)r * w + c] = (float)(den < 0 ? num : num / den);
        }
    if (aTinLayer)
        *aTinLayer = make_tin(samples, count, &first->Proj);
    free(samples);
    *aGridLayer = grid;
    return Error_None;
}

/* ---- density ---- */

typedef struct {
    uint32_t Flags;
    uint8_t KernelType;
    double KernelRadius, XSpacing, YSpacing;
} GM_DensityGridParams_t;
SIZE_CHECK(GM_DensityGridParams_t, 32);

EXPORT GM_Error_t32 GM_GenerateDensityGrid(void *aPointLayer, const GM_DensityGridParams_t *aParams, void **aGridLayer)
{
    *aGridLayer = NULL;
    Layer *layer = layer_get(aPointLayer);
    if (layer == NULL)
        return Error_InvalidLayer;
    if (aParams == NULL || aParams->KernelRadius <= 0 || aParams->KernelType > 2)
        return Error_InvalidParam;
    size_t n = (size_t)layer->NumFeat[FT_POINT] + layer->NumLidar;
    GM_Point_t *pts = gm_grow(NULL, n, sizeof(GM_Point_t));
    size_t k = 0;
    for (int i = 0; i < layer->NumFeat[FT_POINT]; i++)
        if (!layer->Feat[FT_POINT][i].Deleted)
            pts[k++] = layer->Feat[FT_POINT][i].Outer.Points[0];
    for (uint64_t i = 0; i < layer->NumLidar; i++)
        pts[k++] = layer->Lidar[i].Pos;
    if (k == 0) {
        free(pts);
        return Error_NothingToExport;
    }
    GM_Rectangle_t box;
    layer_bounds(layer, &box);
    double r = aParams->KernelRadius;
    double dx = aParams->XSpacing > 0 ? aParams->XSpacing : r / 2, dy = aParams->YSpacing > 0 ? aParams->YSpacing : dx;
    int w = (int)floor((box.MaxX - box.MinX) / dx) + 1, h = (int)floor((box.MaxY - box.MinY) / dy) + 1;
    double geo[6] = { box.MinX - dx / 2, dx, 0, box.MaxY + dy / 2, 0, -dy };
    Layer *grid = new_grid(layer, "Density", w, h, geo);
    grid->RasterType = RasterType_Density;
    for (int row = 0; row < h; row++)
        for (int c = 0; c < w; c++) {
            double x, y, sum = 0;
            cell_centre(grid, c, row, &x, &y);
            for (size_t i = 0; i < k; i++) {
                double d = hypot(pts[i].X - x, pts[i].Y - y) / r;
                if (d <= 1)
                    sum += aParams->KernelType == 1 ? 1 : aParams->KernelType == 2 ? 1 - d * d : exp(-4.5 * d * d);
            }
            grid->Values[(long)row * w + c] = (float)sum;
        }
    free(pts);
    *aGridLayer = grid;
    return Error_None;
}

/* ---- roughness ---- */

typedef struct {
    int32_t Table;
    uint32_t Flags;
    GM_Rectangle_t Bounds;
    const uint16_t *Desc;
    double XSpacing, YSpacing;
    uint8_t CreateAreas;
} GM_RoughnessGridParams_t;
SIZE_CHECK(GM_RoughnessGridParams_t, 72);

typedef struct { int Code; float Summer, Winter; } Roughness;

static const Roughness kNlcd[] = {
    { 11, 0.0002f, 0.0002f }, { 12, 0.012f, 0.012f }, { 21, 0.3f, 0.3f }, { 22, 0.4f, 0.4f }, { 23, 0.6f, 0.6f },
    { 24, 1.0f, 1.0f }, { 31, 0.05f, 0.05f }, { 41, 1.0f, 1.0f }, { 42, 1.0f, 1.0f }, { 43, 1.0f, 1.0f },
    { 51, 0.1f, 0.1f }, { 52, 0.15f, 0.15f }, { 71, 0.05f, 0.05f }, { 72, 0.05f, 0.05f }, { 81, 0.1f, 0.1f },
    { 82, 0.1f, 0.1f }, { 90, 0.5f, 0.5f }, { 95, 0.1f, 0.1f }, { 0, 0, 0 } };
static const Roughness kCorine[] = {
    { 111, 1.2f, 1.2f }, { 112, 0.5f, 0.5f }, { 121, 0.5f, 0.5f }, { 122, 0.075f, 0.075f }, { 123, 0.5f, 0.5f },
    { 124, 0.0075f, 0.0075f }, { 131, 0.1f, 0.1f }, { 132, 0.1f, 0.1f }, { 133, 0.3f, 0.3f }, { 141, 0.5f, 0.5f },
    { 142, 0.3f, 0.3f }, { 211, 0.05f, 0.03f }, { 212, 0.05f, 0.03f }, { 213, 0.05f, 0.03f }, { 221, 0.1f, 0.1f },
    { 222, 0.3f, 0.3f }, { 223, 0.3f, 0.3f }, { 231, 0.03f, 0.03f }, { 241, 0.1f, 0.05f }, { 242, 0.3f, 0.3f },
    { 243, 0.3f, 0.3f }, { 244, 0.75f, 0.75f }, { 311, 0.75f, 0.5f }, { 312, 0.75f, 0.75f }, { 313, 0.75f, 0.6f },
    { 321, 0.03f, 0.03f }, { 322, 0.03f, 0.03f }, { 323, 0.5f, 0.5f }, { 324, 0.6f, 0.6f }, { 331, 0.003f, 0.003f },
    { 332, 0.005f, 0.005f }, { 333, 0.01f, 0.01f }, { 334, 0.05f, 0.05f }, { 335, 0.001f, 0.001f },
    { 411, 0.003f, 0.003f }, { 412, 0.003f, 0.003f }, { 421, 0.0005f, 0.0005f }, { 422, 0.0005f, 0.0005f },
    { 423, 0.0005f, 0.0005f }, { 511, 0.001f, 0.001f }, { 512, 0.0002f, 0.0002f }, { 521, 0.0002f, 0.0002f },
    { 522, 0.0002f, 0.0002f }, { 523, 0.0002f, 0.0002f }, { 0, 0, 0 } };

EXPORT GM_Error_t32 GM_GenerateRoughnessGrid(void *aLandCoverLayer, const GM_RoughnessGridParams_t *aParams, void **aGridLayer,
                                             void *aReserved)
{
    (void)aReserved;
    *aGridLayer = NULL;
    Layer *cover = layer_get(aLandCoverLayer);
    if (cover == NULL)
        return Error_InvalidLayer;
    if (aParams == NULL)
        return Error_InvalidParam;
    if (cover->Values == NULL)
        return Error_NotElevationLayer;
    const Roughness *table = aParams->Table == 3 ? kNlcd : aParams->Table <= 1 ? kCorine : NULL;
    if (table == NULL)
        return Error_NotSupported;
    char desc[128] = "Roughness";
    for (int i = 0; aParams->Desc && aParams->Desc[i] && i < 127; i++)
        desc[i] = (char)aParams->Desc[i], desc[i + 1] = '\0';
    Layer *grid = new_grid(cover, desc, cover->Width, cover->Height, cover->GeoTransform);
    grid->RasterType = RasterType_Roughness;
    for (long i = 0; i < (long)cover->Width * cover->Height; i++)
        for (const Roughness *e = table; e->Code != 0; e++)
            if (cover->Values[i] != cover->NoData && (int)cover->Values[i] == e->Code)
                grid->Values[i] = aParams->Table == 1 ? e->Winter : e->Summer;
    *aGridLayer = grid;
    return Error_None;
}

/* ---- runs of equal cells as areas ---- */

static void add_run(Layer *aOut, const Layer *aGrid, int aRow, int aFrom, int aTo, uint16_t aClass, const char *aAttr, const char *aValue)
{
    Feature *f = layer_add_feature(aOut, FT_AREA);
    f->Class = aClass;
    f->Outer.NumPoints = 4;
    f->Outer.Points = malloc(4 * sizeof(GM_Point_t));
    const double *g = aGrid->GeoTransform;
    double cols[4] = { aFrom, aTo + 1, aTo + 1, aFrom }, rows[4] = { aRow, aRow, aRow + 1, aRow + 1 };
    for (int k = 0; k < 4; k++)
        f->Outer.Points[k] = (GM_Point_t){ g[0] + g[1] * cols[k] + g[2] * rows[k], g[3] + g[4] * cols[k] + g[5] * rows[k] };
    f->Name = gm_strdup(aValue);
    f->NumAttrs = 1;
    f->Attrs = malloc(sizeof(GM_AttrValue_t));
    f->Attrs[0].Name = gm_strdup(aAttr);
    f->Attrs[0].Val = gm_strdup(aValue);
    Style style;
    class_style(FT_AREA, aClass, &style);
    style_copy(FT_AREA, &f->Style, &style);
}

/* ---- watershed ---- */

typedef struct { uint32_t Flags, StreamThreshold; } GM_WatershedParams_t;
enum { Watershed_CreateAreas = 2 };
#define LFC_STREAM 15

EXPORT GM_Error_t32 GM_GenerateWatershed(void **aLayerList, uint32_t aLayerCount, const GM_WatershedParams_t *aParams,
                                         void **aStreamLayer, void **aDrainageAreaLayer, void *aReserved)
{
    static const int kDc[8] = { -1, 0, 1, 1, 1, 0, -1, -1 }, kDr[8] = { -1, -1, -1, 0, 1, 1, 1, 0 };
    (void)aReserved;
    *aStreamLayer = *aDrainageAreaLayer = NULL;
    if (aParams == NULL)
        return Error_InvalidParam;
    void **layers = list_or_loaded(aLayerList, &aLayerCount);
    Layer *grid = NULL;
    for (uint32_t i = 0; i < aLayerCount && grid == NULL; i++) {
        Layer *layer = layer_get(layers[i]);
        if (layer == NULL)
            return Error_InvalidLayer;
        if (layer->Values)
            grid = layer;
    }
    if (grid == NULL)
        return Error_NoElevationLayersLoaded;
    long n = (long)grid->Width * grid->Height;
    long *down = malloc(sizeof(long) * n), *order = malloc(sizeof(long) * n), *basin = malloc(sizeof(long) * n);
    double *acc = calloc((size_t)n, sizeof(double));
    float *z = malloc(sizeof(float) * n);
    long valid = 0;
    for (long i = 0; i < n; i++) {
        down[i] = -1;
        if (grid_value(grid, (int)(i % grid->Width), (int)(i / grid->Width), &z[i]))
            order[valid++] = i;
        else
            z[i] = NAN;
    }
    for (long k = 0; k < valid; k++) {
        long i = order[k], c = i % grid->Width, r = i / grid->Width;
        double best = 0;
        for (int d = 0; d < 8; d++) {
            long cc = c + kDc[d], rr = r + kDr[d];
            if (cc < 0 || rr < 0 || cc >= grid->Width || rr >= grid->Height || isnan(z[rr * grid->Width + cc]))
                continue;
            double drop = (z[i] - z[rr * grid->Width + cc]) / hypot(kDc[d], kDr[d]);
            if (drop > best) {
                best = drop;
                down[i] = rr * grid->Width + cc;
            }
        }
    }
    /* accumulate from the highest cell down */
    for (long a = 1; a < valid; a++)
        for (long b = a; b > 0 && z[order[b - 1]] < z[order[b]]; b--) {
            long t = order[b];
            order[b] = order[b - 1];
            order[b - 1] = t;
        }
    for (long k = 0; k < valid; k++) {
        acc[order[k]] += 1;
        if (down[order[k]] >= 0)
            acc[down[order[k]]] += acc[order[k]];
    }
    uint32_t threshold = aParams->StreamThreshold ? aParams->StreamThreshold : 2;
    Layer *streams = GM_CreateCustomVectorLayer("Streams", &grid->Proj);
    for (long k = 0; k < valid; k++) {
        long i = order[k];
        if (acc[i] < threshold || down[i] < 0)
            continue;
        GM_Point_t a, b;
        cell_centre(grid, (double)(i % grid->Width), (double)(i / grid->Width), &a.X, &a.Y);
        cell_centre(grid, (double)(down[i] % grid->Width), (double)(down[i] / grid->Width), &b.X, &b.Y);
        add_segment(streams, a, b, LFC_STREAM, acc[i], "FLOW_ACCUM");
    }
    *aStreamLayer = streams;
    if (aParams->Flags & Watershed_CreateAreas) {
        Layer *areas = GM_CreateCustomVectorLayer("Drainage Areas", &grid->Proj);
        for (long i = 0; i < n; i++) {
            long at = i;
            while (!isnan(z[at]) && down[at] >= 0)
                at = down[at];
            basin[i] = isnan(z[i]) ? -1 : at;
        }
        for (int r = 0; r < grid->Height; r++)
            for (int c = 0; c < grid->Width;) {
                long id = basin[(long)r * grid->Width + c];
                int end = c;
                while (end + 1 < grid->Width && basin[(long)r * grid->Width + end + 1] == id)
                    end++;
                if (id >= 0) {
                    char text[32];
                    snprintf(text, sizeof(text), "%ld", id);
                    add_run(areas, grid, r, c, end, 0, "BASIN", text);
                }
                c = end + 1;
            }
        *aDrainageAreaLayer = areas;
    }
    free(down);
    free(order);
    free(basin);
    free(acc);
    free(z);
    return Error_None;
}

/* ---- equal-value areas ---- */

typedef struct {
    uint32_t Flags;
    const char *ValAttrName;
    uint16_t AreaType;
    int32_t ColorDist;
    double ElevDist, SlopeDist;
    GM_Rectangle_t Bounds;
    const uint32_t *ColorList;
    uint32_t ColorListSize;
    const char *ValAttrFormat, *LayerDesc;
    double ElevRangeHigh, ElevRangeLow, MinHoleSizeSqM, MinAreaSizeSqM, SimplifyMult;
    uint8_t SmoothCount;
} GM_EqualValueAreaSetup_t;
SIZE_CHECK(GM_EqualValueAreaSetup_t, 152);

/* The key a cell is grouped by (its binned value or its colour); 0 when it takes no part. */
static int equal_key(const Layer *aGrid, const GM_EqualValueAreaSetup_t *aSetup, int aCol, int aRow, double *aKey)
{
    float v;
    if (aGrid->Colors) {
        uint32_t c = aGrid->Colors[(long)aRow * aGrid->Width + aCol] & 0xFFFFFF;
        int keep = aSetup->ColorListSize == 0;
        for (uint32_t i = 0; i < aSetup->ColorListSize; i++) {
            uint32_t w = aSetup->ColorList[i] & 0xFFFFFF;
            int d = 0;
            for (int s = 0; s < 24; s += 8)
                d = d > abs((int)(c >> s & 0xFF) - (int)(w >> s & 0xFF)) ? d : abs((int)(c >> s & 0xFF) - (int)(w >> s & 0xFF));
            if (d <= aSetup->ColorDist) {
                keep = 1;
                c = w;
            }
        }
        *aKey = c;
        return keep;
    }
    if (!grid_value(aGrid, aCol, aRow, &v))
        return 0;
    if (aSetup->ElevRangeHigh > aSetup->ElevRangeLow && (v < aSetup->ElevRangeLow || v > aSetup->ElevRangeHigh))
        return 0;
    *aKey = aSetup->ElevDist > 0 ? floor(v / aSetup->ElevDist) * aSetup->ElevDist : v;
    return 1;
}

EXPORT GM_Error_t32 GM_GenerateAreasFromEqualValues(void *aLayer, const GM_EqualValueAreaSetup_t *aSetup, void **aCreatedLayer)
{
    *aCreatedLayer = NULL;
    Layer *grid = layer_get(aLayer);
    if (grid == NULL)
        return Error_InvalidLayer;
    if (aSetup == NULL || (aSetup->ColorList == NULL && aSetup->ColorListSize > 0))
        return Error_InvalidParam;
    if (grid->Width <= 0)
        return Error_NotRasterLayer;
    Layer *out = GM_CreateCustomVectorLayer(aSetup->LayerDesc && aSetup->LayerDesc[0] ? aSetup->LayerDesc : "Equal Value Areas", &grid->Proj);
    const char *attr = aSetup->ValAttrName && aSetup->ValAttrName[0] ? aSetup->ValAttrName : "VALUE";
    const GM_Rectangle_t *b = &aSetup->Bounds;
    for (int r = 0; r < grid->Height; r++)
        for (int c = 0; c < grid->Width;) {
            double key, next, x, y;
            cell_centre(grid, c, r, &x, &y);
            int inside = !(b->MaxX > b->MinX) || (x >= b->MinX && x <= b->MaxX && y >= b->MinY && y <= b->MaxY);
            if (!inside || !equal_key(grid, aSetup, c, r, &key)) {
                c++;
                continue;
            }
            int end = c;
            while (end + 1 < grid->Width && equal_key(grid, aSetup, end + 1, r, &next) && next == key)
                end++;
            char text[64];
            if (grid->Colors)
                snprintf(text, sizeof(text), "#%02X%02X%02X", (int)key & 0xFF, (int)key >> 8 & 0xFF, (int)key >> 16 & 0xFF);
            else
                snprintf(text, sizeof(text), aSetup->ValAttrFormat && aSetup->ValAttrFormat[0] ? aSetup->ValAttrFormat : "%g", key);
            add_run(out, grid, r, c, end, aSetup->AreaType, attr, text);
            c = end + 1;
        }
    *aCreatedLayer = out;
    return out->NumFeat[FT_AREA] > 0 ? Error_None : Error_GenAreas;
}

/* ---- combining two grids ---- */

typedef struct {
    void *Layer1, *Layer2;
    uint8_t CombineOp;
    uint32_t Flags;
    double AddValue;
} GM_GridCombineSetup_t;
SIZE_CHECK(GM_GridCombineSetup_t, 32);

enum { CombineOp_FillGaps = 1 };

/* One cell of an operation; 0 when the result has no data. */
static int combine(int aOp, int aHas1, double aV1, int aHas2, double aV2, double aAdd, double *aOut)
{
    switch (aOp) {
    case 8: *aOut = aV1; return aHas1 && aHas2;                     /* FilterKeepFirstIfSecond */
    case 9: *aOut = aV1; return aHas1 && aHas2 && aV1 > aV2;        /* KeepFirstIfGTSecond */
    case 10: *aOut = aV1; return aHas1 && aHas2 && aV1 < aV2;       /* KeepFirstIfLTSecond */
    case 11: *aOut = aV1; return aHas1 && aHas2 && aV2 > aAdd;      /* KeepFirstIfSecondGTVal */
    case 12: *aOut = aV1; return aHas1 && aHas2 && aV2 < aAdd;      /* KeepFirstIfSecondLTVal */
    case 13: *aOut = aV1; return aHas1 && !aHas2;                   /* FilterKeepFirstIfNotSecond */
    case 14: *aOut = aHas1 + aHas2; return 1;                       /* CountValid */
    }
    if (!aHas1 || !aHas2)
        return 0;
    switch (aOp) {
    case 0: *aOut = aV1 + aV2; return 1;
    case 1: *aOut = aV1 - aV2; return 1;
    case 2: *aOut = fmax(0, aV1 - aV2); return 1;
    case 3: *aOut = (aV1 + aV2) / 2; return 1;
    case 4: *aOut = fmin(aV1, aV2); return 1;
    case 5: *aOut = fmax(aV1, aV2); return 1;
    case 6: *aOut = aV1 * aV2; return 1;
    case 7: *aOut = aV1 / aV2; return aV2 != 0;
    }
    return 0;
}

EXPORT GM_Error_t32 GM_CombineTerrainLayers(const GM_GridCombineSetup_t *aSetup, void **aCombinedLayer, void *aReserved)
{
    (void)aReserved;
    *aCombinedLayer = NULL;
    if (aSetup == NULL || aSetup->CombineOp > 14)
        return Error_InvalidParam;
    Layer *a = layer_get(aSetup->Layer1), *b = layer_get(aSetup->Layer2);
    if (a == NULL || b == NULL)
        return Error_InvalidLayer;
    if (a->Values == NULL || b->Values == NULL)
        return Error_NotElevationLayer;
    Layer *out = new_grid(a, "Combined", a->Width, a->Height, a->GeoTransform);
    for (int r = 0; r < a->Height; r++)
        for (int c = 0; c < a->Width; c++) {
            double x, y, col, row, v;
            float v1 = 0, v2 = 0;
            int has1 = grid_value(a, c, r, &v1), has2 = 0;
            cell_centre(a, c, r, &x, &y);
            if (proj_convert(&a->Proj, &b->Proj, &x, &y) == Error_None && grid_locate(b, x, y, &col, &row))
                has2 = grid_value(b, (int)col, (int)row, &v2);
            if ((aSetup->Flags & CombineOp_FillGaps) && aSetup->CombineOp <= 7 && has1 != has2) {
                v1 = has1 ? v1 : v2;
                v2 = has2 ? v2 : v1;
                has1 = has2 = 1;
            }
            if (combine(aSetup->CombineOp, has1, v1, has2, v2, aSetup->AddValue, &v))
                out->Values[(long)r * a->Width + c] = (float)v;
        }
    *aCombinedLayer = out;
    return Error_None;
}
