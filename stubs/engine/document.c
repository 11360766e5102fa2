/*
 * Stand-in for the native mapping engine (not the engine itself): PDF, web tiles, GeoPackage
 * and map layout pieces.
 *
 * PDF: one page (Letter, Legal, Tabloid, Ledger, A3, A4 or A5; Letter when no size is named;
 * turned with PDF_Landscape), margins in inches (MinX left, MaxX right, MinY bottom, MaxY top),
 * the header and footer text in Helvetica, the features as vector paths in their style colours
 * and the grids as one image, the map kept to its aspect unless PDF_FillPage, and a border in
 * the border style when PDF_BorderStyleValid.
 * Web tiles (Google Maps, TMS, OSM forms): level z splits the bounds into 2^z by 2^z tiles of
 * the tile size (256 when 0), written as <folder>/<z>/<x>_<y>.bmp (or .png/.jpg as the options'
 * raster format says) beside an HTML index page (the file name given) that names them.
 * GeoPackage (SQLite): the required tables and one feature table per layer, with a geometry
 * (GeoPackage binary: header and WKB) and a text column per attribute; a STYLE column when asked.
 * Map layout pieces need a layout loaded (GM_LoadMapLayoutFile): a scale bar, an elevation
 * legend (the active shader over the loaded grids' range) or a map legend (a swatch per layer).
 */
#include "gm.h"

#include <math.h>
#include <sqlite3.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

enum { PDF_FillPage = 1, PDF_Landscape = 2, PDF_BorderStyleValid = 8 };
enum { DrawFlags_HideVectors = 0xE00 };

/* ---- PDF ---- */

typedef struct {
    uint32_t Flags;
    const char *PageSizeName;
    uint32_t DPI;
    GM_Rectangle_t MarginRect;
    const char *HeaderStr;
    const GM_FontDef_t *HeaderFont;
    const char *FooterStr;
    const GM_FontDef_t *FooterFont;
    double SymbolScale;
    uint16_t BorderStyle, BorderWidth;
    uint32_t BorderColor;
} GM_ExportOptsPDF_t;
SIZE_CHECK(GM_ExportOptsPDF_t, 104);

typedef struct { char *Text; size_t Length, Size; } Buffer;

static void put(Buffer *aBuf, const char *aFormat, ...) __attribute__((format(printf, 2, 3)));
static void put(Buffer *aBuf, const char *aFormat, ...)
{
    va_list args;
    for (;;) {
        va_start(args, aFormat);
        int n = vsnprintf(aBuf->Text + aBuf->Length, aBuf->Size - aBuf->Length, aFormat, args);
        va_end(args);
        if (n >= 0 && aBuf->Length + (size_t)n < aBuf->Size) {
            aBuf->Length += (size_t)n;
            return;
        }
        aBuf->Size = aBuf->Size * 2 + (size_t)n + 64;
        aBuf->Text = realloc(aBuf->Text, aBuf->Size);
    }
}

static void color_op(Buffer *aBuf, uint32_t aAbgr, const char *aOp)
{
    put(aBuf, "%.3f %.3f %.3f %s\n", (aAbgr & 0xFF) / 255.0, (aAbgr >> 8 & 0xFF) / 255.0, (aAbgr >> 16 & 0xFF) / 255.0, aOp);
}

static void text_op(Buffer *aBuf, const char *aText, const GM_FontDef_t *aFont, double aX, double aY)
{
    double size = aFont && aFont->PointSize ? aFont->PointSize : 12;
    color_op(aBuf, aFont ? aFont->Color : 0, "rg");
    put(aBuf, "BT /F1 %.1f Tf %.2f %.2f Td (", size, aX, aY);
    for (const char *p = aText; *p; p++)
        put(aBuf, (*p == '(' || *p == ')' || *p == '\\') ? "\\%c" : "%c", *p);
    put(aBuf, ") Tj ET\n");
}

/* The page position of a layer's position: the map maps onto the box (x, y, w, h) in points. */
static void page_xy(const View *aView, const double aBox[4], const Layer *aLayer, GM_Point_t aP, double *aX, double *aY)
{
    proj_convert(&aLayer->Proj, &gCurProj, &aP.X, &aP.Y);
    *aX = aBox[0] + (aP.X - aView->World.MinX) / (aView->World.MaxX - aView->World.MinX) * aBox[2];
    *aY = aBox[1] + (aP.Y - aView->World.MinY) / (aView->World.MaxY - aView->World.MinY) * aBox[3];
}

static void ring_path(Buffer *aBuf, const View *aView, const double aBox[4], const Layer *aLayer, const Ring *aRing, int aClose)
{
    for (int i = 0; i < aRing->NumPoints; i++) {
        double x, y;
        page_xy(aView, aBox, aLayer, aRing->Points[i], &x, &y);
        put(aBuf, "%.2f %.2f %s\n", x, y, i ? "l" : "m");
    }
    if (aClose)
        put(aBuf, "h\n");
}

static void pdf_features(Buffer *aBuf, const Canvas *aCanvas, const double aBox[4], double aSymbolScale)
{
    for (uint32_t l = 0; l < aCanvas->NumLayers; l++) {
        const Layer *layer = aCanvas->Layers[l];
        for (int t = 0; layer->Enabled && t < FT_COUNT; t++)
            for (int i = 0; i < layer->NumFeat[t]; i++) {
                const Feature *f = &layer->Feat[t][i];
                double x, y;
                if (f->Deleted || !class_enabled(t, f->Class))
                    continue;
                page_xy(&aCanvas->View, aBox, layer, f->Outer.Points[0], &x, &y);
                if (t == FT_POINT) {
                    double s = 1.5 * (aSymbolScale > 0 ? aSymbolScale : 1) * (f->Style.Point.Scale > 0 ? f->Style.Point.Scale : 1);
                    color_op(aBuf, f->Style.Point.Font.Color, "rg");
                    put(aBuf, "%.2f %.2f %.2f %.2f re f\n", x - s, y - s, 2 * s, 2 * s);
                } else if (t == FT_LINE) {
                    color_op(aBuf, f->Style.Line.PenColor, "RG");
                    put(aBuf, "%d w\n", f->Style.Line.PenWidth ? f->Style.Line.PenWidth : 1);
                    ring_path(aBuf, &aCanvas->View, aBox, layer, &f->Outer, 0);
                    put(aBuf, "S\n");
                } else {
                    ring_path(aBuf, &aCanvas->View, aBox, layer, &f->Outer, 1);
                    for (int h = 0; h < f->NumHoles; h++)
                        if (!f->Holes[h].Deleted)
                            ring_path(aBuf, &aCanvas->View, aBox, layer, &f->Holes[h], 1);
                    color_op(aBuf, f->Style.Area.BrushColor, "rg");
                    color_op(aBuf, f->Style.Area.BorderPenColor, "RG");
                    put(aBuf, "%d w %s\n", f->Style.Area.BorderPenWidth ? f->Style.Area.BorderPenWidth : 1,
                        f->Style.Area.BrushStyle ? "B*" : "S");
                }
            }
    }
}

EXPORT GM_Error_t32 GM_ExportPDF(const char *aFilename, void **aLayerList, uint32_t aLayerCount, const GM_Rectangle_t *aWorldBounds,
                                 const GM_ExportOptsPDF_t *aExportOpts)
{
    static const struct { const char *Name; double W, H; } kPages[] = {
        { "Letter", 612, 792 }, { "Legal", 612, 1008 }, { "Tabloid", 792, 1224 }, { "Ledger", 1224, 792 },
        { "A3", 842, 1191 }, { "A4", 595, 842 }, { "A5", 420, 595 } };
    GM_ExportOptsPDF_t none;
    const GM_ExportOptsPDF_t *o = aExportOpts;
    if (o == NULL) {
        memset(&none, 0, sizeof(none));
        o = &none;
    }
    if (aFilename == NULL)
        return Error_InvalidParam;
    int page = -1;
    for (int i = 0; i < 7; i++)
        if (o->PageSizeName == NULL || o->PageSizeName[0] == '\0' ? i == 0 : strcasecmp(o->PageSizeName, kPages[i].Name) == 0)
            page = page < 0 ? i : page;
    if (page < 0)
        return Error_InvalidParam;
    double pw = (o->Flags & PDF_Landscape) ? kPages[page].H : kPages[page].W, ph = (o->Flags & PDF_Landscape) ? kPages[page].W : kPages[page].H;
    double box[4] = { o->MarginRect.MinX * 72, o->MarginRect.MinY * 72,
                      pw - (o->MarginRect.MinX + o->MarginRect.MaxX) * 72, ph - (o->MarginRect.MinY + o->MarginRect.MaxY) * 72 };
    if (box[2] <= 0 || box[3] <= 0)
        return Error_InvalidParam;
    double dpi = o->DPI ? o->DPI : 72;
    int iw = (int)lround(box[2] / 72 * dpi), ih = (int)lround(box[3] / 72 * dpi);
    Canvas canvas;
    GM_Error_t32 err = canvas_begin(&canvas, aLayerList, aLayerCount,
                                    DrawFlags_EraseBackground | ((o->Flags & PDF_FillPage) ? DrawFlags_DontMaintainAspectRatio : 0),
                                    aWorldBounds, 0, 0, iw, ih);
    if (err != Error_None)
        return err;
    int grids = 0;
    for (uint32_t i = 0; i < canvas.NumLayers; i++)
        grids += canvas.Layers[i]->Width > 0 && canvas.Layers[i]->Enabled;
    if (grids)
        draw_layers(&canvas, canvas.Layers, canvas.NumLayers, DrawFlags_HideVectors);
    Buffer content = { NULL, 0, 0 };
    put(&content, "q %.2f %.2f %.2f %.2f re W n\n", box[0], box[1], box[2], box[3]);
    if (grids)
        put(&content, "q %.2f 0 0 %.2f %.2f %.2f cm /Im1 Do Q\n", box[2], box[3], box[0], box[1]);
    pdf_features(&content, &canvas, box, o->SymbolScale);
    put(&content, "Q\n");
    if ((o->Flags & PDF_BorderStyleValid) && o->BorderStyle != 5) {
        color_op(&content, o->BorderColor, "RG");
        put(&content, "%d w %.2f %.2f %.2f %.2f re S\n", o->BorderWidth ? o->BorderWidth : 1, box[0], box[1], box[2], box[3]);
    }
    if (o->HeaderStr && o->HeaderStr[0])
        text_op(&content, o->HeaderStr, o->HeaderFont, box[0], fmin(ph - 14, box[1] + box[3] + 4));
    if (o->FooterStr && o->FooterStr[0])
        text_op(&content, o->FooterStr, o->FooterFont, box[0], fmax(4, box[1] - 16));
    FILE *file = fopen(aFilename, "wb");
    if (file == NULL) {
        free(content.Text);
        canvas_end(&canvas);
        return Error_ExportError;
    }
    long offsets[7];
    fprintf(file, "%%PDF-1.4\n");
    offsets[1] = ftell(file);
    fprintf(file, "1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj\n");
    offsets[2] = ftell(file);
    fprintf(file, "2 0 obj << /Type /Pages /Kids [3 0 R] /Count 1 >> endobj\n");
    offsets[3] = ftell(file);
    fprintf(file, "3 0 obj << /Type /Page /Parent 2 0 R /MediaBox [0 0 %.0f %.0f] /Contents 4 0 R "
                  "/Resources << /Font << /F1 5 0 R >> %s >> >> endobj\n", pw, ph, grids ? "/XObject << /Im1 6 0 R >>" : "");
    offsets[4] = ftell(file);
    fprintf(file, "4 0 obj << /Length %zu >> stream\n%s\nendstream endobj\n", content.Length + 1, content.Text);
    offsets[5] = ftell(file);
    fprintf(file, "5 0 obj << /Type /Font /Subtype /Type1 /BaseFont /Helvetica >> endobj\n");
    offsets[6] = ftell(file);
    if (grids) {
        fprintf(file, "6 0 obj << /Type /XObject /Subtype /Image /Width %d /Height %d /ColorSpace /DeviceRGB "
                      "/BitsPerComponent 8 /Length %ld >> stream\n", iw, ih, 3L * iw * ih);
        for (long i = 0; i < (long)iw * ih; i++) {
            uint32_t c = canvas.Pixels[i];
            fputc(c & 0xFF, file);
            fputc(c >> 8 & 0xFF, file);
            fputc(c >> 16 & 0xFF, file);
        }
        fprintf(file, "\nendstream endobj\n");
    }
    long xref = ftell(file);
    int count = grids ? 7 : 6;
    fprintf(file, "xref\n0 %d\n0000000000 65535 f \n", count);
    for (int i = 1; i < count; i++)
        fprintf(file, "%010ld 00000 n \n", offsets[i]);
    fprintf(file, "trailer << /Size %d /Root 1 0 R >>\nstartxref\n%ld\n%%%%EOF\n", count, xref);
    fclose(file);
    free(content.Text);
    canvas_end(&canvas);
    return Error_None;
}

/* ---- web tiles ---- */

typedef struct {
    const char *MapName;
    int32_t MaxZoomLevel;
    uint32_t NumZoomLevels, Format, Flags;
    const char *ApiKey, *BgMapName;
    double Translucency, XRes, YRes;
    const char *WWTilePath;
    uint32_t *TileCount;
    const char *CustomTileFName, *MapDescription, *MapType;
    uint32_t TileSize;
} GM_WebFormatExportOpts_t;
SIZE_CHECK(GM_WebFormatExportOpts_t, 112);

enum { Export_GoogleMaps = 0, Export_TMS = 4, Export_OSM = 5 };

EXPORT GM_Error_t32 GM_ExportWebFormat(const char *aFilename, uint32_t aWebFormat, void **aLayerList, uint32_t aLayerCount,
                                       const GM_Rectangle_t *aWorldBounds, GM_WebFormatExportOpts_t *aExportOpts, const char *aExtraFlags)
{
    GM_Rectangle_t bounds;
    (void)aExtraFlags;
    if (aExportOpts && aExportOpts->TileCount)
        *aExportOpts->TileCount = 0;
    if (aFilename == NULL || aExportOpts == NULL)
        return Error_InvalidParam;
    if (aWebFormat != Export_GoogleMaps && aWebFormat != Export_TMS && aWebFormat != Export_OSM)
        return Error_NotSupported;
    if (aWorldBounds)
        bounds = *aWorldBounds;
    else if (!layers_bounds(aLayerList, aLayerCount, &bounds))
        return Error_NothingToExport;
    uint32_t levels = aExportOpts->NumZoomLevels ? (aExportOpts->NumZoomLevels > 6 ? 6 : aExportOpts->NumZoomLevels) : 1;
    int size = aExportOpts->TileSize ? (int)(aExportOpts->TileSize > 1024 ? 1024 : aExportOpts->TileSize) : 256;
    uint32_t format = aExportOpts->Format == Export_PNG || aExportOpts->Format == Export_JPG ? aExportOpts->Format : Export_BMP;
    const char *ext = format == Export_PNG ? "png" : format == Export_JPG ? "jpg" : "bmp";
    char folder[4096], path[4200];
    snprintf(folder, sizeof(folder), "%s", aFilename);
    char *slash = strrchr(folder, '/');
    if (slash)
        *slash = '\0';
    else
        strcpy(folder, ".");
    FILE *index = fopen(aFilename, "w");
    if (index == NULL)
        return Error_ExportError;
    fprintf(index, "<html><head><title>%s</title></head><body>\n", aExportOpts->MapName ? aExportOpts->MapName : "");
    uint32_t count = 0;
    GM_Error_t32 err = Error_None;
    for (uint32_t z = 0; err == Error_None && z < levels; z++) {
        int n = 1 << z;
        snprintf(path, sizeof(path), "%s/%u", folder, z);
        mkdir(path, 0755);
        for (int ty = 0; err == Error_None && ty < n; ty++)
            for (int tx = 0; err == Error_None && tx < n; tx++) {
                double w = (bounds.MaxX - bounds.MinX) / n, h = (bounds.MaxY - bounds.MinY) / n;
                GM_Rectangle_t tile = { bounds.MinX + tx * w, bounds.MaxY - (ty + 1) * h, bounds.MinX + (tx + 1) * w, bounds.MaxY - ty * h };
                Canvas canvas;
                err = canvas_begin(&canvas, aLayerList, aLayerCount, DrawFlags_EraseBackground | DrawFlags_DontMaintainAspectRatio,
                                   &tile, 0, 0, size, size);
                if (err != Error_None)
                    break;
                draw_layers(&canvas, canvas.Layers, canvas.NumLayers, 0);
                snprintf(path, sizeof(path), "%s/%u/%d_%d.%s", folder, z, tx, ty, ext);
                err = write_image(path, (int)format, canvas.Pixels, size, size);
                canvas_end(&canvas);
                fprintf(index, "<img src=\"%u/%d_%d.%s\" alt=\"level %u tile %d, %d\"/>\n", z, tx, ty, ext, z, tx, ty);
                count++;
            }
    }
    fprintf(index, "</body></html>\n");
    fclose(index);
    if (aExportOpts->TileCount)
        *aExportOpts->TileCount = err == Error_None ? count : 0;
    return err;
}

/* ---- GeoPackage ---- */

typedef struct { uint8_t AddStyleAttrs; } GM_ExportOptsGeoPackage_t;

static void blob_put(Buffer *aBuf, const void *aData, size_t aSize)
{
    if (aBuf->Length + aSize > aBuf->Size) {
        aBuf->Size = (aBuf->Length + aSize) * 2;
        aBuf->Text = realloc(aBuf->Text, aBuf->Size);
    }
    memcpy(aBuf->Text + aBuf->Length, aData, aSize);
    aBuf->Length += aSize;
}

static void blob_u32(Buffer *aBuf, uint32_t aValue)
{
    blob_put(aBuf, &aValue, 4);                 /* little-endian hosts only, as flagged in the header */
}

/* GeoPackage binary geometry: "GP", version 0, flags (little-endian, no envelope), srs id, then WKB. */
static void geometry_blob(Buffer *aBuf, const Layer *aLayer, int aType, const Feature *aFeature, int32_t aSrsId)
{
    uint8_t head[4] = { 'G', 'P', 0, 1 }, order = 1;
    blob_put(aBuf, head, 4);
    blob_put(aBuf, &aSrsId, 4);
    blob_put(aBuf, &order, 1);
    blob_u32(aBuf, aType == FT_POINT ? 1 : aType == FT_LINE ? 2 : 3);
    int rings = aType == FT_AREA ? 1 + aFeature->NumHoles : 1;
    if (aType == FT_AREA)
        blob_u32(aBuf, (uint32_t)rings);
    for (int r = 0; r < rings; r++) {
        const Ring *ring = r == 0 ? &aFeature->Outer : &aFeature->Holes[r - 1];
        int closed = aType == FT_AREA && ring->NumPoints > 0;
        if (aType != FT_POINT)
            blob_u32(aBuf, (uint32_t)(ring->NumPoints + closed));
        for (int i = 0; i < ring->NumPoints + closed; i++)
            blob_put(aBuf, &ring->Points[i % ring->NumPoints], sizeof(GM_Point_t));
    }
    (void)aLayer;
}

static int32_t epsg_of(const GM_Projection_t *aProj)
{
    int32_t zone = 0, south = 0;
    for (uint32_t i = 0; i < aProj->NumAttrs && i < 16; i++) {
        if (aProj->Attr[i].Attr == 31) { zone = (int32_t)fabs(aProj->Attr[i].Value); south |= aProj->Attr[i].Value < 0; }
        if (aProj->Attr[i].Attr == 5) south |= aProj->Attr[i].Value >= 10000000.0;
    }
    if (aProj->ProjSys == PRJ_GEO && aProj->Unit == PRJ_UNIT_ARC_DEGREES)
        return aProj->Datum == DATUM_WGS_84 ? 4326 : aProj->Datum == 14 ? 4269 : 0;
    if (aProj->ProjSys == PRJ_UTM && aProj->Unit == PRJ_UNIT_METERS && aProj->Datum == DATUM_WGS_84)
        return (south ? 32700 : 32600) + zone;
    return 0;
}

static int sql(sqlite3 *aDb, const char *aStatement)
{
    return sqlite3_exec(aDb, aStatement, NULL, NULL, NULL) == SQLITE_OK;
}

EXPORT GM_Error_t32 GM_ExportGeoPackage(const char *aFilename, void **aLayerList, uint32_t aLayerCount, const GM_Rectangle_t *aWorldBounds,
                                        const GM_ExportOptsGeoPackage_t *aExportOpts)
{
    sqlite3 *db = NULL;
    if (aFilename == NULL)
        return Error_InvalidParam;
    void **layers = (aLayerList == NULL || aLayerCount == 0) ? GM_GetLoadedLayerList(&aLayerCount) : aLayerList;
    for (uint32_t l = 0; l < aLayerCount; l++)
        if (layer_get(layers[l]) == NULL)
            return Error_InvalidLayer;
    remove(aFilename);
    if (sqlite3_open(aFilename, &db) != SQLITE_OK) {
        sqlite3_close(db);
        return Error_DatabaseCreationFailed;
    }
    int ok = sql(db, "PRAGMA application_id = 1196444487; PRAGMA user_version = 10200; BEGIN;"
                     "CREATE TABLE gpkg_spatial_ref_sys (srs_name TEXT NOT NULL, srs_id INTEGER PRIMARY KEY, organization TEXT NOT NULL,"
                     " organization_coordsys_id INTEGER NOT NULL, definition TEXT NOT NULL, description TEXT);"
                     "CREATE TABLE gpkg_contents (table_name TEXT NOT NULL PRIMARY KEY, data_type TEXT NOT NULL, identifier TEXT UNIQUE,"
                     " description TEXT DEFAULT '', last_change DATETIME NOT NULL DEFAULT (strftime('%Y-%m-%dT%H:%M:%fZ','now')),"
                     " min_x DOUBLE, min_y DOUBLE, max_x DOUBLE, max_y DOUBLE, srs_id INTEGER);"
                     "CREATE TABLE gpkg_geometry_columns (table_name TEXT NOT NULL, column_name TEXT NOT NULL, geometry_type_name TEXT NOT NULL,"
                     " srs_id INTEGER NOT NULL, z TINYINT NOT NULL, m TINYINT NOT NULL, PRIMARY KEY (table_name, column_name));"
                     "INSERT INTO gpkg_spatial_ref_sys VALUES ('Undefined cartesian SRS', -1, 'NONE', -1, 'undefined', NULL),"
                     " ('Undefined geographic SRS', 0, 'NONE', 0, 'undefined', NULL);");
    long rows = 0;
    for (uint32_t l = 0; ok && l < aLayerCount; l++) {
        Layer *layer = layer_get(layers[l]);
        char table[64], statement[512], wkt[3000];
        int32_t srs = epsg_of(&layer->Proj);
        if (srs == 0)
            srs = 100000 + (int32_t)l;
        snprintf(table, sizeof(table), "layer_%u", l + 1);
        sqlite3_stmt *st = NULL;
        if (GM_SaveProjectionToString(&layer->Proj, wkt, sizeof(wkt), 0) != Error_None)
            strcpy(wkt, "undefined");
        ok = sqlite3_prepare_v2(db, "INSERT OR IGNORE INTO gpkg_spatial_ref_sys VALUES (?, ?, ?, ?, ?, NULL)", -1, &st, NULL) == SQLITE_OK;
        if (ok) {
            sqlite3_bind_text(st, 1, wkt, -1, SQLITE_TRANSIENT);
            sqlite3_bind_int(st, 2, srs);
            sqlite3_bind_text(st, 3, srs < 100000 ? "EPSG" : "NONE", -1, SQLITE_STATIC);
            sqlite3_bind_int(st, 4, srs);
            sqlite3_bind_text(st, 5, wkt, -1, SQLITE_TRANSIENT);
            ok = sqlite3_step(st) == SQLITE_DONE;
        }
        sqlite3_finalize(st);
        /* one text column per attribute name the features use */
        char **columns = NULL;
        int numColumns = 0;
        for (int t = 0; t < FT_COUNT; t++)
            for (int i = 0; i < layer->NumFeat[t]; i++)
                for (int a = 0; a < layer->Feat[t][i].NumAttrs; a++) {
                    int known = 0;
                    for (int c = 0; c < numColumns && !known; c++)
                        known = strcasecmp(columns[c], layer->Feat[t][i].Attrs[a].Name) == 0;
                    if (!known && numColumns < 100) {
                        columns = gm_grow(columns, (size_t)numColumns + 1, sizeof(char *));
                        columns[numColumns++] = (char *)layer->Feat[t][i].Attrs[a].Name;
                    }
                }
        Buffer create = { NULL, 0, 0 };
        put(&create, "CREATE TABLE %s (fid INTEGER PRIMARY KEY AUTOINCREMENT, geom GEOMETRY, NAME TEXT%s", table,
            aExportOpts && aExportOpts->AddStyleAttrs ? ", STYLE TEXT" : "");
        for (int c = 0; c < numColumns; c++) {
            char *quoted = sqlite3_mprintf("%w", columns[c]);
            put(&create, ", \"%s\" TEXT", quoted);
            sqlite3_free(quoted);
        }
        put(&create, ");");
        ok = ok && sql(db, create.Text);
        free(create.Text);
        GM_Rectangle_t b;
        layer_bounds(layer, &b);
        snprintf(statement, sizeof(statement), "INSERT INTO gpkg_contents (table_name, data_type, identifier, min_x, min_y, max_x, max_y, srs_id)"
                                               " VALUES ('%s', 'features', ?, %.17g, %.17g, %.17g, %.17g, %d)",
                 table, b.MinX, b.MinY, b.MaxX, b.MaxY, srs);
        ok = ok && sqlite3_prepare_v2(db, statement, -1, &st, NULL) == SQLITE_OK;
        if (ok) {
            sqlite3_bind_text(st, 1, layer->Desc ? layer->Desc : table, -1, SQLITE_TRANSIENT);
            ok = sqlite3_step(st) == SQLITE_DONE;
        }
        sqlite3_finalize(st);
        snprintf(statement, sizeof(statement), "INSERT INTO gpkg_geometry_columns VALUES ('%s', 'geom', 'GEOMETRY', %d, 0, 0)", table, srs);
        ok = ok && sql(db, statement);
        Buffer insert = { NULL, 0, 0 };
        put(&insert, "INSERT INTO %s VALUES (NULL, ?, ?%s", table, aExportOpts && aExportOpts->AddStyleAttrs ? ", ?" : "");
        for (int c = 0; c < numColumns; c++)
            put(&insert, ", ?");
        put(&insert, ")");
        ok = ok && sqlite3_prepare_v2(db, insert.Text, -1, &st, NULL) == SQLITE_OK;
        free(insert.Text);
        for (int t = 0; ok && t < FT_COUNT; t++)
            for (int i = 0; ok && i < layer->NumFeat[t]; i++) {
                const Feature *f = &layer->Feat[t][i];
                if (f->Deleted || f->Outer.NumPoints == 0 || !in_crop(f->Outer.Points[0].X, f->Outer.Points[0].Y)
                    || !in_bounds(f, layer, aWorldBounds))
                    continue;
                Buffer blob = { NULL, 0, 0 };
                geometry_blob(&blob, layer, t, f, srs);
                sqlite3_reset(st);
                sqlite3_clear_bindings(st);
                sqlite3_bind_blob(st, 1, blob.Text, (int)blob.Length, SQLITE_TRANSIENT);
                sqlite3_bind_text(st, 2, f->Name ? f->Name : "", -1, SQLITE_TRANSIENT);
                int next = 3;
                if (aExportOpts && aExportOpts->AddStyleAttrs) {
                    uint32_t c = t == FT_AREA ? f->Style.Area.BrushColor : t == FT_LINE ? f->Style.Line.PenColor : f->Style.Point.Font.Color;
                    char style[32];
                    snprintf(style, sizeof(style), "COLOR=#%02X%02X%02X", c & 0xFF, c >> 8 & 0xFF, c >> 16 & 0xFF);
                    sqlite3_bind_text(st, next++, style, -1, SQLITE_TRANSIENT);
                }
                for (int c = 0; c < numColumns; c++, next++)
                    for (int a = 0; a < f->NumAttrs; a++)
                        if (strcasecmp(f->Attrs[a].Name, columns[c]) == 0)
                            sqlite3_bind_text(st, next, f->Attrs[a].Val, -1, SQLITE_TRANSIENT);
                ok = sqlite3_step(st) == SQLITE_DONE;
                rows += ok;
                free(blob.Text);
            }
        sqlite3_finalize(st);
        free(columns);
    }
    ok = ok && sql(db, "COMMIT;");
    sqlite3_close(db);
    if (!ok) {
        remove(aFilename);
        return Error_ExportError;
    }
    return rows > 0 ? Error_None : Error_NothingToExport;
}

/* ---- map layout pieces ---- */

enum { MapLayout_Scale, MapLayout_ElevLegend, MapLayout_MapLegend };

static void box_fill(uint32_t *aPixels, int aWidth, int aHeight, int aX0, int aY0, int aX1, int aY1, uint32_t aColor)
{
    for (int y = aY0 < 0 ? 0 : aY0; y < aY1 && y < aHeight; y++)
        for (int x = aX0 < 0 ? 0 : aX0; x < aX1 && x < aWidth; x++)
            aPixels[(long)y * aWidth + x] = aColor;
}

EXPORT GM_Error_t32 GM_ExportMapLayoutComponent(const char *aFilename, uint8_t aPiece, const GM_Rectangle_t *aWorldBounds,
                                                int32_t aPixelWidth, int32_t aPixelHeight, void *aReserved)
{
    GM_Rectangle_t bounds;
    (void)aReserved;
    if (aFilename == NULL || aPiece > MapLayout_MapLegend || aPixelWidth <= 0 || aPixelHeight <= 0)
        return Error_InvalidParam;
    if (map_layout_text() == NULL)
        return Error_NothingToExport;
    uint32_t *px = malloc(sizeof(uint32_t) * (size_t)aPixelWidth * (size_t)aPixelHeight);
    box_fill(px, aPixelWidth, aPixelHeight, 0, 0, aPixelWidth, aPixelHeight, 0xFFFFFFFFu);
    uint32_t count = 0;
    void **layers = GM_GetLoadedLayerList(&count);
    if (aPiece == MapLayout_Scale) {
        double w, h;
        if (aWorldBounds)
            bounds = *aWorldBounds;
        else if (!layers_bounds(NULL, 0, &bounds) || rect_size_meters(&bounds, &w, &h) != Error_None) {
            free(px);
            return Error_NothingToExport;
        }
        rect_size_meters(&bounds, &w, &h);
        double step = pow(10, floor(log10(w / 2))), bar = step;
        for (double m = 1; m <= 5; m++)
            if (step * m <= w / 2 && (m == 1 || m == 2 || m == 5))
                bar = step * m;
        int length = (int)lround(bar / w * aPixelWidth);
        box_fill(px, aPixelWidth, aPixelHeight, 0, aPixelHeight / 3, length, 2 * aPixelHeight / 3, 0xFF000000u);
    } else if (aPiece == MapLayout_ElevLegend) {
        float low = 0, high = 0, lo, hi;
        int any = 0;
        for (uint32_t i = 0; i < count; i++) {
            Layer *layer = layer_get(layers[i]);
            if (layer->Values && grid_range(layer, &lo, &hi)) {
                low = any ? fminf(low, lo) : lo;
                high = any ? fmaxf(high, hi) : hi;
                any = 1;
            }
        }
        for (int y = 0; any && y < aPixelHeight; y++)
            box_fill(px, aPixelWidth, aPixelHeight, 0, y, aPixelWidth / 3, y + 1,
                     shade_color(high - (high - low) * y / (aPixelHeight > 1 ? aPixelHeight - 1 : 1), low, high));
    } else {
        int row = count ? aPixelHeight / (int)count : 0;
        for (uint32_t i = 0; row > 0 && i < count; i++) {
            Layer *layer = layer_get(layers[i]);
            uint32_t c = layer->NumFeat[FT_AREA] ? layer->Feat[FT_AREA][0].Style.Area.BrushColor
                       : layer->NumFeat[FT_LINE] ? layer->Feat[FT_LINE][0].Style.Line.PenColor
                       : layer->NumFeat[FT_POINT] ? layer->Feat[FT_POINT][0].Style.Point.Font.Color | 0xFF000000u
                       : shade_color(0.5, 0, 1);
            box_fill(px, aPixelWidth, aPixelHeight, 2, (int)i * row + 2, row, (int)(i + 1) * row - 2, c);
        }
    }
    GM_Error_t32 err = write_image(aFilename, Export_BMP, px, aPixelWidth, aPixelHeight);
    free(px);
    return err;
}
