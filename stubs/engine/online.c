/*
 * Stand-in for the native mapping engine (not the engine itself): online sources.
 *
 * No tile server can be reached here, so the stand-in keeps a short list of named sources. Loading
 * one makes a raster layer over the requested latitude/longitude bounds (the world when none are
 * given) at the web-tile zoom level that fits them into 256 pixels: each tile of that level shows
 * as a square of the source's colour with a darker border. Zoom levels follow the usual web tiling
 * (level z has 2^z by 2^z tiles of 256 pixels around the world). A location's metadata is a small
 * text file (in the temp folder option's folder, else /tmp) naming the source, zoom and tile.
 */
#include "gm.h"

#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define EQUATOR 40075016.686            /* metres around the equator on the WGS 84 sphere */

typedef struct {
    const uint16_t *Name;
    uint32_t Type;
    const GM_AttrValue_t *AttrList;
    uint32_t AttrListSize;
} GM_OnlineSourceInfo_t;
SIZE_CHECK(GM_OnlineSourceInfo_t, 32);

typedef struct { const char *Name; uint32_t Type; uint32_t Color; GM_AttrValue_t Attrs[2]; } Source;

static const Source kSources[] = {
    { "Street Tiles", 0x05, 0xFFD0E0F0u, { { "URL", "http://localhost/tiles/{z}/{x}/{y}.png" }, { "MAX_ZOOM", "19" } } },
    { "Terrain Tiles", 0x06, 0xFF90C0A0u, { { "URL", "http://localhost/terrain/{z}/{x}/{y}.png" }, { "MAX_ZOOM", "15" } } },
    { "Satellite Tiles", 0x01, 0xFF406050u, { { "URL", "http://localhost/wmts" }, { "GROUP", "IMAGERY" } } },
};
#define NUM_SOURCES (sizeof(kSources) / sizeof(kSources[0]))

static uint16_t sNames[NUM_SOURCES][32];

static const GM_OnlineSourceInfo_t *source_infos(void)
{
    static GM_OnlineSourceInfo_t sInfos[NUM_SOURCES];
    for (size_t i = 0; i < NUM_SOURCES; i++) {
        for (size_t c = 0; c < 31 && (c == 0 || kSources[i].Name[c - 1]); c++)
            sNames[i][c] = (uint8_t)kSources[i].Name[c];
        sInfos[i] = (GM_OnlineSourceInfo_t){ sNames[i], kSources[i].Type, kSources[i].Attrs, 2 };
    }
    return sInfos;
}

static int find_source(const char *aName)
{
    for (size_t i = 0; aName && i < NUM_SOURCES; i++)
        if (strcasecmp(kSources[i].Name, aName) == 0)
            return (int)i;
    return -1;
}

/* Web tile position of a longitude/latitude (degrees) at a zoom level. */
static void tile_of(double aLon, double aLat, int aZoom, int *aX, int *aY)
{
    double n = 1 << aZoom, lat = fmax(-85.0511, fmin(85.0511, aLat)) * M_PI / 180;
    *aX = (int)fmin(n - 1, floor((aLon + 180) / 360 * n));
    *aY = (int)fmin(n - 1, floor((1 - log(tan(lat) + 1 / cos(lat)) / M_PI) / 2 * n));
}

/* The level whose tiles of 256 pixels show aMetersPerPixel best (0 to 22). */
static int zoom_for(double aMetersPerPixel)
{
    double z = log2(EQUATOR / (256 * aMetersPerPixel));
    return (int)fmax(0, fmin(22, round(z)));
}

EXPORT const GM_OnlineSourceInfo_t *GM_GetAvailableOnlineSourceList(uint32_t *aSourceCnt)
{
    *aSourceCnt = NUM_SOURCES;
    return source_infos();
}

/* The caller reads its block back even on an error, so the block is cleared first. */
EXPORT GM_Error_t32 GM_GetOnlineSourceInfo(const char *aSourceName, GM_OnlineSourceInfo_t *aSourceInfo, void *aReserved)
{
    (void)aReserved;
    if (aSourceInfo == NULL)
        return Error_InvalidParam;
    memset(aSourceInfo, 0, sizeof(*aSourceInfo));
    int i = find_source(aSourceName);
    if (i < 0)
        return Error_OnlineUnknownSource;
    *aSourceInfo = source_infos()[i];
    return Error_None;
}

EXPORT GM_Error_t32 GM_LoadOnlineLayer(const char *aSourceName, const GM_Rectangle_t *aLatLonRect, void **aLayer,
                                       const char *aExtraLoadOptions)
{
    static const GM_Projection_t kGeo = { PRJ_GEO, DATUM_WGS_84, PRJ_UNIT_ARC_DEGREES, 0, { { 0, 0 } } };
    (void)aExtraLoadOptions;
    *aLayer = NULL;
    int s = find_source(aSourceName);
    if (s < 0)
        return Error_OnlineUnknownSource;
    GM_Rectangle_t r = aLatLonRect ? *aLatLonRect : (GM_Rectangle_t){ -180, -85, 180, 85 };
    if (r.MaxX <= r.MinX || r.MaxY <= r.MinY || r.MinY < -90 || r.MaxY > 90)
        return Error_InvalidParam;
    double w, h;
    GM_Projection_t saved = gCurProj;       /* r is in degrees, whatever the current projection */
    gCurProj = kGeo;
    rect_size_meters(&r, &w, &h);
    gCurProj = saved;
    int zoom = zoom_for(fmax(w, h) / 256);
    int width = 256, height = (int)fmax(1, lround(256 * (r.MaxY - r.MinY) / (r.MaxX - r.MinX)));
    Layer *layer = layer_new(KIND_RASTER, NULL);
    layer->Desc = gm_strdup(kSources[s].Name);
    layer->TypeName = gm_strdup("Online Tiles");
    layer->Source = gm_strdup(kSources[s].Name);
    layer->Zoom = zoom;
    layer->Proj = kGeo;
    layer->Width = width;
    layer->Height = height;
    double g[6] = { r.MinX, (r.MaxX - r.MinX) / width, 0, r.MaxY, 0, -(r.MaxY - r.MinY) / height };
    memcpy(layer->GeoTransform, g, sizeof(g));
    layer->Colors = malloc(sizeof(uint32_t) * (size_t)width * (size_t)height);
    uint32_t c = kSources[s].Color, dark = 0xFF000000u | ((c >> 1) & 0x7F7F7F);
    for (int y = 0; y < height; y++)
        for (int x = 0; x < width; x++) {
            int tx, ty, nx, ny;
            tile_of(g[0] + g[1] * (x + 0.5), g[3] + g[5] * (y + 0.5), zoom, &tx, &ty);
            tile_of(g[0] + g[1] * (x + 1.5), g[3] + g[5] * (y + 1.5), zoom, &nx, &ny);
            layer->Colors[(long)y * width + x] = (tx != nx || ty != ny) ? dark : c;
        }
    notify_child_layer(layer, ChildLayerOp_Load, NULL);
    *aLayer = layer;
    return Error_None;
}

/* The zoom level that shows the world bounds (current projection) across the pixel rectangle. */
EXPORT GM_Error_t32 GM_GetOnlineLayerZoomScale(void *aLayer, const GM_Rectangle_t *aWorldBounds, const GM_PixelRect_t *aPixelRect,
                                               uint8_t aForExport, const char *aExtraOpts, uint32_t *aZoomScale, void *aReserved)
{
    View view;
    double w, h;
    (void)aForExport; (void)aExtraOpts; (void)aReserved;
    *aZoomScale = 0;
    Layer *layer = layer_get(aLayer);
    if (layer == NULL)
        return Error_InvalidLayer;
    if (layer->Source == NULL)
        return Error_NotSupported;
    if (!view_make(aWorldBounds, aPixelRect, 0, &view))
        return Error_InvalidParam;
    GM_Error_t32 err = rect_size_meters(&view.World, &w, &h);
    if (err == Error_None)
        *aZoomScale = (uint32_t)zoom_for(w / (view.Pixels.Right - view.Pixels.Left + 1));
    return err;
}

EXPORT GM_Error_t32 GM_GetOnlineLayerLocationMetadata(void *aLayer, double aXCoord, double aYCoord, char **aOutFilename, void *aReserved)
{
    double lon = aXCoord, lat = aYCoord;
    int tx, ty;
    (void)aReserved;
    *aOutFilename = NULL;
    Layer *layer = layer_get(aLayer);
    if (layer == NULL)
        return Error_InvalidLayer;
    if (layer->Source == NULL)
        return Error_NotSupported;
    GM_Error_t32 err = proj_convert(&gCurProj, NULL, &lon, &lat);
    if (err != Error_None)
        return err;
    tile_of(lon, lat, layer->Zoom, &tx, &ty);
    const char *folder = GM_GetMiscOption(268, NULL);
    char path[4096];
    snprintf(path, sizeof(path), "%s/online_%d_%d_%d.txt", folder && folder[0] ? folder : "/tmp", layer->Zoom, tx, ty);
    FILE *file = fopen(path, "w");
    if (file == NULL)
        return Error_FileError;
    fprintf(file, "SOURCE=%s\nZOOM=%d\nTILE_X=%d\nTILE_Y=%d\nLONGITUDE=%.8f\nLATITUDE=%.8f\n", layer->Source, layer->Zoom, tx, ty, lon, lat);
    fclose(file);
    *aOutFilename = gm_strdup(path);
    return Error_None;
}
