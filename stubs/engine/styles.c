/*
 * Stand-in for the native mapping engine (not the engine itself): feature classes and their
 * draw styles, custom classes, brushes, symbols and fonts.
 *
 * Every class of the library's area, line and point class enums is known by its name (the
 * description is the name in words) and starts with one plain style per feature type: a black
 * dot, a black solid line one pixel wide, a grey solid area with a black border. Custom classes
 * take codes from 512 on; custom brushes from 256 on. Brush and symbol images are read from their
 * files through libgdiplus and kept as pixels: areas with a custom brush are tiled with it and
 * points with a custom symbol draw its image. Disabled classes are neither drawn nor found. The
 * style and font dialogs answer the style of class 0 and the current font.
 */
#include "gm.h"

#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct { uint8_t Type; uint16_t Code; const char *Name; } ClassName;
typedef struct {
    uint8_t Type;
    uint16_t Code;
    char *Desc;
    int Enabled, HasStyle;
    Style Style;
} Class;
typedef struct { char *Name; int Width, Height; uint32_t *Pixels; uint16_t Code; } Image;
typedef struct { uint8_t IsEnabled, Priority; uint16_t ZLevel; const char *Desc; } GM_FeatureClassInfo_t;
SIZE_CHECK(GM_FeatureClassInfo_t, 16);

/* libgdiplus, declared here as it ships no header */
typedef struct GpImage GpImage;
int GdipCreateBitmapFromFile(const uint16_t *aFilename, GpImage **aBitmap);
int GdipGetImageWidth(GpImage *aImage, uint32_t *aWidth);
int GdipGetImageHeight(GpImage *aImage, uint32_t *aHeight);
int GdipBitmapGetPixel(GpImage *aBitmap, int aX, int aY, uint32_t *aArgb);
int GdipDisposeImage(GpImage *aImage);

#define FIRST_CUSTOM_CLASS 512
#define FIRST_CUSTOM_BRUSH 256

static const ClassName kClassNames[];
static const size_t kNumClassNames;
static Class *sClasses;                 /* classes whose state differs from the start, and custom ones */
static size_t sNumClasses;
static uint16_t sNextCustom[FT_COUNT] = { FIRST_CUSTOM_CLASS, FIRST_CUSTOM_CLASS, FIRST_CUSTOM_CLASS };
static Image *sBrushes, *sSymbols;
static size_t sNumBrushes, sNumSymbols;
static uint16_t sNextBrush = FIRST_CUSTOM_BRUSH;
static GM_FontDef_t sFont = { "Arial", 0xFF000000u, 400, 10, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0 };

static void start_style(int aType, Style *aStyle)
{
    memset(aStyle, 0, sizeof(*aStyle));
    if (aType == FT_POINT) {
        aStyle->Point.Scale = 1.0f;
        aStyle->Point.Font.Color = 0xFF000000u;
    } else if (aType == FT_LINE) {
        aStyle->Line.PenWidth = 1;
        aStyle->Line.PenColor = 0xFF000000u;
        aStyle->Line.Font.Color = 0xFF000000u;
    } else {
        aStyle->Area.BorderPenWidth = 1;
        aStyle->Area.BorderPenColor = 0xFF000000u;
        aStyle->Area.BrushColor = 0xFF808080u;
        aStyle->Area.BrushStyle = 1;    /* BRUSH_SOLID */
        aStyle->Area.Font.Color = 0xFF000000u;
    }
}

static const ClassName *builtin(int aType, uint16_t aCode)
{
    for (size_t i = 0; i < kNumClassNames; i++)
        if (kClassNames[i].Type == aType && kClassNames[i].Code == aCode)
            return &kClassNames[i];
    return NULL;
}

/* The class's entry, made from its start state when asked to; NULL for an unknown class. */
static Class *find_class(int aType, uint16_t aCode, int aCreate)
{
    for (size_t i = 0; i < sNumClasses; i++)
        if (sClasses[i].Type == aType && sClasses[i].Code == aCode)
            return &sClasses[i];
    const ClassName *name = aType < FT_COUNT ? builtin(aType, aCode) : NULL;
    if (name == NULL || !aCreate)
        return NULL;
    sClasses = gm_grow(sClasses, sNumClasses + 1, sizeof(Class));
    Class *c = &sClasses[sNumClasses++];
    memset(c, 0, sizeof(*c));
    c->Type = (uint8_t)aType;
    c->Code = aCode;
    c->Enabled = 1;
    c->Desc = gm_strdup(name->Name);
    for (char *p = c->Desc, *prev = NULL; *p; prev = p++)
        *p = *p == '_' ? ' ' : (prev && *prev != ' ') ? (char)(*p >= 'A' && *p <= 'Z' ? *p + 32 : *p) : *p;
    return c;
}

void class_style(int aType, uint16_t aClass, Style *aStyle)
{
    Class *c = find_class(aType, aClass, 0);
    if (c && c->HasStyle)
        *aStyle = c->Style;
    else
        start_style(aType, aStyle);
}

int class_enabled(int aType, uint16_t aClass)
{
    Class *c = find_class(aType, aClass, 0);
    return c == NULL || c->Enabled;
}

static const Image *find_image(const Image *aList, size_t aCount, const char *aName, uint16_t aCode)
{
    for (size_t i = 0; i < aCount; i++)
        if ((aName && strcasecmp(aList[i].Name, aName) == 0) || (!aName && aList[i].Code == aCode))
            return &aList[i];
    return NULL;
}

/* The pixels (ABGR) of a custom brush or symbol; NULL when there is none of that code or name. */
const uint32_t *brush_image(uint16_t aCode, int *aWidth, int *aHeight)
{
    const Image *image = find_image(sBrushes, sNumBrushes, NULL, aCode);
    if (image) {
        *aWidth = image->Width;
        *aHeight = image->Height;
    }
    return image ? image->Pixels : NULL;
}

const uint32_t *symbol_image(const uint16_t *aName, int *aWidth, int *aHeight)
{
    char name[256];
    size_t n = 0;
    while (aName && aName[n] && n < sizeof(name) - 1) {
        name[n] = (char)aName[n];
        n++;
    }
    name[n] = '\0';
    const Image *image = aName ? find_image(sSymbols, sNumSymbols, name, 0) : NULL;
    if (image) {
        *aWidth = image->Width;
        *aHeight = image->Height;
    }
    return image ? image->Pixels : NULL;
}

/* Reads an image file (any format libgdiplus reads) into ABGR pixels; NULL if it cannot. */
uint32_t *image_pixels(const char *aFilename, int *aWidth, int *aHeight)
{
    uint16_t wide[4096];
    GpImage *bitmap = NULL;
    uint32_t w = 0, h = 0, argb;
    size_t n = 0;
    while (aFilename && aFilename[n] && n < 4095) {
        wide[n] = (uint8_t)aFilename[n];
        n++;
    }
    wide[n] = 0;
    gdiplus_start();
    if (aFilename == NULL || GdipCreateBitmapFromFile(wide, &bitmap) != 0 || bitmap == NULL)
        return NULL;
    GdipGetImageWidth(bitmap, &w);
    GdipGetImageHeight(bitmap, &h);
    *aWidth = (int)w;
    *aHeight = (int)h;
    uint32_t *pixels = malloc(sizeof(uint32_t) * (size_t)w * (size_t)h + 1);
    for (uint32_t y = 0; y < h; y++)
        for (uint32_t x = 0; x < w; x++) {
            argb = 0;
            GdipBitmapGetPixel(bitmap, (int)x, (int)y, &argb);
            pixels[(size_t)y * w + x] = (argb & 0xFF00FF00u) | (argb & 0xFF) << 16 | (argb >> 16 & 0xFF);
        }
    GdipDisposeImage(bitmap);
    return pixels;
}

static GM_Error_t32 read_image(const char *aFilename, Image *aImage)
{
    if (aFilename == NULL)
        return Error_InvalidParam;
    aImage->Pixels = image_pixels(aFilename, &aImage->Width, &aImage->Height);
    return aImage->Pixels ? Error_None : Error_LoadError;
}

static GM_Error_t32 add_image(Image **aList, size_t *aCount, const char *aFilename, const char *aName, uint16_t aCode)
{
    Image image = { gm_strdup(aName), 0, 0, NULL, aCode };
    if (aName == NULL || aName[0] == '\0') {
        free(image.Name);
        return Error_InvalidParam;
    }
    if (find_image(*aList, *aCount, aName, 0)) {
        free(image.Name);
        return aList == &sBrushes ? Error_BrushAlreadyCreated : Error_SymbolAlreadyCreated;
    }
    GM_Error_t32 err = read_image(aFilename, &image);
    if (err != Error_None) {
        free(image.Name);
        return err;
    }
    *aList = gm_grow(*aList, *aCount + 1, sizeof(Image));
    (*aList)[(*aCount)++] = image;
    return Error_None;
}

static GM_Error_t32 remove_image(Image *aList, size_t *aCount, const char *aName, GM_Error_t32 aMissing)
{
    for (size_t i = 0; aName && i < *aCount; i++)
        if (strcasecmp(aList[i].Name, aName) == 0) {
            free(aList[i].Name);
            free(aList[i].Pixels);
            memmove(&aList[i], &aList[i + 1], (*aCount - i - 1) * sizeof(Image));
            (*aCount)--;
            return Error_None;
        }
    return aMissing;
}

void styles_reset(void)
{
    for (size_t i = 0; i < sNumClasses; i++) {
        free(sClasses[i].Desc);
        if (sClasses[i].HasStyle)
            style_free(sClasses[i].Type, &sClasses[i].Style);
    }
    free(sClasses);
    sClasses = NULL;
    sNumClasses = 0;
    for (int t = 0; t < FT_COUNT; t++)
        sNextCustom[t] = FIRST_CUSTOM_CLASS;
    while (sNumBrushes > 0)
        remove_image(sBrushes, &sNumBrushes, sBrushes[0].Name, Error_None);
    while (sNumSymbols > 0)
        remove_image(sSymbols, &sNumSymbols, sSymbols[0].Name, Error_None);
    sNextBrush = FIRST_CUSTOM_BRUSH;
}

/* ---- style entry points ---- */

static GM_Error_t32 get_style(int aType, uint16_t aClass, void *aOut)
{
    static const size_t kSize[FT_COUNT] = { sizeof(GM_AreaStyle_t), sizeof(GM_LineStyle_t), sizeof(GM_PointStyle_t) };
    Style style;
    if (aOut == NULL)
        return Error_InvalidParam;
    if (find_class(aType, aClass, 0) == NULL && builtin(aType, aClass) == NULL)
        return Error_InvalidParam;
    class_style(aType, aClass, &style);
    memcpy(aOut, &style, kSize[aType]);
    return Error_None;
}

/* A NULL style gives the class its start style again. */
static GM_Error_t32 set_style(int aType, uint16_t aClass, const void *aStyle)
{
    Class *c = find_class(aType, aClass, 1);
    if (c == NULL)
        return Error_InvalidParam;
    if (c->HasStyle)
        style_free(aType, &c->Style);
    c->HasStyle = aStyle != NULL;
    if (aStyle)
        style_copy(aType, &c->Style, aStyle);
    layer_restyle(aType, aClass);
    return Error_None;
}

static GM_Error_t32 add_class(int aType, const char *aName, const void *aStyle, uint16_t *aFeatureCode)
{
    *aFeatureCode = 0xFFFF;
    if (aName == NULL || aName[0] == '\0' || aStyle == NULL)
        return Error_InvalidParam;
    for (size_t i = 0; i < sNumClasses; i++)
        if (sClasses[i].Type == aType && sClasses[i].Code >= FIRST_CUSTOM_CLASS && strcasecmp(sClasses[i].Desc, aName) == 0)
            return Error_TypeAlreadyExists;
    sClasses = gm_grow(sClasses, sNumClasses + 1, sizeof(Class));
    Class *c = &sClasses[sNumClasses++];
    memset(c, 0, sizeof(*c));
    c->Type = (uint8_t)aType;
    c->Code = sNextCustom[aType]++;
    c->Desc = gm_strdup(aName);
    c->Enabled = c->HasStyle = 1;
    style_copy(aType, &c->Style, aStyle);
    *aFeatureCode = c->Code;
    return Error_None;
}

EXPORT GM_Error_t32 GM_GetAreaFeatureClassDrawStyle(uint16_t aFeatureClass, GM_AreaStyle_t *aAreaStyle)
{
    return get_style(FT_AREA, aFeatureClass, aAreaStyle);
}

EXPORT GM_Error_t32 GM_GetLineFeatureClassDrawStyle(uint16_t aFeatureClass, GM_LineStyle_t *aLineStyle)
{
    return get_style(FT_LINE, aFeatureClass, aLineStyle);
}

EXPORT GM_Error_t32 GM_GetPointFeatureClassDrawStyle(uint16_t aFeatureClass, GM_PointStyle_t *aPointStyle)
{
    return get_style(FT_POINT, aFeatureClass, aPointStyle);
}

EXPORT GM_Error_t32 GM_SetAreaFeatureClassDrawStyle(uint16_t aFeatureClass, const GM_AreaStyle_t *aAreaStyle)
{
    return set_style(FT_AREA, aFeatureClass, aAreaStyle);
}

EXPORT GM_Error_t32 GM_SetLineFeatureClassDrawStyle(uint16_t aFeatureClass, const GM_LineStyle_t *aLineStyle)
{
    return set_style(FT_LINE, aFeatureClass, aLineStyle);
}

EXPORT GM_Error_t32 GM_SetPointFeatureClassDrawStyle(uint16_t aFeatureClass, const GM_PointStyle_t *aPointStyle)
{
    return set_style(FT_POINT, aFeatureClass, aPointStyle);
}

EXPORT GM_Error_t32 GM_AddCustomAreaClass(const char *aName, const GM_AreaStyle_t *aStyle, uint16_t *aFeatureCode)
{
    return add_class(FT_AREA, aName, aStyle, aFeatureCode);
}

EXPORT GM_Error_t32 GM_AddCustomLineClass(const char *aName, const GM_LineStyle_t *aStyle, uint16_t *aFeatureCode)
{
    return add_class(FT_LINE, aName, aStyle, aFeatureCode);
}

EXPORT GM_Error_t32 GM_AddCustomPointClass(const char *aName, const GM_PointStyle_t *aStyle, uint16_t *aFeatureCode)
{
    return add_class(FT_POINT, aName, aStyle, aFeatureCode);
}

/* The dialog stand-ins: the user accepts the style of class 0 as it stands. */
EXPORT GM_Error_t32 GM_SelectAreaStyle(GM_AreaStyle_t *aAreaStyle)
{
    return get_style(FT_AREA, 0, aAreaStyle);
}

EXPORT GM_Error_t32 GM_SelectLineStyle(GM_LineStyle_t *aLineStyle)
{
    return get_style(FT_LINE, 0, aLineStyle);
}

EXPORT GM_Error_t32 GM_SelectFont(GM_FontDef_t *aFont)
{
    if (aFont == NULL)
        return Error_InvalidParam;
    *aFont = sFont;
    return Error_None;
}

/* The caller reads its block back even on an error, so the block is cleared first. */
EXPORT GM_Error_t32 GM_GetFeatureClassInfo(uint16_t aFeatureClass, uint8_t aFeatureClassType, GM_FeatureClassInfo_t *aInfo)
{
    if (aInfo == NULL)
        return Error_InvalidParam;
    memset(aInfo, 0, sizeof(*aInfo));
    Class *c = aFeatureClassType < FT_COUNT ? find_class(aFeatureClassType, aFeatureClass, 1) : NULL;
    if (c == NULL)
        return Error_InvalidParam;
    aInfo->IsEnabled = (uint8_t)c->Enabled;
    aInfo->Desc = c->Desc;
    return Error_None;
}

/* Answers the previous state (an unknown class answers 0 and changes nothing). */
EXPORT uint8_t GM_SetFeatureClassEnabled(uint16_t aFeatureClass, uint8_t aFeatureClassType, uint8_t aEnable)
{
    Class *c = aFeatureClassType < FT_COUNT ? find_class(aFeatureClassType, aFeatureClass, 1) : NULL;
    if (c == NULL)
        return 0;
    uint8_t previous = (uint8_t)c->Enabled;
    c->Enabled = aEnable != 0;
    return previous;
}

EXPORT GM_Error_t32 GM_AddCustomBrushStyle(const char *aImageFilename, const char *aStyleName, uint16_t *aStyleVal)
{
    *aStyleVal = 0;
    GM_Error_t32 err = add_image(&sBrushes, &sNumBrushes, aImageFilename, aStyleName, sNextBrush);
    if (err == Error_None)
        *aStyleVal = sNextBrush++;
    return err;
}

EXPORT GM_Error_t32 GM_RemoveCustomBrushStyle(const char *aBrushName)
{
    return remove_image(sBrushes, &sNumBrushes, aBrushName, Error_BrushError);
}

EXPORT GM_Error_t32 GM_AddCustomSymbol(const char *aSymbolFilename, const char *aSymbolName)
{
    if (aSymbolName && strcasecmp(aSymbolName, "Dot") == 0)
        return Error_SymbolAlreadyCreated;
    return add_image(&sSymbols, &sNumSymbols, aSymbolFilename, aSymbolName, 0);
}

EXPORT GM_Error_t32 GM_RemoveCustomSymbol(const char *aSymbolName)
{
    if (aSymbolName && strcasecmp(aSymbolName, "Dot") == 0)
        return Error_SymbolNotCustom;
    return remove_image(sSymbols, &sNumSymbols, aSymbolName, Error_InvalidSymbolName);
}

/* "Dot" (the symbol of a point style without one) and the custom symbols. */
EXPORT const char **GM_GetAvailableSymbolNames(uint32_t *aNumSymbols)
{
    static const char **sNames;
    sNames = gm_grow(sNames, sNumSymbols + 1, sizeof(char *));
    sNames[0] = "Dot";
    for (size_t i = 0; i < sNumSymbols; i++)
        sNames[i + 1] = sSymbols[i].Name;
    *aNumSymbols = (uint32_t)sNumSymbols + 1;
    return sNames;
}

/* The class names of the library's AreaFeatureClass_t16, LineFeatureClass_t16 and PointFeatureClass_t16. */
static const ClassName kClassNames[] = {
    { FT_AREA, 0, "NONE" }, { FT_AREA, 1, "ISLAND" }, { FT_AREA, 2, "RESERVATION" },
    { FT_AREA, 3, "SNOW_OR_GLACIER" }, { FT_AREA, 4, "SALT" }, { FT_AREA, 5, "SAND" }, { FT_AREA, 6, "ROCK" },
    { FT_AREA, 7, "REEF" }, { FT_AREA, 10, "CITY_LARGE" }, { FT_AREA, 11, "CITY_SMALL" },
    { FT_AREA, 12, "CITY_UNKNOWN" }, { FT_AREA, 15, "COVERAGE" }, { FT_AREA, 16, "MAP_CATALOG_LAYER" },
    { FT_AREA, 20, "NTNL_PARK_MJR" }, { FT_AREA, 22, "NTNL_PARK_OTHR" }, { FT_AREA, 23, "STATE_PARK_MJR" },
    { FT_AREA, 25, "STATE_PARK_OTHR" }, { FT_AREA, 26, "URBAN_PARK" }, { FT_AREA, 33, "WETLAND" },
    { FT_AREA, 34, "TUNDRA" }, { FT_AREA, 35, "WOODS" }, { FT_AREA, 36, "SCRUB" }, { FT_AREA, 37, "ORCHARD" },
    { FT_AREA, 38, "CROPLAND" }, { FT_AREA, 39, "SCATTERED_TREES" }, { FT_AREA, 40, "OCEAN" },
    { FT_AREA, 60, "STILL_WATER_MJR" }, { FT_AREA, 61, "STILL_WATER_250MI" },
    { FT_AREA, 62, "STILL_WATER_100MI" }, { FT_AREA, 63, "STILL_WATER_50MI" },
    { FT_AREA, 64, "STILL_WATER_10MI" }, { FT_AREA, 65, "STILL_WATER_5MI" },
    { FT_AREA, 66, "STILL_WATER_1MI" }, { FT_AREA, 67, "STILL_WATER_HALF" },
    { FT_AREA, 68, "STILL_WATER_LT_HALF" }, { FT_AREA, 69, "STILL_WATER_UNK" },
    { FT_AREA, 70, "FLOW_WATER_MJR" }, { FT_AREA, 71, "FLOW_WATER_RGNL" }, { FT_AREA, 72, "FLOW_WATER_MNR" },
    { FT_AREA, 73, "FLOW_WATER_INT" }, { FT_AREA, 75, "STILL_WATER_INT" }, { FT_AREA, 76, "STILL_WATER_DRY" },
    { FT_AREA, 77, "LAND_GRANT" }, { FT_AREA, 78, "COUNTY" }, { FT_AREA, 79, "STATE" },
    { FT_AREA, 80, "COUNTRY" }, { FT_AREA, 81, "SURVEY_SECTION" }, { FT_AREA, 82, "MISC_STRUCTURE" },
    { FT_AREA, 83, "MEASUREMENT" }, { FT_AREA, 84, "ISOHEIGHT" }, { FT_AREA, 85, "ISOBATH" },
    { FT_AREA, 86, "ANCHORAGE" }, { FT_AREA, 87, "LAND" }, { FT_AREA, 88, "INTERTIDAL_AREA" },
    { FT_AREA, 89, "MARINE_INFO_AREA" }, { FT_AREA, 90, "UNKNOWN" }, { FT_AREA, 91, "MARINE_TRAFFIC_ZONE" },
    { FT_AREA, 92, "RANGE_RING" }, { FT_AREA, 93, "VIEW_SHED_COVERAGE" }, { FT_AREA, 94, "TIN_FACE" },
    { FT_AREA, 95, "COUNTY_SUBDIVISION" }, { FT_AREA, 96, "ROUGHNESS" }, { FT_AREA, 100, "BUILDING_ROOF" },
    { FT_AREA, 101, "BUILDING_WALL" }, { FT_AREA, 102, "BUILDING_GROUND" },
    { FT_AREA, 103, "BUILDING_FLOOR" },
    { FT_LINE, 0, "NONE" }, { FT_LINE, 1, "INTERSTATE" }, { FT_LINE, 2, "MAJOR_HWY" },
    { FT_LINE, 3, "STATE_HWY" }, { FT_LINE, 4, "ARTERIAL" }, { FT_LINE, 5, "COLLECTOR" },
    { FT_LINE, 6, "RESIDENTIAL" }, { FT_LINE, 7, "ALLEY" }, { FT_LINE, 8, "RAMP" },
    { FT_LINE, 10, "UNPAVED" }, { FT_LINE, 12, "COUNTY_ROUTE" }, { FT_LINE, 15, "STREAM" },
    { FT_LINE, 16, "STREAM_INT" }, { FT_LINE, 17, "STREAM_DRY" }, { FT_LINE, 18, "RAILROAD_CLASS1A" },
    { FT_LINE, 19, "RAILROAD_CLASS1B" }, { FT_LINE, 20, "RAILROAD_OTHER" }, { FT_LINE, 21, "SHORELINE" },
    { FT_LINE, 22, "TRAIL" }, { FT_LINE, 23, "DATABASE" }, { FT_LINE, 24, "GRID_LINE" },
    { FT_LINE, 25, "GRID_LINE_MINOR" }, { FT_LINE, 26, "GRID_LINE_MAJOR" }, { FT_LINE, 27, "LOCAL_FERRY" },
    { FT_LINE, 28, "MJR_PLTCL" }, { FT_LINE, 29, "MNR_PLTCL" }, { FT_LINE, 30, "INTRN_PLTCL" },
    { FT_LINE, 31, "CITY_BDRY" }, { FT_LINE, 32, "INVISIBLE_BDRY" }, { FT_LINE, 33, "POWERLINE" },
    { FT_LINE, 34, "PARK_BOUNDARY" }, { FT_LINE, 35, "PIPELINE" }, { FT_LINE, 36, "CONTOUR" },
    { FT_LINE, 37, "CONTOUR_MINOR" }, { FT_LINE, 38, "CONTOUR_MAJOR" }, { FT_LINE, 39, "CONTOUR_SUPP" },
    { FT_LINE, 40, "RIVER_UNKNOWN" }, { FT_LINE, 41, "RIVER_LT_20KM" }, { FT_LINE, 42, "RIVER_50KM" },
    { FT_LINE, 43, "RIVER_100KM" }, { FT_LINE, 44, "RIVER_250KM" }, { FT_LINE, 45, "RIVER_GT_250KM" },
    { FT_LINE, 46, "BATHY_CONTOUR" }, { FT_LINE, 47, "BATHY_MINOR" }, { FT_LINE, 48, "BATHY_MAJOR" },
    { FT_LINE, 49, "BATHY_SUPP" }, { FT_LINE, 50, "UNKNOWN" }, { FT_LINE, 51, "MEASUREMENT" },
    { FT_LINE, 52, "RUNWAY" }, { FT_LINE, 53, "TRACKLOG" }, { FT_LINE, 54, "MARINE_ROUTE" },
    { FT_LINE, 55, "DIGITIZER_LINE" }, { FT_LINE, 56, "DELETED_LINE" }, { FT_LINE, 57, "SELECTED_LINE" },
    { FT_LINE, 58, "COURSE_LINE" }, { FT_LINE, 59, "RANGE_RING_RADIAL" }, { FT_LINE, 60, "CROSS_SECTION" },
    { FT_LINE, 62, "BREAKLINE" }, { FT_LINE, 63, "FLIGHT_PATH" },
    { FT_POINT, 0, "NONE" }, { FT_POINT, 1, "CITY_10M" }, { FT_POINT, 4, "CITY_1M" },
    { FT_POINT, 5, "CITY_500K" }, { FT_POINT, 7, "CITY_100K" }, { FT_POINT, 8, "CITY_50K" },
    { FT_POINT, 10, "CITY_10K" }, { FT_POINT, 12, "CITY_LT10K" }, { FT_POINT, 13, "CITY_UNKNOWN" },
    { FT_POINT, 15, "TEXT" }, { FT_POINT, 16, "TREE" }, { FT_POINT, 20, "COUNTRY" },
    { FT_POINT, 22, "STATE" }, { FT_POINT, 23, "COUNTY" }, { FT_POINT, 24, "ISLAND" },
    { FT_POINT, 25, "LAND_GRANT" }, { FT_POINT, 30, "ANCHORAGE" }, { FT_POINT, 31, "BEACON" },
    { FT_POINT, 32, "BOTTOM_CONDITIONS" }, { FT_POINT, 33, "BUOY" }, { FT_POINT, 34, "DANGER" },
    { FT_POINT, 35, "LIGHTHOUSE" }, { FT_POINT, 36, "SPOT_SOUNDING" }, { FT_POINT, 39, "LIDAR_RAILROAD" },
    { FT_POINT, 40, "LIDAR_UNCLASSIFIED" }, { FT_POINT, 41, "LIDAR_BUILDING" },
    { FT_POINT, 42, "LIDAR_GROUND" }, { FT_POINT, 43, "LIDAR_VEGETATION_LOW" },
    { FT_POINT, 44, "LIDAR_VEGETATION_MEDIUM" }, { FT_POINT, 45, "LIDAR_VEGETATION_HIGH" },
    { FT_POINT, 46, "LIDAR_WATER" }, { FT_POINT, 47, "LIDAR_POWER_LINES" },
    { FT_POINT, 48, "LIDAR_TOWERS_OR_POLES" }, { FT_POINT, 49, "LIDAR_MODEL_KEY_POINT" },
    { FT_POINT, 50, "LIDAR_BRIDGE" }, { FT_POINT, 51, "LIDAR_ROAD" },
    { FT_POINT, 52, "LIDAR_LOW_POINT_NOISE" }, { FT_POINT, 53, "LIDAR_OVERLAP" },
    { FT_POINT, 54, "LIDAR_SUBMERGED" }, { FT_POINT, 55, "RANGE_RING_CENTER" },
    { FT_POINT, 56, "STRIKE_AND_DIP" }, { FT_POINT, 57, "PICTURE" }, { FT_POINT, 58, "ADDRESS_LABEL" },
    { FT_POINT, 59, "WAYPOINT" }, { FT_POINT, 60, "ARCH" }, { FT_POINT, 61, "BRIDGE" },
    { FT_POINT, 62, "CLIFF" }, { FT_POINT, 63, "WATERFALL" }, { FT_POINT, 64, "GEYSER" },
    { FT_POINT, 65, "SUMMIT" }, { FT_POINT, 66, "WRECK" }, { FT_POINT, 67, "MARINA" },
    { FT_POINT, 68, "WELL" }, { FT_POINT, 69, "TOWER" }, { FT_POINT, 70, "ROCK" },
    { FT_POINT, 71, "BOAT_RAMP" }, { FT_POINT, 72, "CAMPGROUND" }, { FT_POINT, 73, "PARK" },
    { FT_POINT, 74, "PICNIC_AREA" }, { FT_POINT, 75, "1ST_AID" }, { FT_POINT, 76, "MILITARY" },
    { FT_POINT, 77, "LANDMARK" }, { FT_POINT, 78, "RESTROOMS" }, { FT_POINT, 79, "LODGING" },
    { FT_POINT, 80, "SHOPPING" }, { FT_POINT, 81, "GOLF_COURSE" }, { FT_POINT, 82, "LIBRARY" },
    { FT_POINT, 83, "HOSPITAL" }, { FT_POINT, 84, "SWIMMING_AREA" }, { FT_POINT, 85, "DAM" },
    { FT_POINT, 86, "MINE" }, { FT_POINT, 87, "BUILDING" }, { FT_POINT, 88, "BANK" },
    { FT_POINT, 89, "AIRPORT" }, { FT_POINT, 90, "SCHOOL" }, { FT_POINT, 91, "CHURCH" },
    { FT_POINT, 92, "POST_OFFICE" }, { FT_POINT, 93, "CEMETERY" }, { FT_POINT, 94, "RESTAURANT" },
    { FT_POINT, 95, "WEIGH_STATION" }, { FT_POINT, 96, "AMUSEMENT" }, { FT_POINT, 97, "STADIUM" },
    { FT_POINT, 98, "SPOT_ELEVATION" }, { FT_POINT, 99, "STREAM_ORIGIN" }, { FT_POINT, 100, "UNKNOWN" },
    { FT_POINT, 101, "SEAWEED" }, { FT_POINT, 102, "CONTROL_POINT" }, { FT_POINT, 103, "CURRENT" },
    { FT_POINT, 104, "DISTANCE_MARK" }, { FT_POINT, 105, "FOG_SIGNAL" }, { FT_POINT, 106, "PILE" },
    { FT_POINT, 107, "RADAR_REFLECTOR" }, { FT_POINT, 108, "RETRO_REFLECTOR" },
    { FT_POINT, 109, "SIGNAL_STATION" }, { FT_POINT, 110, "TOP_MARK" }, { FT_POINT, 111, "BERTH" },
    { FT_POINT, 112, "SHORELINECONSTRUCTION" }, { FT_POINT, 113, "CARGO" }, { FT_POINT, 114, "CRANE" },
    { FT_POINT, 115, "FISHINGFACILITY" }, { FT_POINT, 116, "WATERTURBULENCE" },
    { FT_POINT, 117, "FORTIFIEDSTRUCTURE" }, { FT_POINT, 118, "GATE" }, { FT_POINT, 119, "HULK" },
    { FT_POINT, 120, "INCINERATIONAREA" }, { FT_POINT, 121, "S52_LANDMARK" },
    { FT_POINT, 122, "LOCALMAGNETICANOMALY" }, { FT_POINT, 123, "MAGNETICVARIATION" },
    { FT_POINT, 124, "MARINEFARM" }, { FT_POINT, 125, "MOORING" }, { FT_POINT, 126, "OFFSHOREPLATFORM" },
    { FT_POINT, 127, "PILOTBOARDING" }, { FT_POINT, 128, "PRODUCTION" }, { FT_POINT, 129, "RADIOCALLING" },
    { FT_POINT, 130, "SILO" }, { FT_POINT, 131, "SLOPING" }, { FT_POINT, 132, "TIDALSTREAM" },
    { FT_POINT, 133, "TIDE" },
};
static const size_t kNumClassNames = sizeof(kClassNames) / sizeof(kClassNames[0]);
