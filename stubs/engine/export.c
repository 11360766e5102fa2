/*
 * Stand-in for the native mapping engine (not the engine itself): exports.
 *
 * Images (raster exports, web tiles, map layout pieces) are rendered by the stand-in's renderer
 * and written by libgdiplus as BMP, PNG or JPG, with a world file beside them (its extension the
 * first and last letter of the image's and a "w") and a .prj with ExportFlags_GenPRJFile.
 * Elevations are written as an Esri ASCII grid (NODATA -9999). Vectors are written as simple
 * text, CSV, KML, SVG or DXF (R12 ASCII). Crop areas set for exports keep only the pixels, cells
 * and features inside them. Positions are in the current projection (KML: WGS 84 degrees).
 * Other formats answer Error_NotSupported.
 */
#include "gm.h"

#include <float.h>
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

/* libgdiplus, declared here as it ships no header */
typedef struct GpImage GpImage;
typedef struct { uint32_t Data1; uint16_t Data2, Data3; uint8_t Data4[8]; } Clsid;
int GdipCreateBitmapFromScan0(int aWidth, int aHeight, int aStride, int aFormat, uint8_t *aScan0, GpImage **aBitmap);
int GdipSaveImageToFile(GpImage *aImage, const uint16_t *aFilename, const Clsid *aEncoder, const void *aParams);
int GdipDisposeImage(GpImage *aImage);
int GdipGetImageWidth(GpImage *aImage, uint32_t *aWidth);
int GdipGetImageHeight(GpImage *aImage, uint32_t *aHeight);
int GdipBitmapGetPixel(GpImage *aBitmap, int aX, int aY, uint32_t *aArgb);
#define PixelFormat32bppARGB 0x26200A

enum { Export_Arc_ASCII_Grid = 8 };
enum { ExportFlags_GenPRJFile = 2 };
enum { Export_DXF = 0, Export_KML = 2, Export_SimpleText = 6, Export_CSV = 7, Export_SVG = 8 };
enum { VectorExportFlags_GenPRJFile = 1, VectorExportFlags_ExportAreas = 4, VectorExportFlags_ExportLines = 8,
       VectorExportFlags_ExportPoints = 0x10, VectorExportFlags_ExportAttrs = 0x20, VectorExportFlags_Export3D = 0x40,
       VectorExportFlags_NoHeaderRow = 0x80 };

/* ---- crop areas (current projection) ---- */

static Ring *sCrop;
static uint32_t sNumCrop;

int in_crop(double aX, double aY)
{
    for (uint32_t i = 0; i < sNumCrop; i++)
        if (point_in_ring(sCrop[i].Points, sCrop[i].NumPoints, aX, aY))
            return 1;
    return sNumCrop == 0;
}

EXPORT GM_Error_t32 GM_SetExportCropAreas(const GM_AreaFeature_t *aAreaList, uint32_t aNumAreas, const GM_Projection_t *aAreaProj)
{
    for (uint32_t i = 0; i < sNumCrop; i++)
        free(sCrop[i].Points);
    free(sCrop);
    sCrop = NULL;
    sNumCrop = 0;
    if (aAreaList == NULL || aNumAreas == 0)
        return Error_None;
    sCrop = calloc(aNumAreas, sizeof(Ring));
    for (uint32_t i = 0; i < aNumAreas; i++) {
        const GM_AreaFeature_t *a = &aAreaList[i];
        if (a->NumPoints < 3 || a->PointList == NULL)
            return Error_InvalidParam;
        sCrop[i].Points = malloc(a->NumPoints * sizeof(GM_Point_t));
        sCrop[i].NumPoints = (int)a->NumPoints;
        sNumCrop++;
        for (uint32_t p = 0; p < a->NumPoints; p++) {
            sCrop[i].Points[p] = a->PointList[p];
            GM_Error_t32 err = proj_convert(aAreaProj, &gCurProj, &sCrop[i].Points[p].X, &sCrop[i].Points[p].Y);
            if (err != Error_None)
                return err;
        }
    }
    return Error_None;
}

/* ---- image files ---- */

static void to_utf16(uint16_t *aOut, const char *aText, size_t aMax)
{
    size_t n = 0;
    while (aText[n] && n < aMax - 1) {
        aOut[n] = (uint8_t)aText[n];
        n++;
    }
    aOut[n] = 0;
}

/* Writes ABGR pixels as a BMP, PNG or JPG file. */
GM_Error_t32 write_image(const char *aFilename, int aFormat, const uint32_t *aPixels, int aWidth, int aHeight)
{
    static const uint32_t kEncoder[] = { [Export_BMP] = 0x557CF400, [Export_JPG] = 0x557CF401, [Export_PNG] = 0x557CF406 };
    Clsid clsid = { kEncoder[aFormat], 0x1A04, 0x11D3, { 0x9A, 0x73, 0x00, 0x00, 0xF8, 0x1E, 0xF3, 0x2E } };
    uint16_t wide[4096];
    GpImage *bitmap = NULL;
    uint32_t *argb = malloc(sizeof(uint32_t) * (size_t)aWidth * (size_t)aHeight);
    for (long i = 0; i < (long)aWidth * aHeight; i++)
        argb[i] = (aPixels[i] & 0xFF00FF00u) | (aPixels[i] & 0xFF) << 16 | (aPixels[i] >> 16 & 0xFF);
    to_utf16(wide, aFilename, 4096);
    gdiplus_start();
    int ok = GdipCreateBitmapFromScan0(aWidth, aHeight, aWidth * 4, PixelFormat32bppARGB, (uint8_t *)argb, &bitmap) == 0
          && GdipSaveImageToFile(bitmap, wide, &clsid, NULL) == 0;
    if (bitmap)
        GdipDisposeImage(bitmap);
    free(argb);
    return ok ? Error_None : Error_ExportError;
}

/* A file beside aFilename with another extension (aExt NULL: the world file's). */
static void sidecar(const char *aFilename, const char *aExt, char *aOut, size_t aSize)
{
    const char *dot = strrchr(aFilename, '.'), *slash = strrchr(aFilename, '/');
    size_t base = (dot && (!slash || dot > slash)) ? (size_t)(dot - aFilename) : strlen(aFilename);
    char world[4] = "wld";
    if (aExt == NULL && dot && (!slash || dot > slash) && strlen(dot) >= 3) {
        world[0] = dot[1];
        world[1] = dot[strlen(dot) - 1];
        world[2] = 'w';
    }
    snprintf(aOut, aSize, "%.*s.%s", (int)base, aFilename, aExt ? aExt : world);
}

GM_Error_t32 write_georeference(const char *aFilename, const GM_Rectangle_t *aBounds, int aWidth, int aHeight,
                                int aWithPrj)
{
    char path[4096];
    double dx = (aBounds->MaxX - aBounds->MinX) / aWidth, dy = (aBounds->MaxY - aBounds->MinY) / aHeight;
    sidecar(aFilename, NULL, path, sizeof(path));
    FILE *file = fopen(path, "w");
    if (file == NULL)
        return Error_ExportError;
    fprintf(file, "%.12g\n0\n0\n%.12g\n%.12g\n%.12g\n", dx, -dy, aBounds->MinX + dx / 2, aBounds->MaxY - dy / 2);
    fclose(file);
    if (!aWithPrj)
        return Error_None;
    sidecar(aFilename, "prj", path, sizeof(path));
    return GM_SaveProjectionToFile(path, &gCurProj, 0);
}

/* Renders the layers over the bounds into a canvas of the given size, the crop areas applied. */
static GM_Error_t32 render(Canvas *aCanvas, void **aLayerList, uint32_t aLayerCount, const GM_Rectangle_t *aWorldBounds,
                           int aWidth, int aHeight, uint32_t aFlags)
{
    GM_Error_t32 err = canvas_begin(aCanvas, aLayerList, aLayerCount, aFlags | DrawFlags_EraseBackground, aWorldBounds, 0, 0,
                                    aWidth, aHeight);
    if (err != Error_None)
        return err;
    draw_layers(aCanvas, aCanvas->Layers, aCanvas->NumLayers, aFlags);
    for (int y = 0; sNumCrop && y < aHeight; y++)
        for (int x = 0; x < aWidth; x++) {
            double gx, gy;
            view_to_ground(&aCanvas->View, x, y, &gx, &gy);
            if (!in_crop(gx, gy))
                aCanvas->Pixels[(long)y * aWidth + x] = GM_GetBackgroundColor();
        }
    return Error_None;
}

/* A size not given follows from the first grid's cell size over the bounds. */
static void default_size(void **aLayerList, uint32_t aLayerCount, const GM_Rectangle_t *aBounds, int *aWidth, int *aHeight)
{
    void **layers = (aLayerList == NULL || aLayerCount == 0) ? GM_GetLoadedLayerList(&aLayerCount) : aLayerList;
    for (uint32_t i = 0; (*aWidth <= 0 || *aHeight <= 0) && i < aLayerCount; i++) {
        Layer *layer = layer_get(layers[i]);
        GM_Rectangle_t cell, out;
        if (layer == NULL || layer->Width <= 0)
            continue;
        cell = (GM_Rectangle_t){ layer->GeoTransform[0], layer->GeoTransform[3] + layer->GeoTransform[5],
                                 layer->GeoTransform[0] + layer->GeoTransform[1], layer->GeoTransform[3] };
        if (aBounds && proj_convert_rect(&layer->Proj, &gCurProj, &cell, &out) == Error_None) {
            if (*aWidth <= 0) *aWidth = (int)lround((aBounds->MaxX - aBounds->MinX) / (out.MaxX - out.MinX));
            if (*aHeight <= 0) *aHeight = (int)lround((aBounds->MaxY - aBounds->MinY) / (out.MaxY - out.MinY));
        }
    }
}

/* The bounds of the layers (all loaded when none are given) in the current projection. */
int layers_bounds(void **aLayerList, uint32_t aLayerCount, GM_Rectangle_t *aOut)
{
    Canvas canvas;
    if (canvas_begin(&canvas, aLayerList, aLayerCount, DrawFlags_DontMaintainAspectRatio, NULL, 0, 0, 1, 1) != Error_None)
        return 0;
    *aOut = canvas.View.World;
    canvas_end(&canvas);
    return 1;
}

/* ---- raster and elevation ---- */

EXPORT GM_Error_t32 GM_ExportRasterEx(const char *aFilename, uint32_t aFormat, void **aLayerList, uint32_t aLayerCount,
                                      const GM_Rectangle_t *aWorldBounds, int32_t aPixelWidth, int32_t aPixelHeight,
                                      uint32_t aFlags, const char *aExtraFlags)
{
    GM_Rectangle_t bounds;
    Canvas canvas;
    (void)aExtraFlags;
    if (aFilename == NULL)
        return Error_InvalidParam;
    if (aFormat != Export_BMP && aFormat != Export_PNG && aFormat != Export_JPG)
        return Error_NotSupported;
    if (aWorldBounds)
        bounds = *aWorldBounds;
    else if (!layers_bounds(aLayerList, aLayerCount, &bounds))
        return Error_NothingToExport;
    default_size(aLayerList, aLayerCount, &bounds, &aPixelWidth, &aPixelHeight);
    if (aPixelWidth <= 0 || aPixelHeight <= 0)
        return Error_InvalidParam;
    GM_Error_t32 err = render(&canvas, aLayerList, aLayerCount, &bounds, aPixelWidth, aPixelHeight, DrawFlags_DontMaintainAspectRatio);
    if (err != Error_None)
        return err;
    err = write_image(aFilename, (int)aFormat, canvas.Pixels, aPixelWidth, aPixelHeight);
    if (err == Error_None)
        err = write_georeference(aFilename, &bounds, aPixelWidth, aPixelHeight, aFlags & ExportFlags_GenPRJFile);
    canvas_end(&canvas);
    return err;
}

/* The caller's bitmap (a libgdiplus bitmap under Mono) written over the bounds. */
EXPORT GM_Error_t32 GM_ExportRasterFromBitmap(const char *aFilename, void *aBitmap, void *aDC, uint32_t aFormat,
                                              const GM_Rectangle_t *aWorldBounds, uint32_t aFlags)
{
    uint32_t w = 0, h = 0, argb;
    (void)aDC;
    if (aFilename == NULL || aBitmap == NULL || aWorldBounds == NULL)
        return Error_InvalidParam;
    if (aFormat != Export_BMP && aFormat != Export_PNG && aFormat != Export_JPG)
        return Error_NotSupported;
    if (GdipGetImageWidth(aBitmap, &w) != 0 || GdipGetImageHeight(aBitmap, &h) != 0 || w == 0 || h == 0)
        return Error_InvalidParam;
    uint32_t *pixels = malloc(sizeof(uint32_t) * w * h);
    for (uint32_t y = 0; y < h; y++)
        for (uint32_t x = 0; x < w; x++) {
            View view = { *aWorldBounds, { 0, (int32_t)w - 1, 0, (int32_t)h - 1 }, 0 };
            double gx, gy;
            argb = 0;
            GdipBitmapGetPixel(aBitmap, (int)x, (int)y, &argb);
            view_to_ground(&view, x, y, &gx, &gy);
            pixels[y * w + x] = !in_crop(gx, gy) ? GM_GetBackgroundColor()
                              : (argb & 0xFF00FF00u) | (argb & 0xFF) << 16 | (argb >> 16 & 0xFF);
        }
    GM_Error_t32 err = write_image(aFilename, (int)aFormat, pixels, (int)w, (int)h);
    free(pixels);
    if (err == Error_None)
        err = write_georeference(aFilename, aWorldBounds, (int)w, (int)h, aFlags & ExportFlags_GenPRJFile);
    return err;
}

EXPORT GM_Error_t32 GM_ExportElevationEx(const char *aFilename, uint32_t aFormat, void **aLayerList, uint32_t aLayerCount,
                                         const GM_Rectangle_t *aWorldBounds, int32_t aPixelWidth, int32_t aPixelHeight,
                                         uint32_t aFlags, uint8_t aElevUnits, const char *aExtraFlags)
{
    GM_Rectangle_t b;
    (void)aExtraFlags;
    if (aFilename == NULL)
        return Error_InvalidParam;
    if (aFormat != Export_Arc_ASCII_Grid)
        return Error_NotSupported;
    if (aWorldBounds)
        b = *aWorldBounds;
    else if (!layers_bounds(aLayerList, aLayerCount, &b))
        return Error_NothingToExport;
    default_size(aLayerList, aLayerCount, &b, &aPixelWidth, &aPixelHeight);
    if (aPixelWidth <= 0 || aPixelHeight <= 0)
        return Error_InvalidParam;
    FILE *file = fopen(aFilename, "w");
    if (file == NULL)
        return Error_ExportError;
    double dx = (b.MaxX - b.MinX) / aPixelWidth, dy = (b.MaxY - b.MinY) / aPixelHeight;
    fprintf(file, "ncols %d\nnrows %d\nxllcorner %.12g\nyllcorner %.12g\n", aPixelWidth, aPixelHeight, b.MinX, b.MinY);
    if (fabs(dx - dy) < 1e-9 * fabs(dx))
        fprintf(file, "cellsize %.12g\n", dx);
    else
        fprintf(file, "dx %.12g\ndy %.12g\n", dx, dy);
    fprintf(file, "NODATA_value -9999\n");
    long found = 0;
    for (int r = 0; r < aPixelHeight; r++) {
        for (int c = 0; c < aPixelWidth; c++) {
            float z;
            double x = b.MinX + (c + 0.5) * dx, y = b.MaxY - (r + 0.5) * dy;
            int has = in_crop(x, y) && elevation_at(aLayerList, aLayerCount, x, y, &z);
            found += has;
            fprintf(file, c ? " %.6g" : "%.6g", has ? z / elev_unit_meters(aElevUnits) : -9999.0);
        }
        fputc('\n', file);
    }
    fclose(file);
    if (found == 0) {
        remove(aFilename);
        return Error_NothingToExport;
    }
    if (aFlags & ExportFlags_GenPRJFile) {
        char prj[4096];
        sidecar(aFilename, "prj", prj, sizeof(prj));
        return GM_SaveProjectionToFile(prj, &gCurProj, 0);
    }
    return Error_None;
}

/* ---- vectors ---- */

typedef struct { const char *CoordSep, *FeatureSep; uint8_t AddStyleAttrs, YCoordFirst, Reserved1, Reserved2; } SimpleTextOpts;

typedef struct {
    FILE *File;
    uint32_t Format, Flags;
    const SimpleTextOpts *Text;
    const GM_Rectangle_t *Bounds;
    double ScaleX, ScaleY;              /* SVG: pixels a unit */
    long Count;
} Writer;

/* The feature's vertices in the current projection (KML: WGS 84 degrees); NULL when it is not exported. */
static GM_Point_t *export_points(const Writer *aWriter, const Layer *aLayer, int aType, const Feature *aFeature)
{
    static const uint32_t kWant[FT_COUNT] = { VectorExportFlags_ExportAreas, VectorExportFlags_ExportLines, VectorExportFlags_ExportPoints };
    uint32_t types = aWriter->Flags & (VectorExportFlags_ExportAreas | VectorExportFlags_ExportLines | VectorExportFlags_ExportPoints);
    if (aFeature->Deleted || (types && !(types & kWant[aType])) || !class_enabled(aType, aFeature->Class))
        return NULL;
    int n = aFeature->Outer.NumPoints, keep = 0;
    GM_Point_t *pts = gm_grow(NULL, (size_t)n, sizeof(GM_Point_t));
    for (int i = 0; i < n; i++) {
        pts[i] = aFeature->Outer.Points[i];
        proj_convert(&aLayer->Proj, &gCurProj, &pts[i].X, &pts[i].Y);
        const GM_Rectangle_t *b = aWriter->Bounds;
        keep |= in_crop(pts[i].X, pts[i].Y) && (!b || (pts[i].X >= b->MinX && pts[i].X <= b->MaxX && pts[i].Y >= b->MinY && pts[i].Y <= b->MaxY));
        if (aWriter->Format == Export_KML)
            proj_convert(&gCurProj, NULL, &pts[i].X, &pts[i].Y);
    }
    if (!keep) {
        free(pts);
        return NULL;
    }
    return pts;
}

static void write_feature(Writer *aWriter, const Layer *aLayer, int aType, const Feature *aFeature, const GM_Point_t *aPts)
{
    FILE *f = aWriter->File;
    int n = aFeature->Outer.NumPoints, z = (aWriter->Flags & VectorExportFlags_Export3D) && aFeature->Outer.Elevs;
    const char *name = aFeature->Name ? aFeature->Name : "";
    aWriter->Count++;
    switch (aWriter->Format) {
    case Export_SimpleText: {
        const char *sep = aWriter->Text && aWriter->Text->CoordSep && aWriter->Text->CoordSep[0] ? aWriter->Text->CoordSep : ",";
        const char *fsep = aWriter->Text && aWriter->Text->FeatureSep ? aWriter->Text->FeatureSep : "";
        int yFirst = aWriter->Text && aWriter->Text->YCoordFirst;
        for (int i = 0; (aWriter->Flags & VectorExportFlags_ExportAttrs) && i < aFeature->NumAttrs; i++)
            fprintf(f, "%s=%s\n", aFeature->Attrs[i].Name, aFeature->Attrs[i].Val);
        for (int i = 0; i < n; i++) {
            fprintf(f, "%.12g%s%.12g", yFirst ? aPts[i].Y : aPts[i].X, sep, yFirst ? aPts[i].X : aPts[i].Y);
            if (z)
                fprintf(f, "%s%.6g", sep, aFeature->Outer.Elevs[i]);
            fputc('\n', f);
        }
        fprintf(f, "%s\n", fsep);
        break;
    }
    case Export_CSV:
        for (int i = 0; i < n; i++) {
            fprintf(f, "%.12g,%.12g", aPts[i].X, aPts[i].Y);
            if (aWriter->Flags & VectorExportFlags_Export3D)
                fprintf(f, ",%.6g", z ? aFeature->Outer.Elevs[i] : 0.0);
            fprintf(f, ",\"%s\"", name);
            for (int a = 0; (aWriter->Flags & VectorExportFlags_ExportAttrs) && a < aFeature->NumAttrs; a++)
                fprintf(f, ",\"%s=%s\"", aFeature->Attrs[a].Name, aFeature->Attrs[a].Val);
            fputc('\n', f);
        }
        if (aType != FT_POINT)
            fputc('\n', f);
        break;
    case Export_KML:
        fprintf(f, "<Placemark><name>%s</name>", name);
        fprintf(f, aType == FT_POINT ? "<Point><coordinates>" : aType == FT_LINE ? "<LineString><coordinates>"
                                     : "<Polygon><outerBoundaryIs><LinearRing><coordinates>");
        for (int i = 0; i <= n - (aType != FT_AREA); i++)
            fprintf(f, "%.10f,%.10f,%g ", aPts[i % n].X, aPts[i % n].Y, z ? aFeature->Outer.Elevs[i % n] : 0.0);
        fprintf(f, aType == FT_POINT ? "</coordinates></Point>" : aType == FT_LINE ? "</coordinates></LineString>"
                                     : "</coordinates></LinearRing></outerBoundaryIs></Polygon>");
        fprintf(f, "</Placemark>\n");
        break;
    case Export_SVG: {
        uint32_t c = aType == FT_AREA ? aFeature->Style.Area.BrushColor : aType == FT_LINE ? aFeature->Style.Line.PenColor
                                                                       : aFeature->Style.Point.Font.Color;
        char color[8];
        snprintf(color, sizeof(color), "#%02X%02X%02X", c & 0xFF, c >> 8 & 0xFF, c >> 16 & 0xFF);
        if (aType == FT_POINT) {
            fprintf(f, "<circle cx=\"%.3f\" cy=\"%.3f\" r=\"2\" fill=\"%s\"><title>%s</title></circle>\n",
                    (aPts[0].X - aWriter->Bounds->MinX) * aWriter->ScaleX, (aWriter->Bounds->MaxY - aPts[0].Y) * aWriter->ScaleY, color, name);
            break;
        }
        fprintf(f, aType == FT_AREA ? "<polygon fill=\"%s\" stroke=\"black\" points=\"" : "<polyline fill=\"none\" stroke=\"%s\" points=\"", color);
        for (int i = 0; i < n; i++)
            fprintf(f, "%.3f,%.3f ", (aPts[i].X - aWriter->Bounds->MinX) * aWriter->ScaleX, (aWriter->Bounds->MaxY - aPts[i].Y) * aWriter->ScaleY);
        fprintf(f, "\"><title>%s</title></%s>\n", name, aType == FT_AREA ? "polygon" : "polyline");
        break;
    }
    case Export_DXF:
        if (aType == FT_POINT) {
            fprintf(f, "0\nPOINT\n8\n%s\n10\n%.12g\n20\n%.12g\n30\n%g\n", aLayer->Desc ? aLayer->Desc : "0", aPts[0].X, aPts[0].Y,
                    z ? aFeature->Outer.Elevs[0] : 0.0);
            break;
        }
        fprintf(f, "0\nPOLYLINE\n8\n%s\n66\n1\n70\n%d\n", aLayer->Desc ? aLayer->Desc : "0", aType == FT_AREA ? 1 : 0);
        for (int i = 0; i < n; i++)
            fprintf(f, "0\nVERTEX\n8\n%s\n10\n%.12g\n20\n%.12g\n30\n%g\n", aLayer->Desc ? aLayer->Desc : "0", aPts[i].X, aPts[i].Y,
                    z ? aFeature->Outer.Elevs[i] : 0.0);
        fprintf(f, "0\nSEQEND\n");
        break;
    }
}

EXPORT GM_Error_t32 GM_ExportVectorList(const char *aFilename, uint32_t aFormat, void **aLayerList, uint32_t aLayerCount,
                                        const GM_Rectangle_t *aWorldBounds, uint32_t aFlags, const void *aFormatOptions,
                                        const char *aExtraFlags, void *aReserved)
{
    GM_Rectangle_t bounds;
    (void)aExtraFlags; (void)aReserved;
    if (aFilename == NULL)
        return Error_InvalidParam;
    if (aFormat != Export_SimpleText && aFormat != Export_CSV && aFormat != Export_KML && aFormat != Export_SVG && aFormat != Export_DXF)
        return Error_NotSupported;
    void **layers = (aLayerList == NULL || aLayerCount == 0) ? GM_GetLoadedLayerList(&aLayerCount) : aLayerList;
    for (uint32_t l = 0; l < aLayerCount; l++)
        if (layer_get(layers[l]) == NULL)
            return Error_InvalidLayer;
    if (aWorldBounds)
        bounds = *aWorldBounds;
    else if (!layers_bounds(layers, aLayerCount, &bounds))
        return Error_NothingToExport;
    Writer w = { fopen(aFilename, "w"), aFormat, aFlags, aFormat == Export_SimpleText ? aFormatOptions : NULL,
                 aWorldBounds ? aWorldBounds : &bounds, 1, 1, 0 };
    if (w.File == NULL)
        return Error_ExportError;
    double width = bounds.MaxX - bounds.MinX, height = bounds.MaxY - bounds.MinY;
    if (aFormat == Export_SVG) {
        w.ScaleX = w.ScaleY = 1000 / fmax(width, height > 0 ? height : 1);
        w.Bounds = &bounds;
        fprintf(w.File, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"%.0f\" height=\"%.0f\">\n", width * w.ScaleX, height * w.ScaleY);
    } else if (aFormat == Export_KML) {
        fprintf(w.File, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<kml xmlns=\"http://www.opengis.net/kml/2.2\"><Document>\n");
    } else if (aFormat == Export_DXF) {
        fprintf(w.File, "0\nSECTION\n2\nENTITIES\n");
    } else if (aFormat == Export_CSV && !(aFlags & VectorExportFlags_NoHeaderRow)) {
        fprintf(w.File, "X,Y%s,NAME%s\n", (aFlags & VectorExportFlags_Export3D) ? ",Z" : "",
                (aFlags & VectorExportFlags_ExportAttrs) ? ",ATTRIBUTES" : "");
    }
    for (uint32_t l = 0; l < aLayerCount; l++) {
        Layer *layer = layer_get(layers[l]);
        for (int t = FT_COUNT - 1; t >= 0; t--)
            for (int i = 0; i < layer->NumFeat[t]; i++) {
                GM_Point_t *pts = export_points(&w, layer, t, &layer->Feat[t][i]);
                if (pts)
                    write_feature(&w, layer, t, &layer->Feat[t][i], pts);
                free(pts);
            }
    }
    if (aFormat == Export_SVG)
        fprintf(w.File, "</svg>\n");
    else if (aFormat == Export_KML)
        fprintf(w.File, "</Document></kml>\n");
    else if (aFormat == Export_DXF)
        fprintf(w.File, "0\nENDSEC\n0\nEOF\n");
    fclose(w.File);
    if (w.Count == 0) {
        remove(aFilename);
        return Error_NothingToExport;
    }
    if (aFlags & VectorExportFlags_GenPRJFile) {
        char prj[4096];
        sidecar(aFilename, "prj", prj, sizeof(prj));
        return GM_SaveProjectionToFile(prj, &gCurProj, 0);
    }
    return Error_None;
}
