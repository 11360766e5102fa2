/*
 * Stand-in for the native mapping engine (not the engine itself): in-memory layers, and adding,
 * editing, reading and deleting vector features.
 *
 * Everything the caller passes is copied (the wrapper frees its blocks after each call).
 * Feature indexes are per type and stable: a deleted feature keeps its index and is still
 * counted in the layer info; it is only flagged. Positions are kept in the layer's projection;
 * the calls with a "position in layer coordinates" flag take the current projection when it is
 * clear, and features are read back in the current projection unless GetFeature_UseLayerProj.
 * A hole index of 0 names an area's outer ring, and N its hole N-1.
 */
#include "gm.h"

#include <math.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

enum { GetFeature_UseLayerProj = 1, DontGetPolylineCoords = 2 };
enum { AddFeature_UseDefaultStyle = 1 };

/* ---- copies ---- */

static uint16_t *u16dup(const uint16_t *aText)
{
    size_t n = 0;
    if (aText == NULL)
        return NULL;
    while (aText[n])
        n++;
    uint16_t *copy = malloc((n + 1) * sizeof(uint16_t));
    memcpy(copy, aText, (n + 1) * sizeof(uint16_t));
    return copy;
}

static const size_t kStyleSize[FT_COUNT] = { sizeof(GM_AreaStyle_t), sizeof(GM_LineStyle_t), sizeof(GM_PointStyle_t) };

void style_copy(int aType, Style *aDst, const void *aSrc)
{
    memset(aDst, 0, sizeof(*aDst));
    memcpy(aDst, aSrc, kStyleSize[aType]);
    GM_FontDef_t *font = aType == FT_POINT ? &aDst->Point.Font : aType == FT_LINE ? &aDst->Line.Font : &aDst->Area.Font;
    font->FaceName = gm_strdup(font->FaceName);
    if (aType == FT_POINT)
        aDst->Point.SymbolName = u16dup(aDst->Point.SymbolName);
}

void style_free(int aType, Style *aStyle)
{
    GM_FontDef_t *font = aType == FT_POINT ? &aStyle->Point.Font : aType == FT_LINE ? &aStyle->Line.Font : &aStyle->Area.Font;
    free((char *)font->FaceName);
    if (aType == FT_POINT)
        free((uint16_t *)aStyle->Point.SymbolName);
}

static void ring_free(Ring *aRing)
{
    free(aRing->Points);
    free(aRing->Elevs);
    aRing->Points = NULL;
    aRing->Elevs = NULL;
    aRing->NumPoints = 0;
}

static void ring_set(Ring *aRing, const GM_Point_t *aPoints, uint32_t aCount, const float *aElevs)
{
    ring_free(aRing);
    aRing->Points = gm_grow(NULL, aCount, sizeof(GM_Point_t));
    if (aCount)
        memcpy(aRing->Points, aPoints, aCount * sizeof(GM_Point_t));
    if (aElevs) {
        aRing->Elevs = gm_grow(NULL, aCount, sizeof(float));
        memcpy(aRing->Elevs, aElevs, aCount * sizeof(float));
    }
    aRing->NumPoints = (int)aCount;
}

static void attrs_free(Feature *aFeature)
{
    for (int i = 0; i < aFeature->NumAttrs; i++) {
        free((char *)aFeature->Attrs[i].Name);
        free((char *)aFeature->Attrs[i].Val);
    }
    free(aFeature->Attrs);
    aFeature->Attrs = NULL;
    aFeature->NumAttrs = 0;
}

static void attrs_set(Feature *aFeature, const GM_AttrValue_t *aList, uint16_t aCount)
{
    attrs_free(aFeature);
    aFeature->Attrs = gm_grow(NULL, aCount, sizeof(GM_AttrValue_t));
    for (uint16_t i = 0; aList && i < aCount; i++) {
        aFeature->Attrs[i].Name = gm_strdup(aList[i].Name ? aList[i].Name : "");
        aFeature->Attrs[i].Val = gm_strdup(aList[i].Val ? aList[i].Val : "");
    }
    aFeature->NumAttrs = aList ? aCount : 0;
}

void feature_free(int aType, Feature *aFeature)
{
    free(aFeature->Name);
    free(aFeature->Desc);
    ring_free(&aFeature->Outer);
    for (int i = 0; i < aFeature->NumHoles; i++)
        ring_free(&aFeature->Holes[i]);
    free(aFeature->Holes);
    attrs_free(aFeature);
    if (aType < FT_COUNT)
        style_free(aType, &aFeature->Style);
}

Feature *layer_feature(Layer *aLayer, int aType, uint32_t aIndex)
{
    if (aLayer == NULL || aType < 0 || aType >= FT_COUNT || aIndex >= (uint32_t)aLayer->NumFeat[aType])
        return NULL;
    return &aLayer->Feat[aType][aIndex];
}

/* Converts caller positions into the layer's projection unless they are in it already. */
static GM_Error_t32 to_layer(Layer *aLayer, GM_Point_t *aPoints, uint32_t aCount, uint8_t aPosInLayerCoords)
{
    for (uint32_t i = 0; !aPosInLayerCoords && i < aCount; i++) {
        GM_Error_t32 err = proj_convert(&gCurProj, &aLayer->Proj, &aPoints[i].X, &aPoints[i].Y);
        if (err != Error_None)
            return err;
    }
    return Error_None;
}

/* ---- in-memory layers ---- */

EXPORT void *GM_CreateCustomVectorLayer(const char *aDescription, const GM_Projection_t *aProj)
{
    if (aProj == NULL || proj_check(aProj) != Error_None)
        return NULL;
    Layer *layer = layer_new(KIND_VECTOR, NULL);
    layer->Desc = gm_strdup(aDescription);
    layer->Proj = *aProj;
    return layer;
}

typedef struct {
    uint32_t Flags;
    GM_Point_t TopLeft;
    double XSpacing, YSpacing;
    int32_t NumSamplesX, NumSamplesY;
    uint32_t BytesPerRow;
    float NoDataValue;
    uint8_t ValType, ElevUnits, Reserved1, Reserved2;
} GM_GridLayout_t;
SIZE_CHECK(GM_GridLayout_t, 64);

typedef struct {
    uint32_t Flags;
    GM_Point_t TopLeft;
    double XPixelSize, YPixelSize;
    int32_t PixelWidth, PixelHeight;
    uint32_t NumBands, BitsPerBand, BytesPerRow;
    const uint32_t *Palette;
    uint32_t PaletteSize, AlphaBandIdx;
    uint8_t ValType, AlphaValType;
} GM_RasterLayout_t;
SIZE_CHECK(GM_RasterLayout_t, 88);

enum { RasterLayout_BGROrder = 1, RasterLayout_AlphaPresent = 2, RasterLayout_ColMajorOrder = 8,
       RasterLayout_ReverseRows = 0x10, RasterLayout_ReverseCols = 0x20 };

static const int kValBytes[] = { 1, 1, 2, 2, 4, 4, 8, 8, 4, 8 };   /* by GM_BandValType_t8 */

static double read_value(const uint8_t *aAt, int aValType)
{
    switch (aValType) {
    case 0: return *aAt;
    case 1: return *(const int8_t *)aAt;
    case 2: { uint16_t v; memcpy(&v, aAt, 2); return v; }
    case 3: { int16_t v; memcpy(&v, aAt, 2); return v; }
    case 4: { uint32_t v; memcpy(&v, aAt, 4); return v; }
    case 5: { int32_t v; memcpy(&v, aAt, 4); return v; }
    case 6: { uint64_t v; memcpy(&v, aAt, 8); return (double)v; }
    case 7: { int64_t v; memcpy(&v, aAt, 8); return (double)v; }
    case 8: { float v; memcpy(&v, aAt, 4); return v; }
    default: { double v; memcpy(&v, aAt, 8); return v; }
    }
}

/* Offset of sample (aCol, aRow) of aSampleBytes bytes in a buffer laid out as the flags say. */
static size_t sample_offset(uint32_t aFlags, int aCol, int aRow, int aWidth, int aHeight, size_t aRowBytes,
                            size_t aSampleBytes)
{
    if (aFlags & RasterLayout_ReverseRows)
        aRow = aHeight - 1 - aRow;
    if (aFlags & RasterLayout_ReverseCols)
        aCol = aWidth - 1 - aCol;
    if (aFlags & RasterLayout_ColMajorOrder)
        return (size_t)aCol * aRowBytes + (size_t)aRow * aSampleBytes;
    return (size_t)aRow * aRowBytes + (size_t)aCol * aSampleBytes;
}

EXPORT void *GM_CreateCustomElevGridLayerEx(const char *aDescription, const GM_Projection_t *aProj,
                                            const GM_GridLayout_t *aLayout, const void *aElevGrid, void *aReserved)
{
    (void)aReserved;
    if (aProj == NULL || aLayout == NULL || aElevGrid == NULL || aLayout->NumSamplesX <= 0 || aLayout->NumSamplesY <= 0
        || aLayout->ValType > 9 || proj_check(aProj) != Error_None)
        return NULL;
    int w = aLayout->NumSamplesX, h = aLayout->NumSamplesY, bytes = kValBytes[aLayout->ValType];
    size_t rowBytes = aLayout->BytesPerRow ? aLayout->BytesPerRow
                    : (size_t)bytes * (size_t)((aLayout->Flags & RasterLayout_ColMajorOrder) ? h : w);
    Layer *layer = layer_new(KIND_GRID, NULL);
    layer->Desc = gm_strdup(aDescription);
    layer->Proj = *aProj;
    layer->Width = w;
    layer->Height = h;
    layer->NoData = aLayout->NoDataValue;
    layer->ElevUnits = aLayout->ElevUnits;
    layer->Values = malloc(sizeof(float) * (size_t)w * (size_t)h);
    for (int r = 0; r < h; r++)
        for (int c = 0; c < w; c++)
            layer->Values[(size_t)r * w + c] = (float)read_value(
                (const uint8_t *)aElevGrid + sample_offset(aLayout->Flags, c, r, w, h, rowBytes, (size_t)bytes), aLayout->ValType);
    double g[6] = { aLayout->TopLeft.X, aLayout->XSpacing, 0, aLayout->TopLeft.Y, 0, -aLayout->YSpacing };
    memcpy(layer->GeoTransform, g, sizeof(g));
    return layer;
}

/*
 * 8-bit bands: one band is a palette index (or grey without a palette), three are red, green,
 * blue (blue first with RasterLayout_BGROrder), and a fourth is alpha.
 */
EXPORT void *GM_CreateCustomRasterLayer(const char *aDescription, const GM_Projection_t *aProj,
                                        const GM_RasterLayout_t *aLayout, const void *aDataBuf)
{
    if (aProj == NULL || aLayout == NULL || aDataBuf == NULL || aLayout->PixelWidth <= 0 || aLayout->PixelHeight <= 0
        || aLayout->BitsPerBand != 8 || aLayout->NumBands < 1 || aLayout->NumBands > 4 || aLayout->NumBands == 2
        || proj_check(aProj) != Error_None)
        return NULL;
    int w = aLayout->PixelWidth, h = aLayout->PixelHeight, bands = (int)aLayout->NumBands;
    size_t rowBytes = aLayout->BytesPerRow ? aLayout->BytesPerRow
                    : ((size_t)bands * (size_t)((aLayout->Flags & RasterLayout_ColMajorOrder) ? h : w) + 3) / 4 * 4;
    Layer *layer = layer_new(KIND_RASTER, NULL);
    layer->Desc = gm_strdup(aDescription);
    layer->Proj = *aProj;
    layer->Width = w;
    layer->Height = h;
    layer->Colors = malloc(sizeof(uint32_t) * (size_t)w * (size_t)h);
    for (int r = 0; r < h; r++)
        for (int c = 0; c < w; c++) {
            const uint8_t *px = (const uint8_t *)aDataBuf + sample_offset(aLayout->Flags, c, r, w, h, rowBytes, (size_t)bands);
            uint32_t red, green, blue, alpha = bands == 4 ? px[3] : 255;
            if (bands == 1 && aLayout->Palette && px[0] < aLayout->PaletteSize) {
                layer->Colors[(size_t)r * w + c] = aLayout->Palette[px[0]];
                continue;
            }
            red = bands == 1 ? px[0] : px[(aLayout->Flags & RasterLayout_BGROrder) ? 2 : 0];
            green = bands == 1 ? px[0] : px[1];
            blue = bands == 1 ? px[0] : px[(aLayout->Flags & RasterLayout_BGROrder) ? 0 : 2];
            layer->Colors[(size_t)r * w + c] = alpha << 24 | blue << 16 | green << 8 | red;
        }
    if (aLayout->Palette && aLayout->PaletteSize) {
        layer->Palette = gm_grow(NULL, aLayout->PaletteSize, sizeof(uint32_t));
        layer->PaletteNames = calloc(aLayout->PaletteSize, sizeof(char *));
        memcpy(layer->Palette, aLayout->Palette, aLayout->PaletteSize * sizeof(uint32_t));
        layer->NumPalette = aLayout->PaletteSize;
    }
    double g[6] = { aLayout->TopLeft.X, aLayout->XPixelSize, 0, aLayout->TopLeft.Y, 0, -aLayout->YPixelSize };
    memcpy(layer->GeoTransform, g, sizeof(g));
    return layer;
}

/* ---- adding and editing ---- */

static Feature *new_feature(Layer *aLayer, int aType, const GM_VectorFeature_t *aInfo, const void *aStyle, uint8_t aFlags)
{
    Feature *f = layer_add_feature(aLayer, aType);
    f->Name = gm_strdup(aInfo->Name);
    f->Desc = gm_strdup(aInfo->Desc);
    f->Class = aInfo->Class;
    attrs_set(f, aInfo->AttrList, aInfo->NumAttrs);
    Style style;
    if (aFlags & AddFeature_UseDefaultStyle)
        class_style(aType, f->Class, &style);
    style_copy(aType, &f->Style, (aFlags & AddFeature_UseDefaultStyle) ? (const void *)&style : aStyle);
    f->ClassStyle = aFlags & AddFeature_UseDefaultStyle;
    return f;
}

#define GET_LAYER(handle) Layer *layer = layer_get(handle); if (layer == NULL) return Error_InvalidLayer

EXPORT GM_Error_t32 GM_AddPointToVectorLayer(void *aLayer, const GM_PointFeature_t *aPoint, uint8_t aFlags)
{
    GET_LAYER(aLayer);
    if (aPoint == NULL)
        return Error_InvalidParam;
    Feature *f = new_feature(layer, FT_POINT, &aPoint->FeatureInfo, &aPoint->PointStyle, aFlags);
    ring_set(&f->Outer, &aPoint->Pos, 1, NULL);
    return Error_None;
}

EXPORT GM_Error_t32 GM_AddLineToVectorLayer(void *aLayer, const GM_LineFeature_t *aLine, uint8_t aFlags)
{
    GET_LAYER(aLayer);
    if (aLine == NULL || aLine->NumPoints < 2 || aLine->PointList == NULL)
        return Error_InvalidParam;
    Feature *f = new_feature(layer, FT_LINE, &aLine->FeatureInfo, &aLine->LineStyle, aFlags);
    ring_set(&f->Outer, aLine->PointList, aLine->NumPoints, aLine->VertexElevList);
    return Error_None;
}

EXPORT GM_Error_t32 GM_AddAreaToVectorLayer(void *aLayer, const GM_AreaFeature_t *aArea, uint8_t aFlags)
{
    GET_LAYER(aLayer);
    if (aArea == NULL || aArea->NumPoints < 3 || aArea->PointList == NULL || (aArea->NumHoles && aArea->HoleList == NULL))
        return Error_InvalidParam;
    Feature *f = new_feature(layer, FT_AREA, &aArea->FeatureInfo, &aArea->AreaStyle, aFlags);
    ring_set(&f->Outer, aArea->PointList, aArea->NumPoints, aArea->VertexElevList);
    f->Holes = calloc(aArea->NumHoles ? aArea->NumHoles : 1, sizeof(Ring));
    for (uint32_t i = 0; i < aArea->NumHoles; i++)
        ring_set(&f->Holes[i], aArea->HoleList[i].Points, aArea->HoleList[i].NumPoints, aArea->HoleList[i].VertexElevList);
    f->NumHoles = (int)aArea->NumHoles;
    return Error_None;
}

/* Whether the point lies inside the ring (even-odd rule). */
int point_in_ring(const GM_Point_t *aPoints, int aCount, double aX, double aY)
{
    int inside = 0;
    for (int i = 0, j = aCount - 1; i < aCount; j = i++)
        if ((aPoints[i].Y > aY) != (aPoints[j].Y > aY)
            && aX < (aPoints[j].X - aPoints[i].X) * (aY - aPoints[i].Y) / (aPoints[j].Y - aPoints[i].Y) + aPoints[i].X)
            inside = !inside;
    return inside;
}

EXPORT GM_Error_t32 GM_AddHoleInArea(void *aLayer, uint32_t aAreaIndex, const GM_HoleInArea_t *aNewHoleDef,
                                     uint8_t aCheckHoleInParent)
{
    GET_LAYER(aLayer);
    Feature *f = layer_feature(layer, FT_AREA, aAreaIndex);
    if (f == NULL)
        return Error_InvalidFeatureIndex;
    if (aNewHoleDef == NULL || aNewHoleDef->NumPoints < 3 || aNewHoleDef->Points == NULL)
        return Error_InvalidParam;
    for (uint32_t i = 0; aCheckHoleInParent && i < aNewHoleDef->NumPoints; i++)
        if (!point_in_ring(f->Outer.Points, f->Outer.NumPoints, aNewHoleDef->Points[i].X, aNewHoleDef->Points[i].Y))
            return Error_HoleNotInParent;
    f->Holes = gm_grow(f->Holes, (size_t)f->NumHoles + 1, sizeof(Ring));
    memset(&f->Holes[f->NumHoles], 0, sizeof(Ring));
    ring_set(&f->Holes[f->NumHoles++], aNewHoleDef->Points, aNewHoleDef->NumPoints, aNewHoleDef->VertexElevList);
    return Error_None;
}

static GM_Error_t32 find_hole(void *aLayer, uint32_t aAreaIndex, uint32_t aHoleIndex, Ring **aHole)
{
    GET_LAYER(aLayer);
    Feature *f = layer_feature(layer, FT_AREA, aAreaIndex);
    if (f == NULL)
        return Error_InvalidFeatureIndex;
    if (aHoleIndex >= (uint32_t)f->NumHoles)
        return Error_InvalidHoleIndex;
    *aHole = &f->Holes[aHoleIndex];
    return Error_None;
}

EXPORT GM_Error_t32 GM_DeleteHoleInArea(void *aLayer, uint32_t aAreaIndex, uint32_t aHoleIndex, uint8_t aDelete)
{
    Ring *hole;
    GM_Error_t32 err = find_hole(aLayer, aAreaIndex, aHoleIndex, &hole);
    if (err == Error_None)
        hole->Deleted = aDelete != 0;
    return err;
}

EXPORT GM_Error_t32 GM_IsHoleInAreaDeleted(void *aLayer, uint32_t aAreaIndex, uint32_t aHoleIndex, uint8_t *aIsDeleted)
{
    Ring *hole;
    GM_Error_t32 err = find_hole(aLayer, aAreaIndex, aHoleIndex, &hole);
    *aIsDeleted = err == Error_None && hole->Deleted;
    return err;
}

#define GET_FEATURE(handle, type, index) GET_LAYER(handle); \
    Feature *f = layer_feature(layer, type, index); if (f == NULL) return Error_InvalidFeatureIndex

EXPORT GM_Error_t32 GM_DeleteFeature(void *aLayer, uint8_t aFeatureClassType, uint32_t aFeatureIndex, uint8_t aDelete)
{
    GET_FEATURE(aLayer, aFeatureClassType, aFeatureIndex);
    f->Deleted = aDelete != 0;
    return Error_None;
}

EXPORT GM_Error_t32 GM_IsFeatureDeleted(void *aLayer, uint8_t aFeatureClassType, uint32_t aFeatureIndex, uint8_t *aIsDeleted)
{
    *aIsDeleted = 0;
    GET_FEATURE(aLayer, aFeatureClassType, aFeatureIndex);
    *aIsDeleted = (uint8_t)f->Deleted;
    return Error_None;
}

EXPORT GM_Error_t32 GM_SetFeatureAttrList(void *aLayer, uint8_t aFeatureClassType, uint32_t aFeatureIndex,
                                          const GM_AttrValue_t *aAttrList, uint16_t aNumAttrs)
{
    GET_FEATURE(aLayer, aFeatureClassType, aFeatureIndex);
    if (aAttrList == NULL && aNumAttrs > 0)
        return Error_InvalidParam;
    attrs_set(f, aAttrList, aNumAttrs);
    return Error_None;
}

EXPORT GM_Error_t32 GM_SetFeatureClass(void *aLayer, uint8_t aFeatureClassType, uint32_t aFeatureIndex, uint16_t aFeatureClass)
{
    GET_FEATURE(aLayer, aFeatureClassType, aFeatureIndex);
    f->Class = aFeatureClass;
    return Error_None;
}

EXPORT GM_Error_t32 GM_SetFeatureDescription(void *aLayer, uint8_t aFeatureClassType, uint32_t aFeatureIndex, const char *aDesc)
{
    GET_FEATURE(aLayer, aFeatureClassType, aFeatureIndex);
    free(f->Desc);
    f->Desc = gm_strdup(aDesc);
    return Error_None;
}

EXPORT GM_Error_t32 GM_SetFeatureLabel(void *aLayer, uint8_t aFeatureClassType, uint32_t aFeatureIndex, const char *aLabel)
{
    GET_FEATURE(aLayer, aFeatureClassType, aFeatureIndex);
    free(f->Name);
    f->Name = gm_strdup(aLabel);
    return Error_None;
}

EXPORT GM_Error_t32 GM_SetPointFeaturePosition(void *aLayer, uint32_t aPointIndex, const GM_Point_t *aPosition,
                                               uint8_t aPosInLayerCoords)
{
    GET_FEATURE(aLayer, FT_POINT, aPointIndex);
    if (aPosition == NULL)
        return Error_InvalidParam;
    GM_Point_t pos = *aPosition;
    GM_Error_t32 err = to_layer(layer, &pos, 1, aPosInLayerCoords);
    if (err == Error_None)
        f->Outer.Points[0] = pos;
    return err;
}

static GM_Error_t32 set_ring(Layer *aLayer, Ring *aRing, const GM_Point_t *aPointList, uint32_t aPointCount,
                             uint8_t aPosInLayerCoords, const float *aElevList)
{
    GM_Point_t *points = gm_grow(NULL, aPointCount, sizeof(GM_Point_t));
    memcpy(points, aPointList, aPointCount * sizeof(GM_Point_t));
    GM_Error_t32 err = to_layer(aLayer, points, aPointCount, aPosInLayerCoords);
    if (err == Error_None)
        ring_set(aRing, points, aPointCount, aElevList);
    free(points);
    return err;
}

EXPORT GM_Error_t32 GM_SetLineFeaturePointListEx(void *aLayer, uint32_t aLineIndex, const GM_Point_t *aPointList,
                                                 uint32_t aPointCount, uint8_t aPosInLayerCoords, const float *aElevList)
{
    GET_FEATURE(aLayer, FT_LINE, aLineIndex);
    if (aPointList == NULL || aPointCount < 2)
        return Error_InvalidParam;
    return set_ring(layer, &f->Outer, aPointList, aPointCount, aPosInLayerCoords, aElevList);
}

EXPORT GM_Error_t32 GM_SetAreaFeaturePointListEx(void *aLayer, uint32_t aAreaIndex, uint32_t aHoleIndex,
                                                 const GM_Point_t *aPointList, uint32_t aPointCount,
                                                 uint8_t aPosInLayerCoords, const float *aElevList)
{
    GET_FEATURE(aLayer, FT_AREA, aAreaIndex);
    if (aPointList == NULL || aPointCount < 3)
        return Error_InvalidParam;
    if (aHoleIndex > (uint32_t)f->NumHoles)
        return Error_InvalidHoleIndex;
    return set_ring(layer, aHoleIndex ? &f->Holes[aHoleIndex - 1] : &f->Outer, aPointList, aPointCount,
                    aPosInLayerCoords, aElevList);
}

/* A NULL style gives the feature its class's style again. */
static GM_Error_t32 set_style(void *aLayer, int aType, uint32_t aIndex, const void *aStyle)
{
    GET_FEATURE(aLayer, aType, aIndex);
    Style style;
    if (aStyle == NULL)
        class_style(aType, f->Class, &style);
    style_free(aType, &f->Style);
    style_copy(aType, &f->Style, aStyle ? aStyle : &style);
    f->ClassStyle = aStyle == NULL;
    return Error_None;
}

EXPORT GM_Error_t32 GM_SetPointFeatureDrawStyle(void *aLayer, uint32_t aPointIndex, const GM_PointStyle_t *aPointStyle)
{
    return set_style(aLayer, FT_POINT, aPointIndex, aPointStyle);
}

EXPORT GM_Error_t32 GM_SetLineFeatureDrawStyle(void *aLayer, uint32_t aLineIndex, const GM_LineStyle_t *aLineStyle)
{
    return set_style(aLayer, FT_LINE, aLineIndex, aLineStyle);
}

EXPORT GM_Error_t32 GM_SetAreaFeatureDrawStyle(void *aLayer, uint32_t aAreaIndex, const GM_AreaStyle_t *aAreaStyle)
{
    return set_style(aLayer, FT_AREA, aAreaIndex, aAreaStyle);
}

/* ---- reading: each block owns copies of everything, so it outlives the layer ---- */

static void info_copy(GM_VectorFeature_t *aOut, const Feature *aFeature)
{
    GM_AttrValue_t *attrs = gm_grow(NULL, (size_t)aFeature->NumAttrs, sizeof(GM_AttrValue_t));
    for (int i = 0; i < aFeature->NumAttrs; i++) {
        attrs[i].Name = gm_strdup(aFeature->Attrs[i].Name);
        attrs[i].Val = gm_strdup(aFeature->Attrs[i].Val);
    }
    aOut->Name = gm_strdup(aFeature->Name);
    aOut->Desc = gm_strdup(aFeature->Desc);
    aOut->Class = aFeature->Class;
    aOut->AttrList = attrs;
    aOut->NumAttrs = (uint16_t)aFeature->NumAttrs;
}

static void info_free(GM_VectorFeature_t *aInfo)
{
    for (uint16_t i = 0; i < aInfo->NumAttrs; i++) {
        free((char *)aInfo->AttrList[i].Name);
        free((char *)aInfo->AttrList[i].Val);
    }
    free((GM_AttrValue_t *)aInfo->AttrList);
    free((char *)aInfo->Name);
    free((char *)aInfo->Desc);
}

static GM_Point_t *points_copy(const Layer *aLayer, const Ring *aRing, uint32_t aFlags, uint32_t *aCount, float **aElevs)
{
    int n = (aFlags & DontGetPolylineCoords) ? 0 : aRing->NumPoints;
    GM_Point_t *points = gm_grow(NULL, (size_t)n, sizeof(GM_Point_t));
    for (int i = 0; i < n; i++) {
        points[i] = aRing->Points[i];
        if (!(aFlags & GetFeature_UseLayerProj))
            proj_convert(&aLayer->Proj, &gCurProj, &points[i].X, &points[i].Y);
    }
    *aCount = (uint32_t)n;
    *aElevs = NULL;
    if (aRing->Elevs && n > 0) {
        *aElevs = malloc((size_t)n * sizeof(float));
        memcpy(*aElevs, aRing->Elevs, (size_t)n * sizeof(float));
    }
    return points;
}

EXPORT GM_PointFeature_t *GM_GetPointFeatureEx(void *aLayer, uint32_t aPointIndex, uint32_t aFlags, void *aReserved)
{
    Layer *layer = layer_get(aLayer);
    Feature *f = layer_feature(layer, FT_POINT, aPointIndex);
    float *elevs;
    uint32_t n;
    (void)aReserved;
    if (f == NULL)
        return NULL;
    GM_PointFeature_t *out = calloc(1, sizeof(GM_PointFeature_t));
    info_copy(&out->FeatureInfo, f);
    GM_Point_t *pos = points_copy(layer, &f->Outer, aFlags & ~(uint32_t)DontGetPolylineCoords, &n, &elevs);
    out->Pos = pos[0];
    free(pos);
    free(elevs);
    Style style;
    style_copy(FT_POINT, &style, &f->Style);
    out->PointStyle = style.Point;
    return out;
}

EXPORT GM_LineFeature_t *GM_GetLineFeatureEx(void *aLayer, uint32_t aLineIndex, uint32_t aFlags, void *aReserved)
{
    Layer *layer = layer_get(aLayer);
    Feature *f = layer_feature(layer, FT_LINE, aLineIndex);
    (void)aReserved;
    if (f == NULL)
        return NULL;
    GM_LineFeature_t *out = calloc(1, sizeof(GM_LineFeature_t));
    info_copy(&out->FeatureInfo, f);
    out->PointList = points_copy(layer, &f->Outer, aFlags, &out->NumPoints, &out->VertexElevList);
    Style style;
    style_copy(FT_LINE, &style, &f->Style);
    out->LineStyle = style.Line;
    return out;
}

EXPORT GM_AreaFeature_t *GM_GetAreaFeatureEx(void *aLayer, uint32_t aAreaIndex, uint32_t aFlags, void *aReserved)
{
    Layer *layer = layer_get(aLayer);
    Feature *f = layer_feature(layer, FT_AREA, aAreaIndex);
    (void)aReserved;
    if (f == NULL)
        return NULL;
    GM_AreaFeature_t *out = calloc(1, sizeof(GM_AreaFeature_t));
    info_copy(&out->FeatureInfo, f);
    out->PointList = points_copy(layer, &f->Outer, aFlags, &out->NumPoints, &out->VertexElevList);
    out->HoleList = calloc((size_t)f->NumHoles + 1, sizeof(GM_HoleInArea_t));
    for (int i = 0; i < f->NumHoles; i++) {
        if (f->Holes[i].Deleted)
            continue;
        GM_HoleInArea_t *hole = &out->HoleList[out->NumHoles++];
        hole->Points = points_copy(layer, &f->Holes[i], aFlags, &hole->NumPoints, &hole->VertexElevList);
    }
    Style style;
    style_copy(FT_AREA, &style, &f->Style);
    out->AreaStyle = style.Area;
    return out;
}

EXPORT void GM_FreePointFeature(GM_PointFeature_t *aPointFeature)
{
    if (aPointFeature == NULL)
        return;
    info_free(&aPointFeature->FeatureInfo);
    style_free(FT_POINT, (Style *)&aPointFeature->PointStyle);
    free(aPointFeature);
}

EXPORT void GM_FreeLineFeature(GM_LineFeature_t *aLineFeature)
{
    if (aLineFeature == NULL)
        return;
    info_free(&aLineFeature->FeatureInfo);
    free(aLineFeature->PointList);
    free(aLineFeature->VertexElevList);
    style_free(FT_LINE, (Style *)&aLineFeature->LineStyle);
    free(aLineFeature);
}

EXPORT void GM_FreeAreaFeature(GM_AreaFeature_t *aAreaFeature)
{
    if (aAreaFeature == NULL)
        return;
    info_free(&aAreaFeature->FeatureInfo);
    free(aAreaFeature->PointList);
    free(aAreaFeature->VertexElevList);
    for (uint32_t i = 0; i < aAreaFeature->NumHoles; i++) {
        free(aAreaFeature->HoleList[i].Points);
        free(aAreaFeature->HoleList[i].VertexElevList);
    }
    free(aAreaFeature->HoleList);
    style_free(FT_AREA, (Style *)&aAreaFeature->AreaStyle);
    free(aAreaFeature);
}

/* Metres in one unit of a GM_ElevUnits_t8. */
double elev_unit_meters(uint8_t aUnits)
{
    static const double kMeters[] = { 1, 0.1, 0.01, 0.001, 0.3048, 0.03048, 0.0254, 0.003048, 0.0003048 };
    return aUnits < sizeof(kMeters) / sizeof(kMeters[0]) ? kMeters[aUnits] : 1;
}

/*
 * A feature's elevation, in metres: the layer's elevation attribute when it is set (else an
 * ELEVATION or ELEV attribute), or else the elevation of its first vertex; both in the layer's
 * elevation units.
 */
GM_Error_t32 feature_elevation(const Layer *aLayer, const Feature *aFeature, float *aElev)
{
    const char *names[3] = { aLayer->ElevAttr, "ELEVATION", "ELEV" };
    for (int k = aLayer->ElevAttr ? 0 : 1; k < 3; k++)
        for (int i = 0; i < aFeature->NumAttrs; i++) {
            char *end;
            double v = strtod(aFeature->Attrs[i].Val, &end);
            if (strcasecmp(aFeature->Attrs[i].Name, names[k]) == 0 && end != aFeature->Attrs[i].Val) {
                *aElev = (float)(v * elev_unit_meters(aLayer->ElevUnits));
                return Error_None;
            }
        }
    if (aFeature->Outer.Elevs && aFeature->Outer.NumPoints > 0) {
        *aElev = (float)(aFeature->Outer.Elevs[0] * elev_unit_meters(aLayer->ElevUnits));
        return Error_None;
    }
    return Error_NoFeatureElev;
}

EXPORT GM_Error_t32 GM_GetFeatureElevation(void *aLayer, uint8_t aFeatureClassType, uint32_t aFeatureIndex, float *aElev)
{
    *aElev = 0;
    GET_FEATURE(aLayer, aFeatureClassType, aFeatureIndex);
    return feature_elevation(layer, f, aElev);
}
