/*
 * Stand-in for the native mapping engine (not the engine itself): the renderer.
 *
 * It renders plainly into memory: the background colour, then per layer its grid cells (by the
 * active shader, or the layer's palette for whole values, or the cells' own colours), its areas
 * (brush colour, then border), lines (pen colour and width) and points (a dot in the font
 * colour), then lidar points of the classes the lidar class filter shows (in their colour, else
 * shaded by elevation). Widths and sizes are scaled by the vector draw scale and the picture is
 * turned by the orientation. Without world bounds the bounds of what is
 * drawn are used, widened to the aspect of the pixels unless DrawFlags_DontMaintainAspectRatio.
 * A device context comes from Graphics.GetHdc() under Mono and libgdiplus puts the picture on it.
 */
#include "gm.h"

#include <float.h>
#include <math.h>
#include <stdlib.h>
#include <string.h>

/* libgdiplus, declared here as it ships no header */
typedef struct GpGraphics GpGraphics;
typedef struct GpImage GpImage;
int GdipCreateFromHDC(void *aHdc, GpGraphics **aGraphics);
int GdipDeleteGraphics(GpGraphics *aGraphics);
int GdipCreateBitmapFromScan0(int aWidth, int aHeight, int aStride, int aFormat, uint8_t *aScan0, GpImage **aBitmap);
int GdipDrawImageRectI(GpGraphics *aGraphics, GpImage *aImage, int aX, int aY, int aWidth, int aHeight);
int GdipDisposeImage(GpImage *aImage);
#define PixelFormat32bppARGB 0x26200A
typedef struct { uint32_t Version; void *DebugEventCallback; int32_t SuppressBackgroundThread, SuppressExternalCodecs; } GdiplusStartupInput;
int GdiplusStartup(uintptr_t *aToken, const GdiplusStartupInput *aInput, void *aOutput);

/* Starts libgdiplus once, for a caller that has not used System.Drawing yet. */
void gdiplus_start(void)
{
    static uintptr_t sToken;
    static const GdiplusStartupInput kInput = { 1, NULL, 0, 0 };
    if (sToken == 0)
        GdiplusStartup(&sToken, &kInput, NULL);
}

enum { PEN_NULL = 5, BRUSH_NULL = 0 };

static uint32_t sBackground = 0xFFFFFFFFu;
static double sOrientation;
static float sVectorDrawScale = 1.0f;
static struct { void *DC; double Scale; } sScales[16];
static int sNextScale;

void draw_reset(void)
{
    sBackground = 0xFFFFFFFFu;
    sOrientation = 0;
    sVectorDrawScale = 1.0f;
    memset(sScales, 0, sizeof(sScales));
    gHaveLastView = 0;
}

/* ---- the canvas: ABGR pixels ---- */

static uint32_t over(uint32_t aDst, uint32_t aSrc)
{
    uint32_t a = aSrc >> 24, out = 0;
    if (a == 255 || (aDst >> 24) == 0)
        return aSrc;
    for (int s = 0; s < 24; s += 8)
        out |= ((((aSrc >> s) & 0xFF) * a + ((aDst >> s) & 0xFF) * (255 - a)) / 255) << s;
    uint32_t outA = a + ((aDst >> 24) * (255 - a)) / 255;
    return out | outA << 24;
}

static void plot(Canvas *aCanvas, int aX, int aY, uint32_t aColor)
{
    if (aX >= 0 && aY >= 0 && aX < aCanvas->Width && aY < aCanvas->Height) {
        uint32_t *px = &aCanvas->Pixels[(long)aY * aCanvas->Width + aX];
        *px = over(*px, aColor);
    }
}

/* A filled square of aSize pixels centred on (aX, aY) in canvas pixels. */
static void dot(Canvas *aCanvas, double aX, double aY, double aSize, uint32_t aColor)
{
    int half = (int)floor((aSize < 1 ? 1 : aSize) / 2);
    int cx = (int)lround(aX), cy = (int)lround(aY);
    for (int y = cy - half; y <= cy + half; y++)
        for (int x = cx - half; x <= cx + half; x++)
            plot(aCanvas, x, y, aColor);
}

static void segment(Canvas *aCanvas, GM_Point_t aA, GM_Point_t aB, double aWidth, uint32_t aColor)
{
    double len = hypot(aB.X - aA.X, aB.Y - aA.Y);
    int steps = (int)ceil(len) + 1;
    if (steps > 100000)
        steps = 100000;
    for (int i = 0; i <= steps; i++) {
        double t = (double)i / steps;
        dot(aCanvas, aA.X + t * (aB.X - aA.X), aA.Y + t * (aB.Y - aA.Y), aWidth, aColor);
    }
}

/*
 * Fills the rings (outer and holes) by the even-odd rule, one scan line per pixel row, in one
 * colour or tiled with a pattern.
 */
static void fill(Canvas *aCanvas, GM_Point_t **aRings, const int *aCounts, int aNumRings, uint32_t aColor,
                 const uint32_t *aPattern, int aPatternWidth, int aPatternHeight)
{
    double xs[4096];
    for (int y = 0; y < aCanvas->Height; y++) {
        int n = 0;
        for (int r = 0; r < aNumRings; r++)
            for (int i = 0, j = aCounts[r] - 1; i < aCounts[r] && n < 4096; j = i++) {
                GM_Point_t a = aRings[r][i], b = aRings[r][j];
                if ((a.Y > y) != (b.Y > y))
                    xs[n++] = a.X + (y - a.Y) * (b.X - a.X) / (b.Y - a.Y);
            }
        for (int i = 1; i < n; i++)
            for (int k = i; k > 0 && xs[k - 1] > xs[k]; k--) {
                double t = xs[k];
                xs[k] = xs[k - 1];
                xs[k - 1] = t;
            }
        for (int i = 0; i + 1 < n; i += 2)
            for (int x = (int)ceil(xs[i]); x <= (int)floor(xs[i + 1]); x++)
                plot(aCanvas, x, y, aPattern ? aPattern[(y % aPatternHeight) * aPatternWidth + (x < 0 ? 0 : x) % aPatternWidth] : aColor);
    }
}

/* ---- layers ---- */

static GM_Point_t to_canvas(const Canvas *aCanvas, const Layer *aLayer, GM_Point_t aPoint)
{
    GM_Point_t out;
    proj_convert(&aLayer->Proj, &gCurProj, &aPoint.X, &aPoint.Y);
    view_to_pixel(&aCanvas->View, aPoint.X, aPoint.Y, &out.X, &out.Y);
    out.X -= aCanvas->View.Pixels.Left;
    out.Y -= aCanvas->View.Pixels.Top;
    return out;
}

static GM_Point_t *ring_canvas(const Canvas *aCanvas, const Layer *aLayer, const Ring *aRing)
{
    GM_Point_t *out = gm_grow(NULL, (size_t)aRing->NumPoints, sizeof(GM_Point_t));
    for (int i = 0; i < aRing->NumPoints; i++)
        out[i] = to_canvas(aCanvas, aLayer, aRing->Points[i]);
    return out;
}

/* Metres per unit of the layer's projection, near (aX, aY): for slopes of geographic grids. */
static void ground_meters(const Layer *aLayer, double aY, double *aMx, double *aMy)
{
    double mpu = proj_meters_per_unit(&aLayer->Proj);
    if (mpu > 0) {
        *aMx = *aMy = mpu;
        return;
    }
    double f = aLayer->Proj.Unit == PRJ_UNIT_RADIANS ? 180 / M_PI : aLayer->Proj.Unit == 3 ? 1 / 3600.0 : 1;
    *aMy = 111320.0 * f;
    *aMx = *aMy * cos(aY * f * M_PI / 180);
}

static uint32_t cell_color(const Layer *aLayer, int aCol, int aRow, float aLow, float aHigh, int *aHas)
{
    float v, e, w, n, s;
    *aHas = 0;
    if (aLayer->Colors) {
        uint32_t c = aLayer->Colors[(long)aRow * aLayer->Width + aCol];
        const GM_RasterDisplayOptions_t *o = &aLayer->RasterOpts;
        *aHas = !(o->Transparent && (c & 0xFFFFFF) == (o->TransparentColor & 0xFFFFFF));
        return c;
    }
    if (!grid_value(aLayer, aCol, aRow, &v))
        return 0;
    *aHas = 1;
    float raw = aLayer->Values[(long)aRow * aLayer->Width + aCol];
    if (aLayer->NumPalette > 0 && raw == floorf(raw) && raw >= 0 && raw < aLayer->NumPalette)
        return aLayer->Palette[(int)raw];
    double mx, my, gy = aLayer->GeoTransform[3] + aLayer->GeoTransform[5] * aRow;
    ground_meters(aLayer, gy, &mx, &my);
    if (!grid_value(aLayer, aCol + 1, aRow, &e)) e = v;
    if (!grid_value(aLayer, aCol - 1, aRow, &w)) w = v;
    if (!grid_value(aLayer, aCol, aRow - 1, &n)) n = v;
    if (!grid_value(aLayer, aCol, aRow + 1, &s)) s = v;
    double cx = fabs(aLayer->GeoTransform[1]) * mx * 2, cy = fabs(aLayer->GeoTransform[5]) * my * 2;
    return shade_relief(shade_color(v, aLow, aHigh), v, (e - w) / cx, (n - s) / cy);
}

static void draw_grid(Canvas *aCanvas, const Layer *aLayer)
{
    float low = 0, high = 0;
    if (aLayer->Values)
        grid_range(aLayer, &low, &high);
    for (int y = 0; y < aCanvas->Height; y++)
        for (int x = 0; x < aCanvas->Width; x++) {
            double gx, gy, col, row;
            int has;
            view_to_ground(&aCanvas->View, aCanvas->View.Pixels.Left + x, aCanvas->View.Pixels.Top + y, &gx, &gy);
            if (proj_convert(&gCurProj, &aLayer->Proj, &gx, &gy) != Error_None || !grid_locate(aLayer, gx, gy, &col, &row))
                continue;
            uint32_t c = cell_color(aLayer, (int)col, (int)row, low, high, &has);
            if (has)
                plot(aCanvas, x, y, c);
        }
}

static void draw_vectors(Canvas *aCanvas, const Layer *aLayer, uint32_t aFlags)
{
    double scale = sVectorDrawScale;
    for (int i = 0; !(aFlags & DrawFlags_HideAreas) && i < aLayer->NumFeat[FT_AREA]; i++) {
        const Feature *f = &aLayer->Feat[FT_AREA][i];
        if (f->Deleted || !class_enabled(FT_AREA, f->Class))
            continue;
        GM_Point_t *rings[256];
        int counts[256], n = 0;
        rings[n] = ring_canvas(aCanvas, aLayer, &f->Outer);
        counts[n++] = f->Outer.NumPoints;
        for (int h = 0; h < f->NumHoles && n < 256; h++)
            if (!f->Holes[h].Deleted) {
                rings[n] = ring_canvas(aCanvas, aLayer, &f->Holes[h]);
                counts[n++] = f->Holes[h].NumPoints;
            }
        const GM_AreaStyle_t *s = &f->Style.Area;
        int pw = 0, ph = 0;
        const uint32_t *pattern = brush_image(s->BrushStyle, &pw, &ph);
        if (s->BrushStyle != BRUSH_NULL)
            fill(aCanvas, rings, counts, n, s->BrushColor, pw > 0 && ph > 0 ? pattern : NULL, pw, ph);
        for (int r = 0; r < n; r++) {
            for (int p = 0; s->BorderPenStyle != PEN_NULL && p < counts[r]; p++)
                segment(aCanvas, rings[r][p], rings[r][(p + 1) % counts[r]], s->BorderPenWidth * scale, s->BorderPenColor);
            free(rings[r]);
        }
    }
    for (int i = 0; !(aFlags & DrawFlags_HideLines) && i < aLayer->NumFeat[FT_LINE]; i++) {
        const Feature *f = &aLayer->Feat[FT_LINE][i];
        const GM_LineStyle_t *s = &f->Style.Line;
        if (f->Deleted || s->PenStyle == PEN_NULL || !class_enabled(FT_LINE, f->Class))
            continue;
        GM_Point_t *ring = ring_canvas(aCanvas, aLayer, &f->Outer);
        for (int p = 0; p + 1 < f->Outer.NumPoints; p++)
            segment(aCanvas, ring[p], ring[p + 1], s->PenWidth * scale, s->PenColor);
        free(ring);
    }
    for (int i = 0; !(aFlags & DrawFlags_HidePoints) && i < aLayer->NumFeat[FT_POINT]; i++) {
        const Feature *f = &aLayer->Feat[FT_POINT][i];
        if (f->Deleted || !class_enabled(FT_POINT, f->Class))
            continue;
        GM_Point_t at = to_canvas(aCanvas, aLayer, f->Outer.Points[0]);
        float size = f->Style.Point.Scale > 0 ? f->Style.Point.Scale : 1;
        int sw = 0, sh = 0;
        const uint32_t *symbol = symbol_image(f->Style.Point.SymbolName, &sw, &sh);
        int dw = (int)lround(sw * size * scale), dh = (int)lround(sh * size * scale);
        for (int y = 0; symbol && y < dh; y++)
            for (int x = 0; x < dw; x++) {
                uint32_t c = symbol[(y * sh / dh) * sw + x * sw / dw];
                if (c >> 24)
                    plot(aCanvas, (int)lround(at.X) - dw / 2 + x, (int)lround(at.Y) - dh / 2 + y, c);
            }
        if (symbol == NULL)
            dot(aCanvas, at.X, at.Y, 3 * size * scale, f->Style.Point.Font.Color | 0xFF000000u);
    }
    float low = FLT_MAX, high = -FLT_MAX;
    for (uint64_t i = 0; i < aLayer->NumLidar; i++) {
        low = fminf(low, aLayer->Lidar[i].ElevMeters);
        high = fmaxf(high, aLayer->Lidar[i].ElevMeters);
    }
    for (uint64_t i = 0; !(aFlags & DrawFlags_HidePoints) && i < aLayer->NumLidar; i++) {
        const GM_LidarPoint_t *p = &aLayer->Lidar[i];
        if (!lidar_class_shown(p->Class))
            continue;
        GM_Point_t at = to_canvas(aCanvas, aLayer, p->Pos);
        uint32_t c = (p->Flags & 1) ? 0xFF000000u | (uint32_t)(p->Blue >> 8) << 16 | (uint32_t)(p->Green >> 8) << 8 | (p->Red >> 8)
                                    : shade_color(p->ElevMeters, low, high);
        dot(aCanvas, at.X, at.Y, scale, c);
    }
}

void draw_layers(Canvas *aCanvas, Layer **aLayers, uint32_t aCount, uint32_t aFlags)
{
    for (uint32_t i = 0; i < aCount; i++) {
        if (!aLayers[i]->Enabled)
            continue;
        for (uint32_t m = 0; aLayers[i]->Kind == KIND_CATALOG && m < aLayers[i]->NumMaps; m++) {
            Layer *map = catalog_map(aLayers[i], m);
            if (map && !aLayers[i]->Maps[m].Disabled)
                draw_layers(aCanvas, &map, 1, aFlags);
        }
        if (aLayers[i]->Width > 0)
            draw_grid(aCanvas, aLayers[i]);
        draw_vectors(aCanvas, aLayers[i], aFlags);
    }
}

/*
 * Resolves the layers (NULL or none: all loaded) and the view. Without world bounds the bounds of
 * the layers are used; both are widened to the aspect of the pixels unless the flags say not to.
 */
GM_Error_t32 canvas_begin(Canvas *aCanvas, void **aLayerList, uint32_t aLayerCount, uint32_t aFlags,
                          const GM_Rectangle_t *aWorldBounds, int aLeft, int aTop, int aWidth, int aHeight)
{
    memset(aCanvas, 0, sizeof(*aCanvas));
    if (aWidth <= 0 || aHeight <= 0 || (aLayerList == NULL && aLayerCount > 0))
        return Error_InvalidParam;
    void **handles = (aLayerList == NULL || aLayerCount == 0) ? GM_GetLoadedLayerList(&aLayerCount) : aLayerList;
    aCanvas->Layers = gm_grow(NULL, aLayerCount, sizeof(Layer *));
    GM_Rectangle_t world = { DBL_MAX, DBL_MAX, -DBL_MAX, -DBL_MAX };
    for (uint32_t i = 0; i < aLayerCount; i++) {
        GM_Rectangle_t native, global;
        Layer *layer = layer_get(handles[i]);
        if (layer == NULL) {
            free(aCanvas->Layers);
            return Error_InvalidLayer;
        }
        aCanvas->Layers[aCanvas->NumLayers++] = layer;
        layer_bounds(layer, &native);
        if (native.MaxX > native.MinX || native.MaxY > native.MinY || layer->NumFeat[FT_POINT] + layer->NumLidar > 0)
            if (proj_convert_rect(&layer->Proj, &gCurProj, &native, &global) == Error_None) {
                world.MinX = fmin(world.MinX, global.MinX);
                world.MinY = fmin(world.MinY, global.MinY);
                world.MaxX = fmax(world.MaxX, global.MaxX);
                world.MaxY = fmax(world.MaxY, global.MaxY);
            }
    }
    if (aWorldBounds)
        world = *aWorldBounds;
    if (world.MinX > world.MaxX) {
        free(aCanvas->Layers);
        return Error_NothingToExport;
    }
    if (world.MaxX == world.MinX) { world.MinX -= 0.5; world.MaxX += 0.5; }
    if (world.MaxY == world.MinY) { world.MinY -= 0.5; world.MaxY += 0.5; }
    if (!(aFlags & DrawFlags_DontMaintainAspectRatio)) {
        double perX = (world.MaxX - world.MinX) / aWidth, perY = (world.MaxY - world.MinY) / aHeight;
        double per = fmax(perX, perY), cx = (world.MinX + world.MaxX) / 2, cy = (world.MinY + world.MaxY) / 2;
        world = (GM_Rectangle_t){ cx - per * aWidth / 2, cy - per * aHeight / 2, cx + per * aWidth / 2, cy + per * aHeight / 2 };
    }
    GM_PixelRect_t pixels = { aLeft, aLeft + aWidth - 1, aTop, aTop + aHeight - 1 };
    if (aWidth == 1) pixels.Right++;
    if (aHeight == 1) pixels.Bottom++;
    view_make(&world, &pixels, sOrientation, &aCanvas->View);
    aCanvas->Width = aWidth;
    aCanvas->Height = aHeight;
    aCanvas->Pixels = calloc((size_t)aWidth * (size_t)aHeight, sizeof(uint32_t));
    for (long i = 0; (aFlags & DrawFlags_EraseBackground) && i < (long)aWidth * aHeight; i++)
        aCanvas->Pixels[i] = sBackground;
    gLastView = aCanvas->View;
    gHaveLastView = 1;
    return Error_None;
}

void canvas_end(Canvas *aCanvas)
{
    free(aCanvas->Pixels);
    free(aCanvas->Layers);
    aCanvas->Pixels = NULL;
    aCanvas->Layers = NULL;
}

/* Puts the canvas on the device context at its pixel rectangle, and notes the drawn scale. */
GM_Error_t32 canvas_to_dc(Canvas *aCanvas, void *aDC)
{
    GpGraphics *graphics = NULL;
    GpImage *bitmap = NULL;
    long n = (long)aCanvas->Width * aCanvas->Height;
    uint32_t *argb = malloc(sizeof(uint32_t) * (size_t)n);
    gdiplus_start();
    for (long i = 0; i < n; i++) {
        uint32_t c = aCanvas->Pixels[i];
        argb[i] = (c & 0xFF00FF00u) | (c & 0xFF) << 16 | (c >> 16 & 0xFF);
    }
    int ok = aDC && GdipCreateFromHDC(aDC, &graphics) == 0
          && GdipCreateBitmapFromScan0(aCanvas->Width, aCanvas->Height, aCanvas->Width * 4, PixelFormat32bppARGB,
                                       (uint8_t *)argb, &bitmap) == 0
          && GdipDrawImageRectI(graphics, bitmap, aCanvas->View.Pixels.Left, aCanvas->View.Pixels.Top, aCanvas->Width,
                                aCanvas->Height) == 0;
    if (bitmap)
        GdipDisposeImage(bitmap);
    if (graphics)
        GdipDeleteGraphics(graphics);
    free(argb);
    if (!ok)
        return Error_DrawError;
    double w, h;
    if (rect_size_meters(&aCanvas->View.World, &w, &h) == Error_None) {
        for (int i = 0; i < 16; i++)
            if (sScales[i].DC == aDC)
                sScales[i].DC = NULL;
        sScales[sNextScale].DC = aDC;
        sScales[sNextScale].Scale = w / (aCanvas->Width * 0.0254 / 96);
        sNextScale = (sNextScale + 1) % 16;
    }
    return Error_None;
}

static GM_Error_t32 draw_to_dc(void *aDC, void **aLayerList, uint32_t aLayerCount, uint32_t aDrawFlags,
                               const GM_Rectangle_t *aWorldBounds, int32_t aLeftPixel, int32_t aTopPixel,
                               int32_t aPixelWidth, int32_t aPixelHeight)
{
    Canvas canvas;
    GM_Error_t32 err = canvas_begin(&canvas, aLayerList, aLayerCount, aDrawFlags, aWorldBounds, aLeftPixel, aTopPixel,
                                    aPixelWidth, aPixelHeight);
    if (err != Error_None)
        return err;
    int canceled;
    uint32_t op = progress_start("Drawing", &canceled);
    if (!canceled) {
        draw_layers(&canvas, canvas.Layers, canvas.NumLayers, aDrawFlags);
        err = canvas_to_dc(&canvas, aDC);
    } else {
        err = Error_OperationCanceled;
    }
    progress_stop(op);
    canvas_end(&canvas);
    return err;
}

/* A filled arrow aLength x aWidth pixels in size pointing along aBearing (degrees clockwise from
 * north) at aPos (current projection), put on the device context over the given view (the last
 * drawn one for what is not given). */
GM_Error_t32 draw_marker(void *aDC, const GM_Rectangle_t *aWorld, const GM_PixelRect_t *aPixels, GM_Point_t aPos,
                         double aBearing, double aLength, double aWidth, uint32_t aColor)
{
    Canvas canvas;
    memset(&canvas, 0, sizeof(canvas));
    if (!view_make(aWorld, aPixels, sOrientation, &canvas.View))
        return Error_InvalidParam;
    canvas.Width = canvas.View.Pixels.Right - canvas.View.Pixels.Left + 1;
    canvas.Height = canvas.View.Pixels.Bottom - canvas.View.Pixels.Top + 1;
    canvas.Pixels = calloc((size_t)canvas.Width * (size_t)canvas.Height, sizeof(uint32_t));
    double cx, cy, a = (aBearing + canvas.View.Orientation) * M_PI / 180, dx = sin(a), dy = -cos(a);
    view_to_pixel(&canvas.View, aPos.X, aPos.Y, &cx, &cy);
    cx -= canvas.View.Pixels.Left;
    cy -= canvas.View.Pixels.Top;
    GM_Point_t arrow[3] = { { cx + dx * aLength / 2, cy + dy * aLength / 2 },
                            { cx - dx * aLength / 2 - dy * aWidth / 2, cy - dy * aLength / 2 + dx * aWidth / 2 },
                            { cx - dx * aLength / 2 + dy * aWidth / 2, cy - dy * aLength / 2 - dx * aWidth / 2 } };
    GM_Point_t *rings[1] = { arrow };
    int counts[1] = { 3 };
    fill(&canvas, rings, counts, 1, (aColor >> 24) ? aColor : aColor | 0xFF000000u, NULL, 0, 0);
    GM_Error_t32 err = canvas_to_dc(&canvas, aDC);
    free(canvas.Pixels);
    return err;
}

/* ---- drawing entry points ---- */

EXPORT GM_Error_t32 GM_DrawLayer(void *aDC, void *aLayer, const GM_Rectangle_t *aWorldBounds, int32_t aLeftPixel,
                                 int32_t aTopPixel, int32_t aPixelWidth, int32_t aPixelHeight)
{
    if (layer_get(aLayer) == NULL)
        return Error_InvalidLayer;
    return draw_to_dc(aDC, &aLayer, 1, 0, aWorldBounds, aLeftPixel, aTopPixel, aPixelWidth, aPixelHeight);
}

EXPORT GM_Error_t32 GM_DrawLayerList(void *aDC, void **aLayerList, int32_t aLayerCount, uint32_t aDrawFlags,
                                     const GM_Rectangle_t *aWorldBounds, int32_t aLeftPixel, int32_t aTopPixel,
                                     int32_t aPixelWidth, int32_t aPixelHeight)
{
    if (aLayerCount < 0)
        return Error_InvalidParam;
    return draw_to_dc(aDC, aLayerList, (uint32_t)aLayerCount, aDrawFlags, aWorldBounds, aLeftPixel, aTopPixel,
                      aPixelWidth, aPixelHeight);
}

/* The extra option string names nothing the stand-in draws differently. */
EXPORT GM_Error_t32 GM_DrawLayerListEx(void *aDC, void **aLayerList, int32_t aLayerCount, uint32_t aDrawFlags,
                                       const GM_Rectangle_t *aWorldBounds, int32_t aLeftPixel, int32_t aTopPixel,
                                       int32_t aPixelWidth, int32_t aPixelHeight, const char *aExtraOpts)
{
    (void)aExtraOpts;
    return GM_DrawLayerList(aDC, aLayerList, aLayerCount, aDrawFlags, aWorldBounds, aLeftPixel, aTopPixel,
                            aPixelWidth, aPixelHeight);
}

/* Writes one ABGR pixel in a GM_ColorFormat_t32 (0 ABGR32, 1 ARGB32, 2 RGB565, 3 BGR24, 4 RGB24). */
static void write_pixel(uint8_t *aAt, uint32_t aFormat, uint32_t aColor)
{
    uint8_t r = aColor & 0xFF, g = aColor >> 8 & 0xFF, b = aColor >> 16 & 0xFF, a = aColor >> 24;
    switch (aFormat) {
    case 0: aAt[0] = r; aAt[1] = g; aAt[2] = b; aAt[3] = a; break;
    case 1: aAt[0] = b; aAt[1] = g; aAt[2] = r; aAt[3] = a; break;
    case 2: { uint16_t v = (uint16_t)((r >> 3) << 11 | (g >> 2) << 5 | (b >> 3)); memcpy(aAt, &v, 2); break; }
    case 3: aAt[0] = b; aAt[1] = g; aAt[2] = r; break;
    default: aAt[0] = r; aAt[1] = g; aAt[2] = b; break;
    }
}

/* A memory draw always starts from the background colour. */
EXPORT GM_Error_t32 GM_DrawLayerListToMemory(void **aLayerList, uint32_t aLayerCount, uint32_t aDrawFlags,
                                             const GM_Rectangle_t *aWorldBounds, uint32_t aColorFormat,
                                             int32_t aPixelWidth, int32_t aPixelHeight, void *aDataBuf,
                                             int32_t aRowWidthBytes)
{
    static const int kBytes[] = { 4, 4, 2, 3, 3 };
    Canvas canvas;
    if (aColorFormat > 4 || aDataBuf == NULL)
        return Error_InvalidParam;
    GM_Error_t32 err = canvas_begin(&canvas, aLayerList, aLayerCount, aDrawFlags | DrawFlags_EraseBackground, aWorldBounds,
                                    0, 0, aPixelWidth, aPixelHeight);
    if (err != Error_None)
        return err;
    draw_layers(&canvas, canvas.Layers, canvas.NumLayers, aDrawFlags);
    int bytes = kBytes[aColorFormat], stride = aRowWidthBytes > bytes * aPixelWidth ? aRowWidthBytes : bytes * aPixelWidth;
    for (int y = 0; y < aPixelHeight; y++)
        for (int x = 0; x < aPixelWidth; x++)
            write_pixel((uint8_t *)aDataBuf + (long)y * stride + (long)x * bytes, aColorFormat,
                        canvas.Pixels[(long)y * aPixelWidth + x]);
    canvas_end(&canvas);
    return Error_None;
}

/*
 * Black lines at every multiple of the spacing across the view: in degrees of latitude and
 * longitude (curved in a projected view) when aLatLonGrid, else in units of the current
 * projection; only inside aMaxGridBounds (in the same units) when it is given.
 */
EXPORT GM_Error_t32 GM_DrawGridLinesEx(void *aDC, uint8_t aLatLonGrid, double aGridSpacing, const GM_Rectangle_t *aWorldBounds,
                                       int32_t aLeftPixel, int32_t aTopPixel, int32_t aPixelWidth, int32_t aPixelHeight,
                                       const GM_Rectangle_t *aMaxGridBounds)
{
    Canvas canvas;
    GM_Rectangle_t world, range;
    if (aGridSpacing <= 0 || aPixelWidth <= 0 || aPixelHeight <= 0 || (aWorldBounds == NULL && !gHaveLastView))
        return Error_InvalidParam;
    world = aWorldBounds ? *aWorldBounds : gLastView.World;
    GM_Error_t32 err = proj_convert_rect(&gCurProj, aLatLonGrid ? NULL : &gCurProj, &world, &range);
    if (err != Error_None)
        return err;
    if (aMaxGridBounds) {
        range.MinX = fmax(range.MinX, aMaxGridBounds->MinX);
        range.MinY = fmax(range.MinY, aMaxGridBounds->MinY);
        range.MaxX = fmin(range.MaxX, aMaxGridBounds->MaxX);
        range.MaxY = fmin(range.MaxY, aMaxGridBounds->MaxY);
    }
    if ((range.MaxX - range.MinX) / aGridSpacing > 2000 || (range.MaxY - range.MinY) / aGridSpacing > 2000)
        return Error_InvalidParam;
    err = canvas_begin(&canvas, NULL, 0, DrawFlags_DontMaintainAspectRatio, &world, aLeftPixel, aTopPixel, aPixelWidth, aPixelHeight);
    if (err != Error_None)
        return err;
    Layer frame;
    memset(&frame, 0, sizeof(frame));
    frame.Proj = aLatLonGrid ? (GM_Projection_t){ PRJ_GEO, DATUM_WGS_84, PRJ_UNIT_ARC_DEGREES, 0, { { 0, 0 } } } : gCurProj;
    for (int axis = 0; axis < 2; axis++) {
        double lo = axis ? range.MinY : range.MinX, hi = axis ? range.MaxY : range.MaxX;
        for (double v = ceil(lo / aGridSpacing) * aGridSpacing; v <= hi; v += aGridSpacing)
            for (int k = 0; k < 64; k++) {
                double a = (axis ? range.MinX : range.MinY) + k * ((axis ? range.MaxX - range.MinX : range.MaxY - range.MinY) / 64);
                double b = a + (axis ? range.MaxX - range.MinX : range.MaxY - range.MinY) / 64;
                GM_Point_t p = axis ? (GM_Point_t){ a, v } : (GM_Point_t){ v, a };
                GM_Point_t q = axis ? (GM_Point_t){ b, v } : (GM_Point_t){ v, b };
                segment(&canvas, to_canvas(&canvas, &frame, p), to_canvas(&canvas, &frame, q), 1, 0xFF000000u);
            }
    }
    err = canvas_to_dc(&canvas, aDC);
    canvas_end(&canvas);
    return err;
}

EXPORT double GM_GetLastDrawnScale(void *aDC)
{
    for (int i = 0; i < 16; i++)
        if (sScales[i].DC == aDC && aDC != NULL)
            return sScales[i].Scale;
    return 0;
}

EXPORT uint32_t GM_GetBackgroundColor(void)
{
    return sBackground;
}

EXPORT uint32_t GM_SetBackgroundColor(uint32_t aBgColor)
{
    uint32_t previous = sBackground;
    sBackground = aBgColor;
    return previous;
}

EXPORT GM_Error_t32 GM_SetOrientation(double aOrientation)
{
    if (isnan(aOrientation) || isinf(aOrientation))
        return Error_InvalidParam;
    sOrientation = fmod(aOrientation, 360);
    return Error_None;
}

EXPORT float GM_SetVectorDrawScale(float aDrawScale)
{
    float previous = sVectorDrawScale;
    if (aDrawScale > 0)
        sVectorDrawScale = aDrawScale;
    return previous;
}
