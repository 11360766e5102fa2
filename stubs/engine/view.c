/*
 * Stand-in for the native mapping engine (not the engine itself): the mapping between ground
 * coordinates (current projection) and pixels, and the conversion calls.
 *
 * The world bounds map affinely onto the inclusive pixel rectangle: MinX to Left, MaxX to Right,
 * MaxY to Top, MinY to Bottom. An orientation (degrees) turns the picture clockwise about the
 * centre of the pixel rectangle. NULL bounds or rectangle mean those of the last draw.
 */
#include "gm.h"

#include <math.h>
#include <string.h>

View gLastView;
int gHaveLastView;

/* Fills aView from the arguments or the last draw; 0 when neither gives a usable mapping. */
int view_make(const GM_Rectangle_t *aWorld, const GM_PixelRect_t *aPixels, double aOrientation, View *aView)
{
    if ((aWorld == NULL || aPixels == NULL) && !gHaveLastView)
        return 0;
    aView->World = aWorld ? *aWorld : gLastView.World;
    aView->Pixels = aPixels ? *aPixels : gLastView.Pixels;
    aView->Orientation = aOrientation;
    return aView->World.MaxX != aView->World.MinX && aView->World.MaxY != aView->World.MinY
        && aView->Pixels.Right != aView->Pixels.Left && aView->Pixels.Bottom != aView->Pixels.Top;
}

static void rotate(const View *aView, double aAngle, double *aX, double *aY)
{
    double cx = (aView->Pixels.Left + aView->Pixels.Right) / 2.0, cy = (aView->Pixels.Top + aView->Pixels.Bottom) / 2.0;
    double a = aAngle * M_PI / 180, dx = *aX - cx, dy = *aY - cy;
    *aX = cx + dx * cos(a) - dy * sin(a);
    *aY = cy + dx * sin(a) + dy * cos(a);
}

void view_to_pixel(const View *aView, double aGroundX, double aGroundY, double *aPixelX, double *aPixelY)
{
    const GM_Rectangle_t *w = &aView->World;
    const GM_PixelRect_t *p = &aView->Pixels;
    *aPixelX = p->Left + (aGroundX - w->MinX) / (w->MaxX - w->MinX) * (p->Right - p->Left);
    *aPixelY = p->Top + (w->MaxY - aGroundY) / (w->MaxY - w->MinY) * (p->Bottom - p->Top);
    if (aView->Orientation != 0)
        rotate(aView, aView->Orientation, aPixelX, aPixelY);
}

void view_to_ground(const View *aView, double aPixelX, double aPixelY, double *aGroundX, double *aGroundY)
{
    const GM_Rectangle_t *w = &aView->World;
    const GM_PixelRect_t *p = &aView->Pixels;
    if (aView->Orientation != 0)
        rotate(aView, -aView->Orientation, &aPixelX, &aPixelY);
    *aGroundX = w->MinX + (aPixelX - p->Left) / (p->Right - p->Left) * (w->MaxX - w->MinX);
    *aGroundY = w->MaxY - (aPixelY - p->Top) / (p->Bottom - p->Top) * (w->MaxY - w->MinY);
}

/* ---- conversion entry points ---- */

static GM_Error_t32 to_pixel(double aGroundX, double aGroundY, double *aPixelX, double *aPixelY,
                             const GM_Rectangle_t *aWorldBounds, const GM_PixelRect_t *aPixelRect, double aOrientation)
{
    View view;
    *aPixelX = *aPixelY = 0;
    if (!view_make(aWorldBounds, aPixelRect, aOrientation, &view))
        return Error_InvalidParam;
    view_to_pixel(&view, aGroundX, aGroundY, aPixelX, aPixelY);
    return Error_None;
}

static GM_Error_t32 to_ground(double aPixelX, double aPixelY, double *aGroundX, double *aGroundY,
                              const GM_Rectangle_t *aWorldBounds, const GM_PixelRect_t *aPixelRect, double aOrientation)
{
    View view;
    *aGroundX = *aGroundY = 0;
    if (!view_make(aWorldBounds, aPixelRect, aOrientation, &view))
        return Error_InvalidParam;
    view_to_ground(&view, aPixelX, aPixelY, aGroundX, aGroundY);
    return Error_None;
}

EXPORT GM_Error_t32 GM_ConvertCoordGroundToPixelWithOrientationDouble(double aGroundX, double aGroundY, double *aPixelX,
                                                                      double *aPixelY, const GM_Rectangle_t *aWorldBounds,
                                                                      const GM_PixelRect_t *aPixelRect, double aOrientation)
{
    return to_pixel(aGroundX, aGroundY, aPixelX, aPixelY, aWorldBounds, aPixelRect, aOrientation);
}

EXPORT GM_Error_t32 GM_ConvertCoordGroundToPixelDouble(double aGroundX, double aGroundY, double *aPixelX, double *aPixelY,
                                                       const GM_Rectangle_t *aWorldBounds, const GM_PixelRect_t *aPixelRect)
{
    return to_pixel(aGroundX, aGroundY, aPixelX, aPixelY, aWorldBounds, aPixelRect, 0);
}

EXPORT GM_Error_t32 GM_ConvertCoordGroundToPixelWithOrientation(double aGroundX, double aGroundY, int32_t *aPixelX,
                                                                int32_t *aPixelY, const GM_Rectangle_t *aWorldBounds,
                                                                const GM_PixelRect_t *aPixelRect, double aOrientation)
{
    double x, y;
    GM_Error_t32 err = to_pixel(aGroundX, aGroundY, &x, &y, aWorldBounds, aPixelRect, aOrientation);
    *aPixelX = (int32_t)lround(x);
    *aPixelY = (int32_t)lround(y);
    return err;
}

EXPORT GM_Error_t32 GM_ConvertCoordGroundToPixel(double aGroundX, double aGroundY, int32_t *aPixelX, int32_t *aPixelY,
                                                 const GM_Rectangle_t *aWorldBounds, const GM_PixelRect_t *aPixelRect)
{
    return GM_ConvertCoordGroundToPixelWithOrientation(aGroundX, aGroundY, aPixelX, aPixelY, aWorldBounds, aPixelRect, 0);
}

EXPORT GM_Error_t32 GM_ConvertCoordPixelToGroundWithOrientationDouble(double aPixelX, double aPixelY, double *aGroundX,
                                                                      double *aGroundY, const GM_Rectangle_t *aWorldBounds,
                                                                      const GM_PixelRect_t *aPixelRect, double aOrientation)
{
    return to_ground(aPixelX, aPixelY, aGroundX, aGroundY, aWorldBounds, aPixelRect, aOrientation);
}

EXPORT GM_Error_t32 GM_ConvertCoordPixelToGroundDouble(double aPixelX, double aPixelY, double *aGroundX, double *aGroundY,
                                                       const GM_Rectangle_t *aWorldBounds, const GM_PixelRect_t *aPixelRect)
{
    return to_ground(aPixelX, aPixelY, aGroundX, aGroundY, aWorldBounds, aPixelRect, 0);
}

EXPORT GM_Error_t32 GM_ConvertCoordPixelToGroundWithOrientation(int32_t aPixelX, int32_t aPixelY, double *aGroundX,
                                                                double *aGroundY, const GM_Rectangle_t *aWorldBounds,
                                                                const GM_PixelRect_t *aPixelRect, double aOrientation)
{
    return to_ground(aPixelX, aPixelY, aGroundX, aGroundY, aWorldBounds, aPixelRect, aOrientation);
}

EXPORT GM_Error_t32 GM_ConvertCoordPixelToGround(int32_t aPixelX, int32_t aPixelY, double *aGroundX, double *aGroundY,
                                                 const GM_Rectangle_t *aWorldBounds, const GM_PixelRect_t *aPixelRect)
{
    return to_ground(aPixelX, aPixelY, aGroundX, aGroundY, aWorldBounds, aPixelRect, 0);
}

/* A layer's own pixels: (column, row) of its grid, in its projection, with (0,0) the top-left corner. */
EXPORT GM_Error_t32 GM_ConvertCoordLayerGroundToPixel(void *aLayer, double aGroundX, double aGroundY, double *aPixelX,
                                                      double *aPixelY)
{
    Layer *layer = layer_get(aLayer);
    *aPixelX = *aPixelY = 0;
    if (layer == NULL)
        return Error_InvalidLayer;
    if (layer->Width <= 0)
        return Error_NotRasterLayer;
    const double *g = layer->GeoTransform;
    double det = g[1] * g[5] - g[2] * g[4], dx = aGroundX - g[0], dy = aGroundY - g[3];
    *aPixelX = (g[5] * dx - g[2] * dy) / det;
    *aPixelY = (g[1] * dy - g[4] * dx) / det;
    return Error_None;
}

EXPORT GM_Error_t32 GM_ConvertCoordLayerPixelToGround(void *aLayer, double aPixelX, double aPixelY, double *aGroundX,
                                                      double *aGroundY)
{
    Layer *layer = layer_get(aLayer);
    *aGroundX = *aGroundY = 0;
    if (layer == NULL)
        return Error_InvalidLayer;
    if (layer->Width <= 0)
        return Error_NotRasterLayer;
    const double *g = layer->GeoTransform;
    *aGroundX = g[0] + g[1] * aPixelX + g[2] * aPixelY;
    *aGroundY = g[3] + g[4] * aPixelX + g[5] * aPixelY;
    return Error_None;
}
