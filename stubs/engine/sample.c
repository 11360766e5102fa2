/*
 * Stand-in for the native mapping engine (not the engine itself): reading values and colours of
 * raster and elevation layers.
 *
 * Locations are in the current projection. An elevation at a location is interpolated
 * bilinearly between the centres of the four cells around it, or is the value of the nearest
 * cell when one of them has no data; outside the grid or on a no-data cell there is none
 * (Error_NoDataAtLocation). A grid cell's colour is the colour it is drawn in. Rows and columns
 * count from the top-left cell.
 */
#include "gm.h"

#include <math.h>
#include <string.h>

typedef struct { uint8_t Red, Green, Blue; } GM_Color_t;

/* A bilinear elevation at a position in the layer's projection; 0 when there is none. */
int grid_interpolate(const Layer *aLayer, double aX, double aY, float *aElev)
{
    double col, row;
    float v[4];
    if (!grid_locate(aLayer, aX, aY, &col, &row) || !grid_value(aLayer, (int)col, (int)row, aElev))
        return 0;
    double fx = col - 0.5, fy = row - 0.5;
    int c0 = (int)floor(fx), r0 = (int)floor(fy);
    for (int k = 0; k < 4; k++)
        if (!grid_value(aLayer, c0 + (k & 1), r0 + (k >> 1), &v[k]))
            return 1;                   /* the nearest cell's value stands */
    double tx = fx - c0, ty = fy - r0;
    *aElev = (float)((v[0] * (1 - tx) + v[1] * tx) * (1 - ty) + (v[2] * (1 - tx) + v[3] * tx) * ty);
    return 1;
}

/* The elevation of the first layer in the list (all loaded layers when none) with one there. */
int elevation_at(void **aLayers, uint32_t aCount, double aX, double aY, float *aElev)
{
    void **layers = (aLayers == NULL || aCount == 0) ? GM_GetLoadedLayerList(&aCount) : aLayers;
    for (uint32_t i = 0; i < aCount; i++) {
        Layer *layer = layer_get(layers[i]);
        double x = aX, y = aY;
        if (layer && layer->Values && proj_convert(&gCurProj, &layer->Proj, &x, &y) == Error_None
            && grid_interpolate(layer, x, y, aElev))
            return 1;
    }
    return 0;
}

static int cell_rgb(const Layer *aLayer, int aCol, int aRow, uint32_t *aAbgr)
{
    float low = 0, high = 0, v;
    if (aCol < 0 || aRow < 0 || aCol >= aLayer->Width || aRow >= aLayer->Height)
        return 0;
    if (aLayer->Colors) {
        *aAbgr = aLayer->Colors[(long)aRow * aLayer->Width + aCol];
        return 1;
    }
    if (!grid_value(aLayer, aCol, aRow, &v))
        return 0;
    grid_range(aLayer, &low, &high);
    *aAbgr = shade_color(v, low, high);
    return 1;
}

static GM_Color_t to_rgb(uint32_t aAbgr)
{
    GM_Color_t c = { (uint8_t)(aAbgr & 0xFF), (uint8_t)(aAbgr >> 8 & 0xFF), (uint8_t)(aAbgr >> 16 & 0xFF) };
    return c;
}

#define GET_RASTER(handle) Layer *layer = layer_get(handle); \
    if (layer == NULL) return Error_InvalidLayer; \
    if (layer->Width <= 0) return Error_NotRasterLayer

/* ---- sampling entry points ---- */

EXPORT GM_Error_t32 GM_GetLocationElevation(void *aLayer, double aXCoord, double aYCoord, float *aElev)
{
    *aElev = 0;
    if (aLayer != NULL && layer_get(aLayer) == NULL)
        return Error_InvalidLayer;
    return elevation_at(aLayer ? &aLayer : NULL, aLayer ? 1 : 0, aXCoord, aYCoord, aElev) ? Error_None : Error_NoDataAtLocation;
}

EXPORT GM_Error_t32 GM_GetLocationElevationEx(void **aLayerList, uint32_t aLayerCount, double aXCoord, double aYCoord, float *aElev)
{
    *aElev = 0;
    return elevation_at(aLayerList, aLayerCount, aXCoord, aYCoord, aElev) ? Error_None : Error_NoDataAtLocation;
}

EXPORT GM_Error_t32 GM_GetLocationColor(void *aLayer, double aXCoord, double aYCoord, GM_Color_t *aColor)
{
    double col, row, x = aXCoord, y = aYCoord;
    uint32_t abgr;
    memset(aColor, 0, sizeof(*aColor));
    GET_RASTER(aLayer);
    if (proj_convert(&gCurProj, &layer->Proj, &x, &y) != Error_None || !grid_locate(layer, x, y, &col, &row)
        || !cell_rgb(layer, (int)col, (int)row, &abgr))
        return Error_NoDataAtLocation;
    *aColor = to_rgb(abgr);
    return Error_None;
}

EXPORT GM_Error_t32 GM_GetPixelColor(void *aLayer, int32_t aRow, int32_t aCol, GM_Color_t *aColor)
{
    uint32_t abgr;
    memset(aColor, 0, sizeof(*aColor));
    GET_RASTER(aLayer);
    if (!cell_rgb(layer, aCol, aRow, &abgr))
        return Error_NoDataAtLocation;
    *aColor = to_rgb(abgr);
    return Error_None;
}

EXPORT GM_Error_t32 GM_GetPixelColorRow(void *aLayer, int32_t aRow, uint32_t *aColorRow, uint32_t aInvalidVal)
{
    GET_RASTER(aLayer);
    if (aRow < 0 || aRow >= layer->Height || aColorRow == NULL)
        return Error_InvalidParam;
    for (int c = 0; c < layer->Width; c++)
        if (!cell_rgb(layer, c, aRow, &aColorRow[c]))
            aColorRow[c] = aInvalidVal;
    return Error_None;
}

EXPORT GM_Error_t32 GM_GetPixelElevation(void *aLayer, int32_t aRow, int32_t aCol, float *aElev)
{
    *aElev = 0;
    GET_RASTER(aLayer);
    if (layer->Values == NULL)
        return Error_NotElevationLayer;
    return grid_value(layer, aCol, aRow, aElev) ? Error_None : Error_NoDataAtLocation;
}

EXPORT GM_Error_t32 GM_GetPixelElevationRow(void *aLayer, int32_t aRow, float *aElevRow, float aInvalidVal)
{
    GET_RASTER(aLayer);
    if (layer->Values == NULL)
        return Error_NotElevationLayer;
    if (aRow < 0 || aRow >= layer->Height || aElevRow == NULL)
        return Error_InvalidParam;
    for (int c = 0; c < layer->Width; c++)
        if (!grid_value(layer, c, aRow, &aElevRow[c]))
            aElevRow[c] = aInvalidVal;
    return Error_None;
}

/*
 * Band 0, 1, 2, 3 of an image are red, green, blue, alpha (one byte each, as an int32); the one
 * band of an elevation grid is its stored 32-bit float.
 */
EXPORT GM_Error_t32 GM_GetPixelBandValue(void *aLayer, int32_t aRow, int32_t aCol, int32_t aBand, void *aVal)
{
    int32_t zero = 0;
    memcpy(aVal, &zero, 4);
    GET_RASTER(aLayer);
    if (aRow < 0 || aCol < 0 || aRow >= layer->Height || aCol >= layer->Width || aBand < 0 || aBand > (layer->Colors ? 3 : 0))
        return Error_InvalidParam;
    if (layer->Values) {
        float v = layer->Values[(long)aRow * layer->Width + aCol];
        if (v == layer->NoData)
            return Error_NoDataAtLocation;
        memcpy(aVal, &v, 4);
    } else {
        int32_t v = (int32_t)(layer->Colors[(long)aRow * layer->Width + aCol] >> (8 * aBand) & 0xFF);
        memcpy(aVal, &v, 4);
    }
    return Error_None;
}

typedef struct {
    uint32_t Flags;
    GM_Point_t TopLeft;
    double XPixelSize, YPixelSize;
    int32_t PixelWidth, PixelHeight;
    uint32_t NumBands, BitsPerBand, BytesPerRow;
    const uint32_t *Palette;
    uint32_t PaletteSize, AlphaBandIdx;
    uint8_t ValType, AlphaValType;
} RasterLayout;

/*
 * Copies the cells of the pixel rectangle (left = MinX, top = MinY, right = MaxX, bottom = MaxY,
 * exclusive; NULL for the whole layer) into the caller's buffer of PixelWidth x PixelHeight samples,
 * nearest cell for each: a grid as one 32-bit float band (its no-data value where there is none),
 * an image as 1 (grey), 3 or 4 bytes a pixel.
 */
EXPORT GM_Error_t32 GM_GetPixelDataInRect(void *aLayer, const GM_Rectangle_t *aPixelRect, const RasterLayout *aLayout,
                                          void *aDataBuf, void *aReserved)
{
    (void)aReserved;
    GET_RASTER(aLayer);
    if (aLayout == NULL || aDataBuf == NULL || aLayout->PixelWidth <= 0 || aLayout->PixelHeight <= 0)
        return Error_InvalidParam;
    GM_Rectangle_t r = aPixelRect ? *aPixelRect : (GM_Rectangle_t){ 0, 0, layer->Width, layer->Height };
    int bytes = layer->Values ? 4 : (int)aLayout->NumBands;
    if (r.MaxX <= r.MinX || r.MaxY <= r.MinY || (!layer->Values && bytes != 1 && bytes != 3 && bytes != 4))
        return Error_InvalidParam;
    size_t stride = aLayout->BytesPerRow ? aLayout->BytesPerRow : (size_t)bytes * aLayout->PixelWidth;
    for (int y = 0; y < aLayout->PixelHeight; y++)
        for (int x = 0; x < aLayout->PixelWidth; x++) {
            int col = (int)floor(r.MinX + (x + 0.5) * (r.MaxX - r.MinX) / aLayout->PixelWidth);
            int row = (int)floor(r.MinY + (y + 0.5) * (r.MaxY - r.MinY) / aLayout->PixelHeight);
            uint8_t *at = (uint8_t *)aDataBuf + (size_t)y * stride + (size_t)x * bytes;
            int inside = col >= 0 && row >= 0 && col < layer->Width && row < layer->Height;
            if (layer->Values) {
                float v = layer->NoData;
                if (inside && !grid_value(layer, col, row, &v))
                    v = layer->NoData;
                memcpy(at, &v, 4);
                continue;
            }
            uint32_t c = inside ? layer->Colors[(long)row * layer->Width + col] : 0;
            uint8_t rgba[4] = { (uint8_t)(c & 0xFF), (uint8_t)(c >> 8), (uint8_t)(c >> 16), (uint8_t)(c >> 24) };
            if (bytes == 1)
                at[0] = (uint8_t)((rgba[0] + rgba[1] + rgba[2]) / 3);
            else
                memcpy(at, rgba, (size_t)bytes);
        }
    return Error_None;
}
