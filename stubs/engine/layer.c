/*
 * Stand-in for the native mapping engine (not the engine itself): the layer object, layer info,
 * the list of loaded layers, and placing a layer by ground control points.
 *
 * A layer handle is a pointer to a Layer. Closing frees what the layer holds but keeps the
 * Layer itself, marked closed, so a handle closed before (the wrapper may close one twice) is
 * still safe to look at.
 */
#include "gm.h"

#include <float.h>
#include <math.h>
#include <stdlib.h>
#include <string.h>

static Layer **sOpen;                   /* loaded layers, in load order */
static uint32_t sNumOpen;
static Layer **sAll;                    /* every layer ever made, open or closed */
static size_t sNumAll;

Layer *layer_new(int aKind, const char *aFilename)
{
    Layer *layer = calloc(1, sizeof(Layer));
    layer->Kind = aKind;
    layer->Enabled = 1;
    layer->Proj = gCurProj;
    layer->NoData = -9999.0f;
    layer->GeoTransform[1] = 1.0;
    layer->GeoTransform[5] = -1.0;
    layer->RasterOpts.Size = sizeof(GM_RasterDisplayOptions_t);
    layer->ElevOverrides.Scale = 1.0;
    if (aFilename != NULL) {
        const char *slash = strrchr(aFilename, '/');
        layer->Filename = gm_strdup(aFilename);
        layer->Desc = gm_strdup(slash ? slash + 1 : aFilename);
    }
    sAll = gm_grow(sAll, sNumAll + 1, sizeof(Layer *));
    sAll[sNumAll++] = layer;
    sOpen = gm_grow(sOpen, sNumOpen + 1, sizeof(Layer *));
    sOpen[sNumOpen++] = layer;
    return layer;
}

Layer *layer_get(void *aHandle)
{
    for (size_t i = 0; aHandle != NULL && i < sNumAll; i++)
        if (sAll[i] == aHandle)
            return sAll[i]->Closed ? NULL : sAll[i];
    return NULL;
}

Feature *layer_add_feature(Layer *aLayer, int aType)
{
    aLayer->Feat[aType] = gm_grow(aLayer->Feat[aType], aLayer->NumFeat[aType] + 1, sizeof(Feature));
    Feature *feature = &aLayer->Feat[aType][aLayer->NumFeat[aType]++];
    memset(feature, 0, sizeof(*feature));
    return feature;
}

static void grow_rect(GM_Rectangle_t *aRect, double aX, double aY)
{
    if (aX < aRect->MinX) aRect->MinX = aX;
    if (aX > aRect->MaxX) aRect->MaxX = aX;
    if (aY < aRect->MinY) aRect->MinY = aY;
    if (aY > aRect->MaxY) aRect->MaxY = aY;
}

/* Bounds of everything the layer holds, in its own projection; all zero when it is empty. */
void layer_bounds(Layer *aLayer, GM_Rectangle_t *aRect)
{
    GM_Rectangle_t r = { DBL_MAX, DBL_MAX, -DBL_MAX, -DBL_MAX };
    for (uint32_t i = 0; aLayer->Kind == KIND_CATALOG && i < aLayer->NumMaps; i++) {
        GM_Rectangle_t map, in;
        Layer *m = catalog_map(aLayer, i);
        if (m == NULL || aLayer->Maps[i].Disabled)
            continue;
        layer_bounds(m, &map);
        if (proj_convert_rect(&m->Proj, &aLayer->Proj, &map, &in) == Error_None) {
            grow_rect(&r, in.MinX, in.MinY);
            grow_rect(&r, in.MaxX, in.MaxY);
        }
    }
    for (int t = 0; t < FT_COUNT; t++)
        for (int i = 0; i < aLayer->NumFeat[t]; i++) {
            Feature *f = &aLayer->Feat[t][i];
            for (int p = 0; !f->Deleted && p < f->Outer.NumPoints; p++)
                grow_rect(&r, f->Outer.Points[p].X, f->Outer.Points[p].Y);
        }
    for (uint64_t i = 0; i < aLayer->NumLidar; i++)
        grow_rect(&r, aLayer->Lidar[i].Pos.X, aLayer->Lidar[i].Pos.Y);
    if (aLayer->Width > 0 && aLayer->Height > 0) {
        const double *g = aLayer->GeoTransform;
        for (int c = 0; c < 4; c++) {
            double col = (c & 1) ? aLayer->Width : 0, row = (c & 2) ? aLayer->Height : 0;
            grow_rect(&r, g[0] + g[1] * col + g[2] * row, g[3] + g[4] * col + g[5] * row);
        }
    }
    if (r.MinX > r.MaxX)
        memset(&r, 0, sizeof(r));
    *aRect = r;
}

/* ---- layer entry points ---- */

void layer_hide(Layer *aLayer)
{
    for (uint32_t i = 0; i < sNumOpen; i++)
        if (sOpen[i] == aLayer) {
            memmove(&sOpen[i], &sOpen[i + 1], (sNumOpen - i - 1) * sizeof(Layer *));
            sNumOpen--;
            return;
        }
}

/* The features of every layer that take the class's style get its current style. */
void layer_restyle(int aType, uint16_t aClass)
{
    Style style;
    class_style(aType, aClass, &style);
    for (size_t i = 0; i < sNumAll; i++)
        for (int j = 0; j < sAll[i]->NumFeat[aType]; j++) {
            Feature *f = &sAll[i]->Feat[aType][j];
            if (f->ClassStyle && f->Class == aClass) {
                style_free(aType, &f->Style);
                style_copy(aType, &f->Style, &style);
            }
        }
}

/* Frees what the layer holds and drops it from the loaded list, without notifying anyone. */
void layer_close(Layer *layer)
{
    layer_hide(layer);
    for (uint32_t i = 0; i < layer->NumMaps; i++) {
        if (layer->Maps[i].Owned && layer_get(layer->Maps[i].Map))
            layer_close(layer->Maps[i].Map);
        free(layer->Maps[i].Filename);
    }
    free(layer->Maps);
    free(layer->Source);
    for (int t = 0; t < FT_COUNT; t++) {
        for (int i = 0; i < layer->NumFeat[t]; i++)
            feature_free(t, &layer->Feat[t][i]);
        free(layer->Feat[t]);
    }
    free(layer->Desc);
    free(layer->Filename);
    free(layer->TypeName);
    free(layer->UserText);
    free(layer->Values);
    free(layer->Colors);
    free(layer->Lidar);
    free(layer->GCPs);
    free(layer->ElevAttr);
    free(layer->HeightAttr);
    free(layer->LabelAttr);
    layer_free_palette(layer);
    free(layer->RasterOpts.TransparentColorList);
    free((char *)layer->ElevOverrides.LayerShader);
    memset(layer, 0, sizeof(*layer));
    layer->Closed = 1;
}

EXPORT GM_Error_t32 GM_CloseLayer(void *aLayer)
{
    Layer *layer = layer_get(aLayer);
    if (layer == NULL)
        return Error_InvalidLayer;
    notify_child_layer(layer, ChildLayerOp_Close, NULL);
    layer_close(layer);
    return Error_None;
}

EXPORT GM_Error_t32 GM_FlushLayerCache(void *aLayer)
{
    return layer_get(aLayer) ? Error_None : Error_InvalidLayer;
}

EXPORT void **GM_GetLoadedLayerList(uint32_t *aLayerCount)
{
    if (aLayerCount)
        *aLayerCount = sNumOpen;
    return (void **)sOpen;
}

EXPORT const GM_LayerInfo_t *GM_GetLayerInfo(void *aLayer)
{
    Layer *layer = layer_get(aLayer);
    if (layer == NULL)
        return NULL;
    GM_LayerInfo_t *info = &layer->Info;
    memset(info, 0, sizeof(*info));
    info->Description = layer->Desc;
    layer_bounds(layer, &info->NativeRect);
    if (proj_convert_rect(&layer->Proj, &gCurProj, &info->NativeRect, &info->GlobalRect) != Error_None)
        info->GlobalRect = info->NativeRect;
    info->DfltViewGlobal = info->GlobalRect;
    info->NativeProj = layer->Proj;
    info->ControlPoints = layer->GCPs;
    info->NumGCPs = layer->NumGCPs;
    info->NumAreas = (uint32_t)layer->NumFeat[FT_AREA];
    info->NumLines = (uint32_t)layer->NumFeat[FT_LINE];
    info->NumPoints = (uint32_t)layer->NumFeat[FT_POINT];
    info->HasVectorData = info->NumAreas + info->NumLines + info->NumPoints > 0;
    info->Enabled = (uint8_t)layer->Enabled;
    info->Filename = layer->Filename;
    info->TypeName = layer->TypeName;
    info->UserData = layer->UserData;
    info->UserText = layer->UserText;
    info->CodePage = layer->CodePage;
    info->ElevUnits = layer->ElevUnits;
    info->Palette = layer->Palette;
    info->PaletteSize = layer->NumPalette;
    info->NumLidarPoints = layer->NumLidar;
    float lo = FLT_MAX, hi = -FLT_MAX;
    if (layer->Width > 0 && layer->Height > 0) {
        info->HasRasterData = 1;
        info->PixelWidth = info->GlobalPixelWidth = (uint32_t)layer->Width;
        info->PixelHeight = info->GlobalPixelHeight = (uint32_t)layer->Height;
        info->PixelSizeX = hypot(layer->GeoTransform[1], layer->GeoTransform[4]);
        info->PixelSizeY = hypot(layer->GeoTransform[2], layer->GeoTransform[5]);
        info->NumBands = layer->Values ? 1 : 3;
        info->BandValType = layer->Values ? VAL_F32 : VAL_U8;
        info->BandBitDepth = layer->Values ? 32 : 8;
        info->RasterTypeFlags = layer->RasterType ? layer->RasterType : layer->Values ? RasterType_ElevGrid : RasterType_Image;
        for (long i = 0; layer->Values && i < (long)layer->Width * layer->Height; i++)
            if (layer->Values[i] != layer->NoData) {
                if (layer->Values[i] < lo) lo = layer->Values[i];
                if (layer->Values[i] > hi) hi = layer->Values[i];
            }
    }
    for (uint64_t i = 0; i < layer->NumLidar; i++) {
        if (layer->Lidar[i].ElevMeters < lo) lo = layer->Lidar[i].ElevMeters;
        if (layer->Lidar[i].ElevMeters > hi) hi = layer->Lidar[i].ElevMeters;
    }
    for (int t = 0; t < FT_COUNT; t++)
        for (int i = 0; i < layer->NumFeat[t]; i++)
            for (int p = 0; layer->Feat[t][i].Outer.Elevs && p < layer->Feat[t][i].Outer.NumPoints; p++) {
                float z = layer->Feat[t][i].Outer.Elevs[p];
                if (z < lo) lo = z;
                if (z > hi) hi = z;
            }
    if (lo <= hi) {
        info->MinElevation = lo;
        info->MaxElevation = hi;
    }
    return info;
}

/* ---- placing a layer by control points ---- */

/* Solves the 3x3 system aM * x = aV by Cramer's rule; 0 when it is singular. */
static int solve3(const double aM[3][3], const double aV[3], double aX[3])
{
    double det = aM[0][0] * (aM[1][1] * aM[2][2] - aM[1][2] * aM[2][1])
               - aM[0][1] * (aM[1][0] * aM[2][2] - aM[1][2] * aM[2][0])
               + aM[0][2] * (aM[1][0] * aM[2][1] - aM[1][1] * aM[2][0]);
    if (fabs(det) < 1e-12)
        return 0;
    for (int k = 0; k < 3; k++) {
        double m[3][3];
        memcpy(m, aM, sizeof(m));
        for (int r = 0; r < 3; r++)
            m[r][k] = aV[r];
        aX[k] = (m[0][0] * (m[1][1] * m[2][2] - m[1][2] * m[2][1])
               - m[0][1] * (m[1][0] * m[2][2] - m[1][2] * m[2][0])
               + m[0][2] * (m[1][0] * m[2][1] - m[1][1] * m[2][0])) / det;
    }
    return 1;
}

/*
 * Least-squares affine fit of pixel to ground: X = a0 + a1*px + a2*py, Y = a3 + a4*px + a5*py.
 * Two points give scale and offset per axis (no rotation); three or more give the full fit.
 */
int layer_affine_fit(const GM_GroundControlPoint_t *aGCPs, uint32_t aCount, double aOut[6])
{
    if (aGCPs == NULL || aCount < 2)
        return 0;
    if (aCount == 2) {
        double dpx = aGCPs[1].PixelX - aGCPs[0].PixelX, dpy = aGCPs[1].PixelY - aGCPs[0].PixelY;
        if (dpx == 0 || dpy == 0)
            return 0;
        aOut[1] = (aGCPs[1].GroundX - aGCPs[0].GroundX) / dpx;
        aOut[5] = (aGCPs[1].GroundY - aGCPs[0].GroundY) / dpy;
        aOut[2] = aOut[4] = 0;
        aOut[0] = aGCPs[0].GroundX - aOut[1] * aGCPs[0].PixelX;
        aOut[3] = aGCPs[0].GroundY - aOut[5] * aGCPs[0].PixelY;
        return 1;
    }
    double m[3][3] = { { 0 } }, vx[3] = { 0 }, vy[3] = { 0 };
    for (uint32_t i = 0; i < aCount; i++) {
        double row[3] = { 1, aGCPs[i].PixelX, aGCPs[i].PixelY };
        for (int r = 0; r < 3; r++) {
            for (int c = 0; c < 3; c++)
                m[r][c] += row[r] * row[c];
            vx[r] += row[r] * aGCPs[i].GroundX;
            vy[r] += row[r] * aGCPs[i].GroundY;
        }
    }
    return solve3(m, vx, aOut) && solve3(m, vy, aOut + 3);
}

/*
 * Places the layer by the fit. A grid's pixels are its (column, row) positions; a vector or
 * lidar layer's pixels are the coordinates it was loaded with.
 */
void layer_apply_affine(Layer *aLayer, const double aFit[6])
{
#define MAP(p) do { double px = (p).X, py = (p).Y; \
        (p).X = aFit[0] + aFit[1] * px + aFit[2] * py; (p).Y = aFit[3] + aFit[4] * px + aFit[5] * py; } while (0)
    for (int t = 0; t < FT_COUNT; t++)
        for (int i = 0; i < aLayer->NumFeat[t]; i++) {
            Feature *f = &aLayer->Feat[t][i];
            for (int p = 0; p < f->Outer.NumPoints; p++)
                MAP(f->Outer.Points[p]);
            for (int h = 0; h < f->NumHoles; h++)
                for (int p = 0; p < f->Holes[h].NumPoints; p++)
                    MAP(f->Holes[h].Points[p]);
        }
    for (uint64_t i = 0; i < aLayer->NumLidar; i++)
        MAP(aLayer->Lidar[i].Pos);
#undef MAP
    if (aLayer->Width > 0)
        memcpy(aLayer->GeoTransform, aFit, sizeof(double) * 6);
}

/* A fit made before is undone first, so each fit applies to the coordinates the layer was loaded with. */
static GM_Error_t32 place_layer(Layer *aLayer, const GM_GroundControlPoint_t *aGCPs, uint32_t aNumGCPs,
                                const GM_Projection_t *aProj)
{
    double fit[6], prev[6];
    if (aProj == NULL)
        return Error_InvalidParam;
    if (!layer_affine_fit(aGCPs, aNumGCPs, fit))
        return Error_RectifyError;
    if (aLayer->NumGCPs > 0 && layer_affine_fit(aLayer->GCPs, aLayer->NumGCPs, prev)) {
        double det = prev[1] * prev[5] - prev[2] * prev[4];
        double inv[6] = { 0, prev[5] / det, -prev[2] / det, 0, -prev[4] / det, prev[1] / det };
        inv[0] = -(inv[1] * prev[0] + inv[2] * prev[3]);
        inv[3] = -(inv[4] * prev[0] + inv[5] * prev[3]);
        layer_apply_affine(aLayer, inv);
    }
    layer_apply_affine(aLayer, fit);
    aLayer->Proj = *aProj;
    aLayer->GCPs = gm_grow(aLayer->GCPs, aNumGCPs, sizeof(GM_GroundControlPoint_t));
    memcpy(aLayer->GCPs, aGCPs, aNumGCPs * sizeof(GM_GroundControlPoint_t));
    aLayer->NumGCPs = aNumGCPs;
    return Error_None;
}

EXPORT GM_Error_t32 GM_RepositionLayer(void *aLayer, const GM_GroundControlPoint_t *aGCPList, uint32_t aNumGCPs,
                                       GM_Projection_t *aProj)
{
    Layer *layer = layer_get(aLayer);
    if (layer == NULL)
        return Error_InvalidLayer;
    return place_layer(layer, aGCPList, aNumGCPs, aProj);
}

EXPORT GM_Error_t32 GM_LoadRectifiedLayer(const char *aFilename, void **aLayer, uint32_t aLoadFlags,
                                          const GM_GroundControlPoint_t *aGCPList, uint32_t aNumGCPs,
                                          GM_Projection_t *aProj)
{
    Layer *layer = NULL;
    *aLayer = NULL;
    GM_Error_t32 err = load_file(aFilename, NULL, NULL, aLoadFlags, &layer);
    if (err == Error_None) {
        err = place_layer(layer, aGCPList, aNumGCPs, aProj);
        if (err != Error_None)
            layer_close(layer);
        else
            *aLayer = layer;
    }
    return err;
}
