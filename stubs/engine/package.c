/*
 * Stand-in for the native mapping engine (not the engine itself): packages.
 *
 * A package is one text file holding whole layers, in the stand-in's plain form (fields
 * separated by tabs; text with its backslashes, tabs and line ends escaped):
 *   GMPACKAGE 1
 *   LAYER / DESC text / KIND n / PROJ 3 + 1 + 2 x 16 numbers / UNITS n
 *   GRID width height 6 transform numbers no-data hasValues, then one line of cells per row
 *   LIDAR x y z intensity class return count flags red green blue      (one per point)
 *   FEATURE type class / NAME text / DESCR text / ATTR name value / STYLE numbers
 *   RING count hasElevs, then "x y [z]" lines (the outer ring first, then the holes)
 *   END
 * Loading makes the layers again, owned by the package until it closes. Export flags honoured:
 * ExportPackage_LatLongWGS84, ExportPackage_DiscardAttributes, ExportPackage_NoArea/Line/
 * PointFeatures, ExportPackage_IgnoreBounds (features outside the bounds are left out otherwise).
 */
#include "gm.h"

#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { ExportPackage_LatLongWGS84 = 1, ExportPackage_DiscardAttributes = 4, ExportPackage_NoAreaFeatures = 0x200,
       ExportPackage_NoLineFeatures = 0x400, ExportPackage_NoPointFeatures = 0x800, ExportPackage_IgnoreBounds = 0x80000 };

typedef struct Package { Layer **Layers; uint32_t NumLayers; } Package;

static Package **sPackages;
static size_t sNumPackages;

static Package *package_get(void *aHandle)
{
    for (size_t i = 0; aHandle && i < sNumPackages; i++)
        if (sPackages[i] == aHandle)
            return sPackages[i];
    return NULL;
}

static void put_escaped(FILE *aFile, const char *aText)
{
    for (const char *p = aText ? aText : ""; *p; p++)
        fputs(*p == '\\' ? "\\\\" : *p == '\t' ? "\\t" : *p == '\n' ? "\\n" : (const char[]){ *p, 0 }, aFile);
}

static void put_text(FILE *aFile, const char *aKey, const char *aText)
{
    fprintf(aFile, "%s\t", aKey);
    put_escaped(aFile, aText);
    fputc('\n', aFile);
}

/* Undoes put_text's escapes in place. */
static char *unescape(char *aText)
{
    char *out = aText;
    for (char *p = aText; p && *p; p++)
        *out++ = *p == '\\' && p[1] ? (*++p == 't' ? '\t' : *p == 'n' ? '\n' : *p) : *p;
    if (aText)
        *out = '\0';
    return aText;
}

static void write_ring(FILE *aFile, const Ring *aRing, const GM_Projection_t *aFrom, const GM_Projection_t *aTo)
{
    fprintf(aFile, "RING\t%d\t%d\n", aRing->NumPoints, aRing->Elevs != NULL);
    for (int i = 0; i < aRing->NumPoints; i++) {
        double x = aRing->Points[i].X, y = aRing->Points[i].Y;
        proj_convert(aFrom, aTo, &x, &y);
        fprintf(aFile, aRing->Elevs ? "%.17g\t%.17g\t%.9g\n" : "%.17g\t%.17g\n", x, y, aRing->Elevs ? aRing->Elevs[i] : 0);
    }
}

int in_bounds(const Feature *aFeature, const Layer *aLayer, const GM_Rectangle_t *aBounds)
{
    for (int i = 0; aBounds && i < aFeature->Outer.NumPoints; i++) {
        double x = aFeature->Outer.Points[i].X, y = aFeature->Outer.Points[i].Y;
        proj_convert(&aLayer->Proj, &gCurProj, &x, &y);
        if (x >= aBounds->MinX && x <= aBounds->MaxX && y >= aBounds->MinY && y <= aBounds->MaxY)
            return 1;
    }
    return aBounds == NULL;
}

static void write_layer(FILE *aFile, const Layer *aLayer, const GM_Rectangle_t *aBounds, uint32_t aFlags)
{
    static const GM_Projection_t kWgs84 = { PRJ_GEO, DATUM_WGS_84, PRJ_UNIT_ARC_DEGREES, 0, { { 0, 0 } } };
    const GM_Projection_t *proj = (aFlags & ExportPackage_LatLongWGS84) ? &kWgs84 : &aLayer->Proj;
    const GM_Projection_t *p = proj;
    fprintf(aFile, "LAYER\n");
    put_text(aFile, "DESC", aLayer->Desc);
    fprintf(aFile, "KIND\t%d\nPROJ\t%d\t%d\t%d\t%u", aLayer->Kind, p->ProjSys, p->Datum, p->Unit, p->NumAttrs);
    for (int i = 0; i < 16; i++)
        fprintf(aFile, "\t%d\t%.17g", p->Attr[i].Attr, p->Attr[i].Value);
    fprintf(aFile, "\nUNITS\t%u\n", aLayer->ElevUnits);
    if (aLayer->Width > 0) {
        const double *g = aLayer->GeoTransform;
        fprintf(aFile, "GRID\t%d\t%d\t%.17g\t%.17g\t%.17g\t%.17g\t%.17g\t%.17g\t%.9g\t%d\n", aLayer->Width, aLayer->Height,
                g[0], g[1], g[2], g[3], g[4], g[5], aLayer->NoData, aLayer->Values != NULL);
        for (int r = 0; r < aLayer->Height; r++)
            for (int c = 0; c < aLayer->Width; c++) {
                long i = (long)r * aLayer->Width + c;
                if (aLayer->Values)
                    fprintf(aFile, c ? "\t%.9g" : "%.9g", aLayer->Values[i]);
                else
                    fprintf(aFile, c ? "\t%u" : "%u", aLayer->Colors[i]);
                if (c == aLayer->Width - 1)
                    fputc('\n', aFile);
            }
    }
    for (uint64_t i = 0; i < aLayer->NumLidar; i++) {
        const GM_LidarPoint_t *l = &aLayer->Lidar[i];
        double x = l->Pos.X, y = l->Pos.Y;
        proj_convert(&aLayer->Proj, proj, &x, &y);
        fprintf(aFile, "LIDAR\t%.17g\t%.17g\t%.9g\t%u\t%u\t%u\t%u\t%u\t%u\t%u\t%u\n", x, y, l->ElevMeters, l->Intensity, l->Class,
                l->RetNum, l->RetCount, l->Flags, l->Red, l->Green, l->Blue);
    }
    static const uint32_t kSkip[FT_COUNT] = { ExportPackage_NoAreaFeatures, ExportPackage_NoLineFeatures, ExportPackage_NoPointFeatures };
    for (int t = 0; t < FT_COUNT; t++)
        for (int i = 0; !(aFlags & kSkip[t]) && i < aLayer->NumFeat[t]; i++) {
            const Feature *f = &aLayer->Feat[t][i];
            if (f->Deleted || !in_bounds(f, aLayer, (aFlags & ExportPackage_IgnoreBounds) ? NULL : aBounds))
                continue;
            fprintf(aFile, "FEATURE\t%d\t%u\n", t, f->Class);
            put_text(aFile, "NAME", f->Name);
            put_text(aFile, "DESCR", f->Desc);
            for (int a = 0; !(aFlags & ExportPackage_DiscardAttributes) && a < f->NumAttrs; a++) {
                fprintf(aFile, "ATTR\t");
                put_escaped(aFile, f->Attrs[a].Name);
                put_text(aFile, "", f->Attrs[a].Val);
            }
            const Style *s = &f->Style;
            if (t == FT_AREA)
                fprintf(aFile, "STYLE\t%u\t%u\t%u\t%u\t%u\n", s->Area.BorderPenStyle, s->Area.BorderPenWidth, s->Area.BorderPenColor,
                        s->Area.BrushColor, s->Area.BrushStyle);
            else if (t == FT_LINE)
                fprintf(aFile, "STYLE\t%u\t%u\t%u\n", s->Line.PenStyle, s->Line.PenWidth, s->Line.PenColor);
            else
                fprintf(aFile, "STYLE\t%.9g\t%u\t%u\n", s->Point.Scale, s->Point.Rotation, s->Point.Font.Color);
            write_ring(aFile, &f->Outer, &aLayer->Proj, proj);
            for (int h = 0; h < f->NumHoles; h++)
                if (!f->Holes[h].Deleted)
                    write_ring(aFile, &f->Holes[h], &aLayer->Proj, proj);
        }
    fprintf(aFile, "END\n");
}

EXPORT GM_Error_t32 GM_ExportPackage(const char *aFilename, void **aLayerList, uint32_t aLayerCount, const GM_Rectangle_t *aWorldBounds,
                                     double aSimpThreshold, uint32_t aFlags)
{
    (void)aSimpThreshold;
    if (aFilename == NULL)
        return Error_InvalidParam;
    void **layers = (aLayerList == NULL || aLayerCount == 0) ? GM_GetLoadedLayerList(&aLayerCount) : aLayerList;
    if (aLayerCount == 0)
        return Error_NothingToExport;
    for (uint32_t i = 0; i < aLayerCount; i++)
        if (layer_get(layers[i]) == NULL)
            return Error_InvalidLayer;
    FILE *file = fopen(aFilename, "w");
    if (file == NULL)
        return Error_ExportError;
    fprintf(file, "GMPACKAGE 1\n");
    for (uint32_t i = 0; i < aLayerCount; i++)
        write_layer(file, layer_get(layers[i]), aWorldBounds, aFlags);
    return fclose(file) == 0 ? Error_None : Error_ExportError;
}

/* ---- reading ---- */

static char *field(char **aSave)
{
    return strtok_r(NULL, "\t", aSave);
}

static double num(char **aSave)
{
    char *f = field(aSave);
    return f ? atof(f) : 0;
}

static int read_ring(FILE *aFile, char *aLine, size_t aSize, Ring *aRing, char **aSave)
{
    int n = (int)num(aSave), z = (int)num(aSave);
    aRing->NumPoints = n;
    aRing->Points = gm_grow(NULL, (size_t)n, sizeof(GM_Point_t));
    aRing->Elevs = z ? gm_grow(NULL, (size_t)n, sizeof(float)) : NULL;
    for (int i = 0; i < n; i++) {
        char *save = NULL;
        if (!fgets(aLine, (int)aSize, aFile))
            return 0;
        aRing->Points[i].X = atof(strtok_r(aLine, "\t", &save));
        aRing->Points[i].Y = num(&save);
        if (z)
            aRing->Elevs[i] = (float)num(&save);
    }
    return 1;
}

static GM_Error_t32 read_package(FILE *aFile, Package *aPackage)
{
    size_t size = 1 << 20;
    char *line = malloc(size);
    Layer *layer = NULL;
    Feature *f = NULL;
    int type = 0, rings = 0, ok = 1;
    if (!fgets(line, (int)size, aFile) || strncmp(line, "GMPACKAGE", 9) != 0) {
        free(line);
        return Error_InvalidPackage;
    }
    while (ok && fgets(line, (int)size, aFile)) {
        line[strcspn(line, "\r\n")] = '\0';
        char *save = NULL, *key = strtok_r(line, "\t", &save);
        if (key == NULL)
            continue;
        if (strcmp(key, "LAYER") == 0) {
            layer = layer_new(KIND_VECTOR, NULL);
            layer_hide(layer);
            aPackage->Layers = gm_grow(aPackage->Layers, aPackage->NumLayers + 1, sizeof(Layer *));
            aPackage->Layers[aPackage->NumLayers++] = layer;
        } else if (layer == NULL || strcmp(key, "END") == 0) {
            layer = NULL;
        } else if (strcmp(key, "DESC") == 0) {
            layer->Desc = gm_strdup(unescape(field(&save)));
        } else if (strcmp(key, "KIND") == 0) {
            layer->Kind = (int)num(&save);
        } else if (strcmp(key, "PROJ") == 0) {
            layer->Proj.ProjSys = (int16_t)num(&save);
            layer->Proj.Datum = (int16_t)num(&save);
            layer->Proj.Unit = (int16_t)num(&save);
            layer->Proj.NumAttrs = (uint32_t)num(&save);
            for (int i = 0; i < 16; i++) {
                layer->Proj.Attr[i].Attr = (int16_t)num(&save);
                layer->Proj.Attr[i].Value = num(&save);
            }
        } else if (strcmp(key, "UNITS") == 0) {
            layer->ElevUnits = (uint8_t)num(&save);
        } else if (strcmp(key, "GRID") == 0) {
            layer->Width = (int)num(&save);
            layer->Height = (int)num(&save);
            for (int i = 0; i < 6; i++)
                layer->GeoTransform[i] = num(&save);
            layer->NoData = (float)num(&save);
            int values = (int)num(&save);
            size_t cells = (size_t)layer->Width * (size_t)layer->Height;
            if (values)
                layer->Values = malloc(sizeof(float) * cells);
            else
                layer->Colors = malloc(sizeof(uint32_t) * cells);
            for (int r = 0; ok && r < layer->Height; r++) {
                char *rowSave = NULL;
                ok = fgets(line, (int)size, aFile) != NULL;
                for (int c = 0; ok && c < layer->Width; c++) {
                    char *cell = strtok_r(c ? NULL : line, "\t", &rowSave);
                    double v = cell ? strtod(cell, NULL) : 0;
                    if (values)
                        layer->Values[(size_t)r * layer->Width + c] = (float)v;
                    else
                        layer->Colors[(size_t)r * layer->Width + c] = (uint32_t)v;
                }
            }
        } else if (strcmp(key, "LIDAR") == 0) {
            layer->Lidar = gm_grow(layer->Lidar, layer->NumLidar + 1, sizeof(GM_LidarPoint_t));
            GM_LidarPoint_t *l = &layer->Lidar[layer->NumLidar];
            memset(l, 0, sizeof(*l));
            l->LayerHandle = layer;
            l->PointIdx = layer->NumLidar++;
            l->Pos.X = num(&save);
            l->Pos.Y = num(&save);
            l->ElevMeters = (float)num(&save);
            l->Intensity = (uint16_t)num(&save);
            l->Class = (uint8_t)num(&save);
            l->RetNum = (uint8_t)num(&save);
            l->RetCount = (uint8_t)num(&save);
            l->Flags = (uint32_t)num(&save);
            l->Red = (uint16_t)num(&save);
            l->Green = (uint16_t)num(&save);
            l->Blue = (uint16_t)num(&save);
        } else if (strcmp(key, "FEATURE") == 0) {
            type = (int)num(&save);
            if (type < 0 || type >= FT_COUNT)
                ok = 0;
            else {
                f = layer_add_feature(layer, type);
                f->Class = (uint16_t)num(&save);
                Style style;
                class_style(type, f->Class, &style);
                style_copy(type, &f->Style, &style);
                rings = 0;
            }
        } else if (f && strcmp(key, "NAME") == 0) {
            f->Name = gm_strdup(unescape(field(&save)));
        } else if (f && strcmp(key, "DESCR") == 0) {
            f->Desc = gm_strdup(unescape(field(&save)));
        } else if (f && strcmp(key, "ATTR") == 0) {
            char *name = field(&save), *value = field(&save);
            f->Attrs = gm_grow(f->Attrs, (size_t)f->NumAttrs + 1, sizeof(GM_AttrValue_t));
            f->Attrs[f->NumAttrs].Name = gm_strdup(unescape(name ? name : ""));
            f->Attrs[f->NumAttrs++].Val = gm_strdup(unescape(value ? value : ""));
        } else if (f && strcmp(key, "STYLE") == 0) {
            Style *s = &f->Style;
            if (type == FT_AREA) {
                s->Area.BorderPenStyle = (uint16_t)num(&save);
                s->Area.BorderPenWidth = (uint16_t)num(&save);
                s->Area.BorderPenColor = (uint32_t)num(&save);
                s->Area.BrushColor = (uint32_t)num(&save);
                s->Area.BrushStyle = (uint16_t)num(&save);
            } else if (type == FT_LINE) {
                s->Line.PenStyle = (uint16_t)num(&save);
                s->Line.PenWidth = (uint16_t)num(&save);
                s->Line.PenColor = (uint32_t)num(&save);
            } else {
                s->Point.Scale = (float)num(&save);
                s->Point.Rotation = (uint16_t)num(&save);
                s->Point.Font.Color = (uint32_t)num(&save);
            }
        } else if (f && strcmp(key, "RING") == 0) {
            Ring *ring = &f->Outer;
            if (rings++ > 0) {
                f->Holes = gm_grow(f->Holes, (size_t)f->NumHoles + 1, sizeof(Ring));
                ring = &f->Holes[f->NumHoles++];
                memset(ring, 0, sizeof(*ring));
            }
            ok = read_ring(aFile, line, size, ring, &save);
        }
    }
    free(line);
    return ok ? Error_None : Error_InvalidPackage;
}

EXPORT GM_Error_t32 GM_LoadPackage(const char *aFilename, void **aPackage, uint32_t aLoadFlags)
{
    (void)aLoadFlags;
    *aPackage = NULL;
    FILE *file = aFilename ? fopen(aFilename, "r") : NULL;
    if (file == NULL)
        return Error_LoadError;
    Package *package = calloc(1, sizeof(Package));
    int canceled;
    uint32_t op = progress_start("Loading package", &canceled);
    GM_Error_t32 err = canceled ? Error_OperationCanceled : read_package(file, package);
    progress_stop(op);
    fclose(file);
    if (err != Error_None) {
        for (uint32_t i = 0; i < package->NumLayers; i++)
            layer_close(package->Layers[i]);
        free(package->Layers);
        free(package);
        return err;
    }
    sPackages = gm_grow(sPackages, sNumPackages + 1, sizeof(Package *));
    sPackages[sNumPackages++] = package;
    *aPackage = package;
    return Error_None;
}

/* The package's layers that are still open (a caller may have closed some). */
EXPORT void **GM_GetPackageLayerList(void *aPackage, uint32_t *aLayerCount)
{
    static void **sList;
    Package *package = package_get(aPackage);
    *aLayerCount = 0;
    if (package == NULL)
        return NULL;
    sList = gm_grow(sList, package->NumLayers, sizeof(void *));
    for (uint32_t i = 0; i < package->NumLayers; i++)
        if (layer_get(package->Layers[i]))
            sList[(*aLayerCount)++] = package->Layers[i];
    return sList;
}

EXPORT GM_Error_t32 GM_ClosePackage(void *aPackage)
{
    Package *package = package_get(aPackage);
    if (package == NULL)
        return Error_InvalidParam;
    for (uint32_t i = 0; i < package->NumLayers; i++)
        if (layer_get(package->Layers[i]))
            layer_close(package->Layers[i]);
    for (size_t i = 0; i < sNumPackages; i++)
        if (sPackages[i] == package) {
            memmove(&sPackages[i], &sPackages[i + 1], (sNumPackages - i - 1) * sizeof(Package *));
            sNumPackages--;
            break;
        }
    free(package->Layers);
    free(package);
    return Error_None;
}

EXPORT GM_Error_t32 GM_DrawPackageList(void *aDC, void **aPackageList, uint32_t aPackageCount, uint32_t aDrawFlags,
                                       const GM_Rectangle_t *aWorldBounds, int32_t aLeftPixel, int32_t aTopPixel,
                                       int32_t aPixelWidth, int32_t aPixelHeight)
{
    void **layers = NULL;
    uint32_t count = 0;
    if (aPackageList == NULL || aPackageCount == 0)
        return Error_InvalidParam;
    for (uint32_t p = 0; p < aPackageCount; p++) {
        uint32_t n;
        if (package_get(aPackageList[p]) == NULL) {
            free(layers);
            return Error_InvalidPackage;
        }
        void **list = GM_GetPackageLayerList(aPackageList[p], &n);
        layers = gm_grow(layers, count + n, sizeof(void *));
        memcpy(layers + count, list, n * sizeof(void *));
        count += n;
    }
    GM_Error_t32 err = count ? GM_DrawLayerList(aDC, layers, (int32_t)count, aDrawFlags, aWorldBounds, aLeftPixel, aTopPixel,
                                                aPixelWidth, aPixelHeight)
                             : Error_NothingToExport;
    free(layers);
    return err;
}
