/*
 * Stand-in for the native mapping engine (not the engine itself): the 3D view.
 *
 * The window is a stand-in with no screen: setting the view opens it on the layers (all loaded
 * ones when none are given) over the bounds (theirs when none are given), with the camera over
 * the view's centre, looking straight down, as high above the highest elevation as the view is
 * wide. Positioning the camera moves the view's bounds to centre on it. Each change of the view
 * or the camera calls the change-view callback with the bounds. A saved view is the layers drawn
 * top-down over the view's bounds, turned by the camera's heading, at the size asked.
 */
#include "gm.h"

#include <float.h>
#include <math.h>
#include <stdlib.h>
#include <string.h>

typedef void (*ChangeViewFunc)(GM_Rectangle_t *aNewViewBounds, void *aUserData);

static int sOpen;
static void **sLayers;
static uint32_t sNumLayers, sDrawFlags;
static GM_Rectangle_t sBounds;
static double sX, sY, sHeading, sPitch, sBank;
static float sElev;
static ChangeViewFunc sChangeView;
static void *sUserData;

static void changed(void)
{
    GM_Rectangle_t bounds = sBounds;
    if (sChangeView)
        sChangeView(&bounds, sUserData);
}

EXPORT void GM_3DSetChangeViewCallback(ChangeViewFunc aCallbackFunc, void *aUserData)
{
    sChangeView = aCallbackFunc;
    sUserData = aUserData;
}

EXPORT GM_Error_t32 GM_3DSetView(void **aLayerList, uint32_t aLayerCount, uint32_t aDrawFlags, const GM_Rectangle_t *aWorldBounds,
                                 const GM_PixelRect_t *aPixelRect, uint32_t aReserved)
{
    if (aLayerList == NULL || aLayerCount == 0)
        aLayerList = GM_GetLoadedLayerList(&aLayerCount);
    GM_Rectangle_t bounds;
    if (aLayerCount == 0 || (!aWorldBounds && !layers_bounds(aLayerList, aLayerCount, &bounds)))
        return Error_NothingToExport;
    float top = -FLT_MAX, low, high;
    for (uint32_t i = 0; i < aLayerCount; i++) {
        Layer *layer = layer_get(aLayerList[i]);
        if (layer == NULL)
            return Error_InvalidLayer;
        if (grid_range(layer, &low, &high))
            top = fmaxf(top, high);
        for (uint64_t k = 0; k < layer->NumLidar; k++)
            top = fmaxf(top, layer->Lidar[k].ElevMeters);
    }
    free(sLayers);
    sLayers = gm_grow(NULL, aLayerCount, sizeof(void *));
    memcpy(sLayers, aLayerList, sizeof(void *) * aLayerCount);
    sNumLayers = aLayerCount;
    sDrawFlags = aDrawFlags;
    sBounds = aWorldBounds ? *aWorldBounds : bounds;
    double width, height;
    if (rect_size_meters(&sBounds, &width, &height) != Error_None)
        width = sBounds.MaxX - sBounds.MinX;
    sX = (sBounds.MinX + sBounds.MaxX) / 2;
    sY = (sBounds.MinY + sBounds.MaxY) / 2;
    sElev = (float)((top > -FLT_MAX ? top : 0) + width);
    sHeading = sBank = 0;
    sPitch = -90;
    sOpen = 1;
    changed();
    return Error_None;
}

EXPORT uint8_t GM_3DIsWindowOpen(void)
{
    return (uint8_t)sOpen;
}

EXPORT GM_Error_t32 GM_3DCloseViewWindow(void)
{
    if (!sOpen)
        return Error_3DNotOpen;
    sOpen = 0;
    return Error_None;
}

EXPORT GM_Error_t32 GM_3DPositionCamera(double aX, double aY, float aElev, double aHeading, double aPitch, double aBank)
{
    if (!sOpen)
        return Error_3DNotOpen;
    double dx = aX - (sBounds.MinX + sBounds.MaxX) / 2, dy = aY - (sBounds.MinY + sBounds.MaxY) / 2;
    sBounds = (GM_Rectangle_t){ sBounds.MinX + dx, sBounds.MinY + dy, sBounds.MaxX + dx, sBounds.MaxY + dy };
    sX = aX;
    sY = aY;
    sElev = aElev;
    sHeading = aHeading;
    sPitch = aPitch;
    sBank = aBank;
    changed();
    return Error_None;
}

EXPORT GM_Error_t32 GM_3DGetCameraPosition(double *aX, double *aY, float *aElev, double *aHeading, double *aPitch, double *aBank)
{
    if (!sOpen)
        return Error_3DNotOpen;
    *aX = sX;
    *aY = sY;
    *aElev = sElev;
    *aHeading = sHeading;
    *aPitch = sPitch;
    *aBank = sBank;
    return Error_None;
}

EXPORT GM_Error_t32 GM_3DSaveViewToFile(const char *aFilename, uint32_t aFormat, int32_t aPixWidth, int32_t aPixHeight)
{
    if (!sOpen)
        return Error_3DNotOpen;
    if (aFilename == NULL || (aFormat != Export_BMP && aFormat != Export_PNG && aFormat != Export_JPG))
        return aFilename ? Error_NotSupported : Error_InvalidParam;
    Canvas canvas;
    GM_Error_t32 err = canvas_begin(&canvas, sLayers, sNumLayers, sDrawFlags | DrawFlags_EraseBackground, &sBounds, 0, 0,
                                    aPixWidth, aPixHeight);
    if (err != Error_None)
        return err;
    view_make(&canvas.View.World, &canvas.View.Pixels, -sHeading, &canvas.View);   /* ahead of the camera at the top */
    draw_layers(&canvas, canvas.Layers, canvas.NumLayers, sDrawFlags);
    err = write_image(aFilename, (int)aFormat, canvas.Pixels, aPixWidth, aPixHeight);
    canvas_end(&canvas);
    return err;
}
