/*
 * Stand-in for the native mapping engine (not the engine itself): loading files, and the file
 * dialog answered as a user who accepts the first file offered.
 *
 * Formats read (plain forms that stand in for the engine's many):
 *   .txt .csv   delimited text, one record per line: x,y[,z][,attributes...]
 *   .xyz        the same, loaded as lidar points
 *   .gmc        a map catalog saved by GM_MapCatalogSave (catalog.c)
 *   .asc        Esri ASCII grid (ncols, nrows, xllcorner|xllcenter, yllcorner|yllcenter,
 *               cellsize (or dx and dy), NODATA_value, then rows north to south): an
 *               elevation grid
 * Any other extension answers Error_NotSupported; a missing file, Error_LoadError.
 */
#include "gm.h"

#include <ctype.h>
#include <dirent.h>
#include <float.h>
#include <fnmatch.h>
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define MAX_FIELDS 64

static const char *kFilter =
    "All Supported Files (*.txt;*.csv;*.xyz;*.asc;*.gmc)|*.txt;*.csv;*.xyz;*.asc;*.gmc|"
    "Delimited Text Files (*.txt;*.csv;*.xyz)|*.txt;*.csv;*.xyz|"
    "Esri ASCII Grid Files (*.asc)|*.asc|"
    "Map Catalogs (*.gmc)|*.gmc|";

static const char *extension(const char *aFilename)
{
    const char *dot = strrchr(aFilename, '.');
    const char *slash = strrchr(aFilename, '/');
    return (dot && (!slash || dot > slash)) ? dot + 1 : "";
}

static int parse_number(const char *aText, double *aValue)
{
    char *end;
    if (aText == NULL || *aText == '\0')
        return 0;
    *aValue = strtod(aText, &end);
    while (isspace((unsigned char)*end))
        end++;
    return end != aText && *end == '\0';
}

static char guess_delim(const char *aLine)
{
    if (strchr(aLine, ',')) return ',';
    if (strchr(aLine, ';')) return ';';
    if (strchr(aLine, '\t')) return '\t';
    return ' ';
}

static char *trim(char *aText)
{
    while (*aText == ' ' || *aText == '"')
        aText++;
    size_t len = strlen(aText);
    while (len > 0 && (aText[len - 1] == ' ' || aText[len - 1] == '"'))
        aText[--len] = '\0';
    return aText;
}

/* Splits aLine in place; a space delimiter means runs of blanks. Returns the field count. */
static int split(char *aLine, char aDelim, char **aFields)
{
    int n = 0;
    char *save = NULL, *p = aLine;
    if (aDelim == ' ') {
        for (char *tok = strtok_r(aLine, " \t", &save); tok && n < MAX_FIELDS; tok = strtok_r(NULL, " \t", &save))
            aFields[n++] = trim(tok);
        return n;
    }
    for (;;) {
        char *next = strchr(p, aDelim);
        if (next)
            *next = '\0';
        if (n < MAX_FIELDS)
            aFields[n++] = trim(p);
        if (!next)
            return n;
        p = next + 1;
    }
}

typedef struct {
    int Started;                        /* a line or area is being built */
    Feature *Current;
    GM_Point_t *Xs;                     /* elevation import: collected samples */
    float *Zs;
    size_t NumXs;
} TextState;

static void add_vertex(Feature *aFeature, double aX, double aY, int aHasZ, double aZ)
{
    Ring *ring = &aFeature->Outer;
    ring->Points = gm_grow(ring->Points, ring->NumPoints + 1, sizeof(GM_Point_t));
    ring->Points[ring->NumPoints].X = aX;
    ring->Points[ring->NumPoints].Y = aY;
    if (aHasZ) {
        ring->Elevs = gm_grow(ring->Elevs, ring->NumPoints + 1, sizeof(float));
        ring->Elevs[ring->NumPoints] = (float)aZ;
    }
    ring->NumPoints++;
}

static void add_attrs(Feature *aFeature, char **aNames, char **aValues, int aCount)
{
    aFeature->Attrs = gm_grow(NULL, (size_t)aCount, sizeof(GM_AttrValue_t));
    for (int i = 0; i < aCount; i++) {
        char name[32];
        snprintf(name, sizeof(name), "ATTR%d", i + 1);
        aFeature->Attrs[i].Name = gm_strdup(aNames ? aNames[i] : name);
        aFeature->Attrs[i].Val = gm_strdup(aValues[i]);
    }
    aFeature->NumAttrs = aCount;
}

/* Builds a grid from samples that lie on a regular lattice (an XYZ grid file). */
static GM_Error_t32 grid_from_samples(Layer *aLayer, TextState *aState)
{
    double minX = DBL_MAX, minY = DBL_MAX, maxX = -DBL_MAX, maxY = -DBL_MAX, dx = DBL_MAX, dy = DBL_MAX;
    for (size_t i = 0; i < aState->NumXs; i++) {
        GM_Point_t p = aState->Xs[i];
        if (p.X < minX) minX = p.X;
        if (p.X > maxX) maxX = p.X;
        if (p.Y < minY) minY = p.Y;
        if (p.Y > maxY) maxY = p.Y;
        for (size_t j = 0; j < i; j++) {
            double ddx = fabs(aState->Xs[j].X - p.X), ddy = fabs(aState->Xs[j].Y - p.Y);
            if (ddx > 1e-9 && ddx < dx) dx = ddx;
            if (ddy > 1e-9 && ddy < dy) dy = ddy;
        }
    }
    if (aState->NumXs < 2 || dx == DBL_MAX || dy == DBL_MAX)
        return Error_LoadError;
    aLayer->Width = (int)lround((maxX - minX) / dx) + 1;
    aLayer->Height = (int)lround((maxY - minY) / dy) + 1;
    aLayer->Values = malloc(sizeof(float) * (size_t)aLayer->Width * (size_t)aLayer->Height);
    for (long i = 0; i < (long)aLayer->Width * aLayer->Height; i++)
        aLayer->Values[i] = aLayer->NoData;
    for (size_t i = 0; i < aState->NumXs; i++) {
        long col = lround((aState->Xs[i].X - minX) / dx), row = lround((maxY - aState->Xs[i].Y) / dy);
        aLayer->Values[row * aLayer->Width + col] = aState->Zs[i];
    }
    /* samples are cell centres */
    double g[6] = { minX - dx / 2, dx, 0, maxY + dy / 2, 0, -dy };
    memcpy(aLayer->GeoTransform, g, sizeof(g));
    return Error_None;
}

static GM_Error_t32 load_text(FILE *aFile, const GM_AsciiFormatInfo_t *aFormat, int aImportType, Layer *aLayer,
                              uint32_t aOperation, long aFileSize, int *aSkipped)
{
    char line[8192], header[8192] = "", *fields[MAX_FIELDS], *names[MAX_FIELDS];
    int lineNo = 0, numNames = 0, records = 0, autoZ = -1;
    char delim = 0;
    TextState state = { 0, NULL, NULL, NULL, 0 };
    int skip = aFormat ? aFormat->ColumnsToSkip : 0;
    int yFirst = aFormat && aFormat->CoordOrder == 1;
    double sx = aFormat ? aFormat->ScaleX : 1, sy = aFormat ? aFormat->ScaleY : 1, sz = aFormat ? aFormat->ScaleZ : 1;
    double ox = aFormat ? aFormat->OffsetX : 0, oy = aFormat ? aFormat->OffsetY : 0, oz = aFormat ? aFormat->OffsetZ : 0;
    static const char kDelims[] = { 0, ',', ' ', ';', '\t' };

    if (aFormat && aFormat->CoordDelim < sizeof(kDelims))
        delim = kDelims[aFormat->CoordDelim];
    while (fgets(line, sizeof(line), aFile)) {
        if (lineNo % 1000 == 999 && progress_percent(aOperation, (uint32_t)(100.0 * ftell(aFile) / aFileSize))) {
            free(state.Xs);
            free(state.Zs);
            return Error_OperationCanceled;
        }
        line[strcspn(line, "\r\n")] = '\0';
        int blank = strspn(line, " \t") == strlen(line);
        if (blank) {
            state.Started = 0;          /* a blank line ends the current line or area */
            continue;
        }
        if (delim == 0)
            delim = guess_delim(line);
        int n = split(line, delim, fields);
        double x, y, z = 0;
        int isHeader = aFormat ? (lineNo == 0 && aFormat->ColumnHeadersInFirstRow)
                               : (lineNo == 0 && n > skip + 1 && !parse_number(fields[skip], &x));
        lineNo++;
        if (isHeader) {
            size_t used = 0;
            for (int i = 0; i < n && i < MAX_FIELDS; i++) {
                size_t len = strlen(fields[i]);
                memcpy(header + used, fields[i], len + 1);
                names[i] = header + used;
                used += len + 1;
            }
            numNames = n;
            continue;
        }
        if (n < skip + 2 || !parse_number(fields[skip + yFirst], &x) || !parse_number(fields[skip + !yFirst], &y)) {
            (*aSkipped)++;
            continue;
        }
        if (autoZ < 0) {
            double probe;
            autoZ = aFormat ? aFormat->IncludeElevCoords
                            : (n > skip + 2 && parse_number(fields[skip + 2], &probe));
            if (aImportType == AsciiImport_Elevation || aImportType == AsciiImport_LidarPointCloud)
                autoZ = n > skip + 2;
        }
        int hasZ = autoZ && n > skip + 2 && parse_number(fields[skip + 2], &z);
        x = x * sx + ox;
        y = y * sy + oy;
        z = z * sz + oz;
        int first = skip + 2 + (autoZ ? 1 : 0);
        int numAttrs = n > first ? n - first : 0;
        char **attrNames = numNames >= n ? names + first : NULL;
        records++;
        if (aImportType == AsciiImport_PointOnly) {
            Feature *f = layer_add_feature(aLayer, FT_POINT);
            add_vertex(f, x, y, hasZ, z);
            add_attrs(f, attrNames, fields + first, numAttrs);
        } else if (aImportType == AsciiImport_Vector || aImportType == AsciiImport_Area) {
            if (!state.Started) {
                state.Current = layer_add_feature(aLayer, aImportType == AsciiImport_Area ? FT_AREA : FT_LINE);
                add_attrs(state.Current, attrNames, fields + first, numAttrs);
                state.Started = 1;
            }
            add_vertex(state.Current, x, y, hasZ, z);
        } else if (aImportType == AsciiImport_LidarPointCloud) {
            aLayer->Lidar = gm_grow(aLayer->Lidar, aLayer->NumLidar + 1, sizeof(GM_LidarPoint_t));
            GM_LidarPoint_t *p = &aLayer->Lidar[aLayer->NumLidar];
            memset(p, 0, sizeof(*p));
            p->LayerHandle = aLayer;
            p->PointIdx = aLayer->NumLidar++;
            p->Pos.X = x;
            p->Pos.Y = y;
            p->ElevMeters = (float)z;
            p->RetNum = p->RetCount = 1;
            double v;
            if (numAttrs > 0 && parse_number(fields[first], &v))
                p->Intensity = (uint16_t)v;
            if (numAttrs > 1 && parse_number(fields[first + 1], &v))
                p->Class = (uint8_t)v;
        } else if (aImportType == AsciiImport_Elevation) {
            if (!hasZ)
                continue;
            state.Xs = gm_grow(state.Xs, state.NumXs + 1, sizeof(GM_Point_t));
            state.Zs = gm_grow(state.Zs, state.NumXs + 1, sizeof(float));
            state.Xs[state.NumXs].X = x;
            state.Xs[state.NumXs].Y = y;
            state.Zs[state.NumXs++] = (float)z;
        }
    }
    GM_Error_t32 err = records > 0 ? Error_None : Error_LoadError;
    if (err == Error_None && aImportType == AsciiImport_Elevation) {
        aLayer->Kind = KIND_GRID;
        err = grid_from_samples(aLayer, &state);
    }
    free(state.Xs);
    free(state.Zs);
    return err;
}

static GM_Error_t32 load_ascii_grid(FILE *aFile, Layer *aLayer)
{
    char key[64];
    double value, x0 = 0, y0 = 0, cell = 0, cellY = 0;
    int width = 0, height = 0, centre = 0;
    long pos = ftell(aFile);
    while (fscanf(aFile, "%63s", key) == 1 && !parse_number(key, &value)) {
        if (fscanf(aFile, "%lf", &value) != 1)
            return Error_LoadError;
        if (strcasecmp(key, "ncols") == 0) width = (int)value;
        else if (strcasecmp(key, "nrows") == 0) height = (int)value;
        else if (strcasecmp(key, "xllcorner") == 0) x0 = value;
        else if (strcasecmp(key, "yllcorner") == 0) y0 = value;
        else if (strcasecmp(key, "xllcenter") == 0) { x0 = value; centre = 1; }
        else if (strcasecmp(key, "yllcenter") == 0) { y0 = value; centre = 1; }
        else if (strcasecmp(key, "cellsize") == 0) cell = cellY = value;
        else if (strcasecmp(key, "dx") == 0) cell = value;
        else if (strcasecmp(key, "dy") == 0) cellY = value;
        else if (strcasecmp(key, "nodata_value") == 0) aLayer->NoData = (float)value;
        pos = ftell(aFile);
    }
    if (width <= 0 || height <= 0 || cell <= 0 || cellY <= 0)
        return Error_LoadError;
    fseek(aFile, pos, SEEK_SET);
    if (centre) {
        x0 -= cell / 2;
        y0 -= cellY / 2;
    }
    aLayer->Width = width;
    aLayer->Height = height;
    aLayer->Values = malloc(sizeof(float) * (size_t)width * (size_t)height);
    for (long i = 0; i < (long)width * height; i++) {
        if (fscanf(aFile, "%lf", &value) != 1)
            return Error_LoadError;
        aLayer->Values[i] = (float)value;
    }
    double g[6] = { x0, cell, 0, y0 + cellY * height, 0, -cellY };
    memcpy(aLayer->GeoTransform, g, sizeof(g));
    return Error_None;
}

/*
 * A file that names no projection takes the one in a .prj file beside it, else the answer of the
 * query-projection callback (unless the flags forbid prompts), else the current projection.
 */
static void place_unprojected(Layer *aLayer, const char *aFilename, uint32_t aLoadFlags)
{
    char prj[4096];
    GM_Rectangle_t bounds;
    size_t ext = strlen(extension(aFilename));
    snprintf(prj, sizeof(prj), "%.*s.prj", (int)(strlen(aFilename) - (ext ? ext + 1 : 0)), aFilename);
    if (GM_LoadProjectionFile(prj, &aLayer->Proj) == Error_None)
        return;
    aLayer->Proj = gCurProj;
    layer_bounds(aLayer, &bounds);
    GM_Point_t centre = { (bounds.MinX + bounds.MaxX) / 2, (bounds.MinY + bounds.MaxY) / 2 };
    if (!(aLoadFlags & (LoadFlags_NoProjPrompt | LoadFlags_HideAllPrompts)))
        query_projection(centre, &aLayer->Proj, &aLayer->ElevUnits);
}

GM_Error_t32 load_file(const char *aFilename, const GM_AsciiFormatInfo_t *aFormat,
                       const GM_Projection_t *aProj, uint32_t aLoadFlags, Layer **aLayer)
{
    *aLayer = NULL;
    if (aFilename == NULL || aFilename[0] == '\0')
        return Error_InvalidParam;
    const char *ext = extension(aFilename);
    if (aFormat == NULL && strcasecmp(ext, "gmc") == 0) {
        GM_Error_t32 err = catalog_load(aFilename, aLayer);
        if (err == Error_None)
            notify_child_layer(*aLayer, ChildLayerOp_Load, NULL);
        return err;
    }
    int isText = aFormat != NULL || strcasecmp(ext, "txt") == 0 || strcasecmp(ext, "csv") == 0
              || strcasecmp(ext, "xyz") == 0;
    int isGrid = aFormat == NULL && strcasecmp(ext, "asc") == 0;
    FILE *file = fopen(aFilename, "r");
    if (file == NULL)
        return Error_LoadError;
    if (!isText && !isGrid) {
        fclose(file);
        return Error_NotSupported;
    }
    int importType = aFormat ? aFormat->ImportType
                   : strcasecmp(ext, "xyz") == 0 ? AsciiImport_LidarPointCloud : AsciiImport_PointOnly;
    if (isText && importType > AsciiImport_LidarPointCloud && importType != AsciiImport_Area) {
        fclose(file);
        return Error_NotSupported;
    }
    Layer *layer = layer_new(isGrid || importType == AsciiImport_Elevation ? KIND_GRID
                             : importType == AsciiImport_LidarPointCloud ? KIND_LIDAR : KIND_VECTOR, aFilename);
    layer->TypeName = gm_strdup(isGrid ? "Esri ASCII Grid"
                                : layer->Kind == KIND_LIDAR ? "Lidar Point Cloud (Text)" : "Delimited Text");
    char status[300];
    int canceled, skipped = 0;
    snprintf(status, sizeof(status), "Loading %s", layer->Desc);
    uint32_t op = progress_start(status, &canceled);
    fseek(file, 0, SEEK_END);
    long size = ftell(file);
    rewind(file);
    GM_Error_t32 err = canceled ? Error_OperationCanceled
                     : isGrid ? load_ascii_grid(file, layer)
                     : load_text(file, aFormat, importType, layer, op, size > 0 ? size : 1, &skipped);
    fclose(file);
    if (err == Error_None && progress_percent(op, 100))
        err = Error_OperationCanceled;
    progress_stop(op);
    if (err != Error_None) {
        layer_close(layer);
        return err;
    }
    if (aProj != NULL)
        layer->Proj = *aProj;
    else
        place_unprojected(layer, aFilename, aLoadFlags);
    if (skipped > 0 && !(aLoadFlags & LoadFlags_HideWarnings)) {
        snprintf(status, sizeof(status), "Skipped %d lines of %s that hold no coordinates", skipped, layer->Desc);
        notify_message(status);
    }
    notify_child_layer(layer, ChildLayerOp_Load, NULL);
    *aLayer = layer;
    return Error_None;
}

/* ---- loading entry points ---- */

EXPORT GM_Error_t32 GM_LoadLayer(const char *aFilename, void **aLayer, uint32_t aLoadFlags)
{
    return load_file(aFilename, NULL, NULL, aLoadFlags, (Layer **)aLayer);
}

EXPORT GM_Error_t32 GM_LoadGenericAsciiTextLayer(const char *aFilename, void **aLayer, uint32_t aLoadFlags,
                                                 const GM_AsciiFormatInfo_t *aFormatInfo, const GM_Projection_t *aProj)
{
    static const GM_AsciiFormatInfo_t kDefault = { 0, 0, 0, 0, 0, 0, 0, 0, NULL, 0, 0, 0, 0, 0,
                                                   0, 0, 0, 1, 1, 1, 0, NULL, 0 };
    return load_file(aFilename, aFormatInfo ? aFormatInfo : &kDefault, aProj, aLoadFlags, (Layer **)aLayer);
}

EXPORT GM_Error_t32 GM_LoadLayerListEx(const char *aFilename, void ***aLayerList, uint32_t *aNumLoadedLayers,
                                       uint32_t aLoadFlags, const char *aExtraLoadOptions)
{
    static void *sLoaded[1];
    Layer *layer = NULL;
    (void)aExtraLoadOptions;
    GM_Error_t32 err = load_file(aFilename, NULL, NULL, aLoadFlags, &layer);
    sLoaded[0] = layer;
    *aLayerList = sLoaded;
    *aNumLoadedLayers = layer ? 1 : 0;
    return err;
}

EXPORT const char *GM_GetFilterString(void)
{
    return kFilter;
}

/* Collects the patterns of a "description|patterns|..." filter into aPatterns (';'-separated). */
static void filter_patterns(const char *aFilter, char *aPatterns, size_t aSize)
{
    aPatterns[0] = '\0';
    int part = 0;
    for (const char *p = aFilter; *p != '\0'; part++) {
        size_t len = strcspn(p, "|");
        if ((part & 1) && strlen(aPatterns) + len + 2 < aSize) {
            strncat(aPatterns, p, len);
            strcat(aPatterns, ";");
        }
        p += len + (p[len] == '|');
    }
}

static int matches(const char *aName, const char *aPatterns)
{
    char buf[1024], *save = NULL;
    snprintf(buf, sizeof(buf), "%s", aPatterns);
    for (char *pat = strtok_r(buf, ";", &save); pat; pat = strtok_r(NULL, ";", &save))
        if (fnmatch(pat, aName, FNM_CASEFOLD) == 0)
            return 1;
    return 0;
}

/* The dialog stand-in: the first file (by name) in the folder that the filter offers. */
EXPORT GM_Error_t32 GM_SelectFile(char *aFilename, const char *aFilterStr, const char *aInitialDir, void *aParentWnd)
{
    char patterns[1024];
    struct dirent **entries;
    (void)aParentWnd;
    if (aFilename == NULL)
        return Error_InvalidParam;
    aFilename[0] = '\0';
    const char *dir = (aInitialDir && aInitialDir[0]) ? aInitialDir : ".";
    filter_patterns((aFilterStr && aFilterStr[0]) ? aFilterStr : kFilter, patterns, sizeof(patterns));
    int n = scandir(dir, &entries, NULL, alphasort);
    for (int i = 0; i < n; i++) {
        if (aFilename[0] == '\0' && entries[i]->d_type != DT_DIR && matches(entries[i]->d_name, patterns))
            snprintf(aFilename, 260, "%s/%s", dir, entries[i]->d_name);
        free(entries[i]);
    }
    if (n >= 0)
        free(entries);
    return aFilename[0] ? Error_None : Error_OperationCanceled;
}
