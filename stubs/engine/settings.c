/*
 * Stand-in for the native mapping engine (not the engine itself): per-layer display and metadata
 * settings. Each value is kept in the layer: GM_GetLayerInfo shows description, enabled state,
 * user text and data, code page, elevation units and palette; the get calls read back the
 * raster display options and elevation overrides; the other files use the rest (elevation
 * attribute and overrides when elevations are read, the palette when drawing).
 */
#include "gm.h"

#include <stdlib.h>
#include <string.h>

#define GET_LAYER(handle) Layer *layer = layer_get(handle); if (layer == NULL) return Error_InvalidLayer

static GM_Error_t32 set_text(void *aLayer, size_t aOffset, const char *aText)
{
    GET_LAYER(aLayer);
    char **field = (char **)((char *)layer + aOffset);
    free(*field);
    *field = gm_strdup(aText);
    return Error_None;
}

EXPORT GM_Error_t32 GM_SetLayerDescription(void *aLayer, const char *aDesc)
{
    return set_text(aLayer, offsetof(Layer, Desc), aDesc);
}

EXPORT GM_Error_t32 GM_SetLayerUserText(void *aLayer, const char *aUserText)
{
    return set_text(aLayer, offsetof(Layer, UserText), aUserText);
}

EXPORT GM_Error_t32 GM_SetLayerElevationAttribute(void *aLayer, const char *aAttrName, uint32_t aReserved)
{
    (void)aReserved;
    return set_text(aLayer, offsetof(Layer, ElevAttr), aAttrName);
}

EXPORT GM_Error_t32 GM_SetLayerHeightAttribute(void *aLayer, const char *aAttrName, uint32_t aReserved)
{
    (void)aReserved;
    return set_text(aLayer, offsetof(Layer, HeightAttr), aAttrName);
}

EXPORT GM_Error_t32 GM_SetLayerLabelAttribute(void *aLayer, const char *aAttrName, uint32_t aReserved)
{
    (void)aReserved;
    return set_text(aLayer, offsetof(Layer, LabelAttr), aAttrName);
}

EXPORT GM_Error_t32 GM_SetLayerEnabled(void *aLayer, uint8_t aEnable)
{
    GET_LAYER(aLayer);
    layer->Enabled = aEnable != 0;
    return Error_None;
}

/* Windows code pages run from 0 to 65535. */
EXPORT GM_Error_t32 GM_SetLayerCodePage(void *aLayer, int32_t aCodePage)
{
    GET_LAYER(aLayer);
    if (aCodePage < 0 || aCodePage > 65535)
        return Error_InvalidCodePage;
    layer->CodePage = aCodePage;
    return Error_None;
}

/* Elevation units run from ElevUnit_Meters (0) to the last of GM_ElevUnits_t8. */
#define NUM_ELEV_UNITS 9

EXPORT GM_Error_t32 GM_SetLayerElevationUnits(void *aLayer, uint8_t aElevUnits)
{
    GET_LAYER(aLayer);
    if (aElevUnits >= NUM_ELEV_UNITS)
        return Error_InvalidParam;
    layer->ElevUnits = aElevUnits;
    return Error_None;
}

EXPORT GM_Error_t32 GM_SetLayerHeightUnits(void *aLayer, uint8_t aHeightUnits)
{
    GET_LAYER(aLayer);
    if (aHeightUnits >= NUM_ELEV_UNITS)
        return Error_InvalidParam;
    layer->HeightUnits = aHeightUnits;
    return Error_None;
}

EXPORT GM_Error_t32 GM_SetLayerUserData(void *aLayer, void *aUserData)
{
    GET_LAYER(aLayer);
    layer->UserData = aUserData;
    return Error_None;
}

void layer_free_palette(Layer *aLayer)
{
    for (uint32_t i = 0; i < aLayer->NumPalette; i++)
        free(aLayer->PaletteNames[i]);
    free(aLayer->PaletteNames);
    free(aLayer->Palette);
    aLayer->PaletteNames = NULL;
    aLayer->Palette = NULL;
    aLayer->NumPalette = 0;
}

/* A NULL list with no entries removes the palette. */
EXPORT GM_Error_t32 GM_SetLayerPalette(void *aLayer, const GM_PaletteEntry_t *aNewPalette, uint32_t aNumPalEntries,
                                       void *aReserved)
{
    GET_LAYER(aLayer);
    (void)aReserved;
    if (aNewPalette == NULL && aNumPalEntries > 0)
        return Error_InvalidParam;
    layer_free_palette(layer);
    layer->Palette = gm_grow(NULL, aNumPalEntries, sizeof(uint32_t));
    layer->PaletteNames = gm_grow(NULL, aNumPalEntries, sizeof(char *));
    for (uint32_t i = 0; i < aNumPalEntries; i++) {
        layer->Palette[i] = aNewPalette[i].Color;
        layer->PaletteNames[i] = gm_strdup(aNewPalette[i].Name);
    }
    layer->NumPalette = aNumPalEntries;
    return Error_None;
}

EXPORT GM_Error_t32 GM_SetRasterDisplayOptions(void *aLayer, const GM_RasterDisplayOptions_t *aOptions)
{
    GET_LAYER(aLayer);
    if (aOptions == NULL || aOptions->Size != sizeof(GM_RasterDisplayOptions_t)
        || (aOptions->TransparentColorList == NULL && aOptions->TransparentColorListSize > 0))
        return Error_InvalidParam;
    free(layer->RasterOpts.TransparentColorList);
    layer->RasterOpts = *aOptions;
    uint32_t count = aOptions->TransparentColorListSize;
    layer->RasterOpts.TransparentColorList = count ? malloc(count * sizeof(uint32_t)) : NULL;
    if (count)
        memcpy(layer->RasterOpts.TransparentColorList, aOptions->TransparentColorList, count * sizeof(uint32_t));
    return Error_None;
}

/* The colour list handed back is a fresh malloc'd copy: the caller frees it. */
EXPORT GM_Error_t32 GM_GetRasterDisplayOptions(void *aLayer, GM_RasterDisplayOptions_t *aOptions)
{
    GET_LAYER(aLayer);
    if (aOptions == NULL)
        return Error_InvalidParam;
    *aOptions = layer->RasterOpts;
    uint32_t count = layer->RasterOpts.TransparentColorListSize;
    aOptions->TransparentColorList = count ? malloc(count * sizeof(uint32_t)) : NULL;
    if (count)
        memcpy(aOptions->TransparentColorList, layer->RasterOpts.TransparentColorList, count * sizeof(uint32_t));
    return Error_None;
}

EXPORT GM_Error_t32 GM_SetElevationOverrides(void *aLayer, const GM_ElevationOverrides_t *aOptions)
{
    GET_LAYER(aLayer);
    if (aOptions == NULL)
        return Error_InvalidParam;
    free((char *)layer->ElevOverrides.LayerShader);
    layer->ElevOverrides = *aOptions;
    layer->ElevOverrides.LayerShader = gm_strdup(aOptions->LayerShader);
    return Error_None;
}

/* The caller reads its block back even on an error, so the block is cleared first. */
EXPORT GM_Error_t32 GM_GetElevationOverrides(void *aLayer, GM_ElevationOverrides_t *aOptions)
{
    if (aOptions == NULL)
        return Error_InvalidParam;
    memset(aOptions, 0, sizeof(*aOptions));
    GET_LAYER(aLayer);
    *aOptions = layer->ElevOverrides;
    return Error_None;
}

/* The dialog stand-in: the user looks at the options and closes the dialog, changing nothing. */
EXPORT GM_Error_t32 GM_ShowLayerOptionsDialog(void **aLayerList, int32_t aLayerCount)
{
    if (aLayerCount < 0 || (aLayerList == NULL && aLayerCount > 0))
        return Error_InvalidParam;
    for (int32_t i = 0; i < aLayerCount; i++)
        if (layer_get(aLayerList[i]) == NULL)
            return Error_InvalidLayer;
    return Error_None;
}
