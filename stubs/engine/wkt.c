/*
 * Stand-in for the native mapping engine (not the engine itself): the current projection, and
 * projections read and written as WKT (the text of a .prj file) or made from EPSG codes.
 *
 * WKT written: GEOGCS[...] for geographic and PROJCS[... "Transverse_Mercator" ...] for UTM, with
 * the datum, spheroid, parameters and unit; the reader takes the same forms back. EPSG codes
 * known: 4326, 4269, 326zz and 327zz (UTM north and south on WGS 84), 269zz (UTM north on NAD83,
 * zones 1 to 23). The projection dialog stand-in answers the initial projection. The
 * query-projection callback is asked when a file that names no projection loads.
 */
#include "gm.h"

#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define ATTR_FALSE_NORTHING 5
#define ATTR_ZONE 31

typedef uint8_t (*QueryProjectionFunc)(GM_Projection_t *aProj, GM_Point_t aInitialPos, uint8_t *aElevUnits);
static QueryProjectionFunc sQueryProjection;

static GM_Projection_t make_proj(int aProjSys, int aDatum, int aUnit, int aZone, int aSouth)
{
    GM_Projection_t proj;
    memset(&proj, 0, sizeof(proj));
    proj.ProjSys = (int16_t)aProjSys;
    proj.Datum = (int16_t)aDatum;
    proj.Unit = (int16_t)aUnit;
    if (aProjSys == PRJ_UTM) {
        proj.Attr[proj.NumAttrs++] = (GM_ProjAttrValue_t){ ATTR_ZONE, aZone };
        if (aSouth)
            proj.Attr[proj.NumAttrs++] = (GM_ProjAttrValue_t){ ATTR_FALSE_NORTHING, 10000000.0 };
    }
    return proj;
}

static int utm_of(const GM_Projection_t *aProj, int *aSouth)
{
    int zone = 0;
    *aSouth = 0;
    for (uint32_t i = 0; i < aProj->NumAttrs && i < 16; i++) {
        if (aProj->Attr[i].Attr == ATTR_ZONE) {
            zone = (int)fabs(aProj->Attr[i].Value);
            *aSouth |= aProj->Attr[i].Value < 0;
        }
        if (aProj->Attr[i].Attr == ATTR_FALSE_NORTHING)
            *aSouth |= aProj->Attr[i].Value >= 10000000.0;
    }
    return zone;
}

static const struct { int Unit; const char *Name; double Size; } kUnits[] = {
    { PRJ_UNIT_ARC_DEGREES, "Degree", 0.0174532925199433 }, { PRJ_UNIT_RADIANS, "Radian", 1.0 },
    { 3, "Arc_Second", 4.84813681109536e-06 }, { PRJ_UNIT_METERS, "Meter", 1.0 },
    { PRJ_UNIT_US_FEET, "Foot_US", 0.3048006096012192 }, { 5, "Foot", 0.3048 }, { 17, "Kilometer", 1000.0 },
};

static int unit_index(int aUnit)
{
    for (size_t i = 0; i < sizeof(kUnits) / sizeof(kUnits[0]); i++)
        if (kUnits[i].Unit == aUnit)
            return (int)i;
    return -1;
}

static GM_Error_t32 to_wkt(const GM_Projection_t *aProj, char *aBuf, size_t aSize)
{
    const char *datum, *ellipsoid;
    double a, b;
    int south, u = unit_index(aProj->Unit);
    if (proj_check(aProj) != Error_None || u < 0 || !proj_datum_wkt(aProj->Datum, &datum, &ellipsoid, &a, &b))
        return Error_NotSupported;
    char geo[512];
    int geoUnit = aProj->ProjSys == PRJ_GEO ? u : 0;
    snprintf(geo, sizeof(geo),
             "GEOGCS[\"GCS_%s\",DATUM[\"D_%s\",SPHEROID[\"%s\",%.3f,%.9f]],PRIMEM[\"Greenwich\",0.0],UNIT[\"%s\",%.16g]]",
             datum, datum, ellipsoid, a, a / (a - b), kUnits[geoUnit].Name, kUnits[geoUnit].Size);
    int n;
    if (aProj->ProjSys == PRJ_GEO) {
        n = snprintf(aBuf, aSize, "%s", geo);
    } else {
        int zone = utm_of(aProj, &south);
        n = snprintf(aBuf, aSize,
                     "PROJCS[\"%s_UTM_Zone_%d%c\",%s,PROJECTION[\"Transverse_Mercator\"],"
                     "PARAMETER[\"False_Easting\",%.10g],PARAMETER[\"False_Northing\",%.10g],"
                     "PARAMETER[\"Central_Meridian\",%d.0],PARAMETER[\"Scale_Factor\",0.9996],"
                     "PARAMETER[\"Latitude_Of_Origin\",0.0],UNIT[\"%s\",%.16g]]",
                     datum, zone, south ? 'S' : 'N', geo, 500000.0 / kUnits[u].Size,
                     (south ? 10000000.0 : 0.0) / kUnits[u].Size, zone * 6 - 183, kUnits[u].Name, kUnits[u].Size);
    }
    return n >= 0 && (size_t)n < aSize ? Error_None : Error_InvalidParam;
}

/* The value after PARAMETER["aName", in aText, or aDefault. */
static double wkt_parameter(const char *aText, const char *aName, double aDefault)
{
    char key[96];
    snprintf(key, sizeof(key), "PARAMETER[\"%s\",", aName);
    const char *p = strcasestr(aText, key);
    return p ? strtod(p + strlen(key), NULL) : aDefault;
}

static GM_Error_t32 from_wkt(const char *aText, GM_Projection_t *aProj)
{
    char name[128];
    const char *p = aText ? strstr(aText, "DATUM[\"") : NULL;
    const char *unit = aText ? strstr(aText, "UNIT[\"") : NULL;
    if (p == NULL || unit == NULL)
        return Error_InvalidParam;
    sscanf(p + 7, "%127[^\"]", name);
    int datum = proj_datum_by_name(name);
    if (datum < 0)
        return Error_NotSupported;
    for (const char *next; (next = strstr(unit + 1, "UNIT[\"")) != NULL;)
        unit = next;                    /* the last unit is the system's own */
    double size = strtod(strchr(unit + 6, ',') ? strchr(unit + 6, ',') + 1 : "", NULL);
    int unitCode = -1;
    for (size_t i = 0; i < sizeof(kUnits) / sizeof(kUnits[0]); i++)
        if (fabs(kUnits[i].Size - size) < 1e-12 * (1 + size)
            && (strncasecmp(aText, "PROJCS", 6) == 0) == (kUnits[i].Unit != PRJ_UNIT_ARC_DEGREES
                                                          && kUnits[i].Unit != PRJ_UNIT_RADIANS && kUnits[i].Unit != 3))
            unitCode = kUnits[i].Unit;
    if (unitCode < 0)
        return Error_NotSupported;
    if (strncasecmp(aText, "GEOGCS", 6) == 0) {
        *aProj = make_proj(PRJ_GEO, datum, unitCode, 0, 0);
        return Error_None;
    }
    if (strncasecmp(aText, "PROJCS", 6) != 0 || !strcasestr(aText, "PROJECTION[\"Transverse_Mercator\"]"))
        return Error_NotSupported;
    double fe = wkt_parameter(aText, "False_Easting", 0) * size, fn = wkt_parameter(aText, "False_Northing", 0) * size;
    double cm = wkt_parameter(aText, "Central_Meridian", 0), k = wkt_parameter(aText, "Scale_Factor", 0);
    double zone = (cm + 183) / 6;
    if (fabs(fe - 500000) > 0.01 || fabs(k - 0.9996) > 1e-9 || wkt_parameter(aText, "Latitude_Of_Origin", 0) != 0
        || (fabs(fn) > 0.01 && fabs(fn - 10000000) > 0.01) || zone < 1 || zone > 60 || zone != floor(zone))
        return Error_NotSupported;
    *aProj = make_proj(PRJ_UTM, datum, unitCode, (int)zone, fn > 1);
    return Error_None;
}

/* ---- projection entry points ---- */

EXPORT GM_Error_t32 GM_GetProjection(GM_Projection_t *aProj)
{
    *aProj = gCurProj;
    return Error_None;
}

EXPORT GM_Error_t32 GM_SetProjectionEx(const GM_Projection_t *aProj, const GM_Rectangle_t *aLatLonRect, void *aReserved)
{
    (void)aLatLonRect; (void)aReserved;
    if (aProj == NULL)
        return Error_InvalidParam;
    if (proj_check(aProj) != Error_None)
        return Error_NotSupported;
    gCurProj = *aProj;
    return Error_None;
}

EXPORT GM_Error_t32 GM_LoadProjectionFromWKTString(const char *aStr, GM_Projection_t *aProj)
{
    memset(aProj, 0, sizeof(*aProj));
    return from_wkt(aStr, aProj);
}

EXPORT GM_Error_t32 GM_LoadProjectionFile(const char *aFilename, GM_Projection_t *aProj)
{
    memset(aProj, 0, sizeof(*aProj));
    char *text = aFilename ? read_file(aFilename, NULL) : NULL;
    if (text == NULL)
        return Error_LoadError;
    GM_Error_t32 err = from_wkt(text, aProj);
    free(text);
    return err;
}

EXPORT GM_Error_t32 GM_SaveProjectionToString(const GM_Projection_t *aProj, char *aStrBuf, uint32_t aBufSize, uint32_t aReserved)
{
    (void)aReserved;
    if (aProj == NULL || aStrBuf == NULL || aBufSize == 0)
        return Error_InvalidParam;
    aStrBuf[0] = '\0';
    GM_Error_t32 err = to_wkt(aProj, aStrBuf, aBufSize);
    if (err != Error_None)
        aStrBuf[0] = '\0';
    return err;
}

EXPORT GM_Error_t32 GM_SaveProjectionToFile(const char *aFilename, const GM_Projection_t *aProj, uint32_t aReserved)
{
    char text[2048];
    (void)aReserved;
    if (aFilename == NULL || aProj == NULL)
        return Error_InvalidParam;
    GM_Error_t32 err = to_wkt(aProj, text, sizeof(text));
    if (err != Error_None)
        return err;
    FILE *file = fopen(aFilename, "w");
    if (file == NULL)
        return Error_ExportError;
    fputs(text, file);
    return fclose(file) == 0 ? Error_None : Error_ExportError;
}

EXPORT GM_Error_t32 GM_LoadProjectionFromEPSGCode(uint32_t aEpsgCode, GM_Projection_t *aProj)
{
    uint32_t zone = aEpsgCode % 100;
    memset(aProj, 0, sizeof(*aProj));
    if (aEpsgCode == 4326 || aEpsgCode == 4269)
        *aProj = make_proj(PRJ_GEO, aEpsgCode == 4326 ? DATUM_WGS_84 : 14, PRJ_UNIT_ARC_DEGREES, 0, 0);
    else if ((aEpsgCode / 100 == 326 || aEpsgCode / 100 == 327) && zone >= 1 && zone <= 60)
        *aProj = make_proj(PRJ_UTM, DATUM_WGS_84, PRJ_UNIT_METERS, (int)zone, aEpsgCode / 100 == 327);
    else if (aEpsgCode / 100 == 269 && zone >= 1 && zone <= 23)
        *aProj = make_proj(PRJ_UTM, 14, PRJ_UNIT_METERS, (int)zone, 0);
    else
        return Error_NotSupported;
    return Error_None;
}

/* The geographic system (degrees) on the datum of the projection, or of the current one. */
EXPORT GM_Error_t32 GM_ProjectionGetBase(const GM_Projection_t *aProjIn, GM_Projection_t *aProjBase)
{
    const GM_Projection_t *in = aProjIn ? aProjIn : &gCurProj;
    *aProjBase = make_proj(PRJ_GEO, in->Datum, PRJ_UNIT_ARC_DEGREES, 0, 0);
    return proj_check(in);
}

EXPORT GM_Error_t32 GM_AreProjectionsEquivalent(const GM_Projection_t *aProj1, const GM_Projection_t *aProj2, uint8_t *aEquivalent)
{
    if (aProj1 == NULL || aProj2 == NULL || aEquivalent == NULL)
        return Error_InvalidParam;
    *aEquivalent = (uint8_t)proj_equal(aProj1, aProj2);
    return Error_None;
}

/* The dialog stand-in: the user accepts the initial projection (or the current one). */
EXPORT GM_Error_t32 GM_SelectProjectionEx(GM_Projection_t *aSelProj, const GM_Projection_t *aInitProj, const void *aDlgPos,
                                          uint32_t aFlags, void *aReserved)
{
    (void)aDlgPos; (void)aFlags; (void)aReserved;
    *aSelProj = aInitProj ? *aInitProj : gCurProj;
    return Error_None;
}

typedef struct {
    int16_t ProjSys;
    const uint16_t *ProjSysName;
    const GM_ValName_t *DatumList;
    int32_t DatumListSize;
    const GM_ValName_t *UnitList;
    int32_t UnitListSize;
    const GM_ValName_t *ZoneList;
    int32_t ZoneListSize;
    const GM_ValName_t *AttrList;
    int32_t AttrListSize;
} GM_ProjectionInfo_t;
SIZE_CHECK(GM_ProjectionInfo_t, 80);

static void to_utf16(uint16_t *aOut, const char *aText)
{
    while ((*aOut++ = (uint16_t)(unsigned char)*aText++) != 0)
        ;
}

EXPORT const GM_ProjectionInfo_t *GM_GetAvailableProjectionList(uint32_t *aProjCnt)
{
    static GM_ProjectionInfo_t sList[2];
    static uint16_t sNames[2][40];
    static GM_ValName_t sDatums[64], sZones[120];
    static char sZoneNames[120][16];
    static const GM_ValName_t kGeoUnits[] = { { PRJ_UNIT_ARC_DEGREES, "Degrees" }, { PRJ_UNIT_RADIANS, "Radians" },
                                              { 3, "Arc Seconds" } };
    static const GM_ValName_t kUtmUnits[] = { { PRJ_UNIT_METERS, "Meters" }, { PRJ_UNIT_US_FEET, "US Feet" },
                                              { 5, "International Feet" }, { 17, "Kilometers" } };
    static const GM_ValName_t kUtmAttrs[] = { { ATTR_ZONE, "ZONE" }, { ATTR_FALSE_NORTHING, "FALSE_NORTHING" } };
    int numDatums = proj_datum_list(sDatums, 64);
    for (int z = 0; z < 120; z++) {
        snprintf(sZoneNames[z], sizeof(sZoneNames[z]), "Zone %d%c", z % 60 + 1, z < 60 ? 'N' : 'S');
        sZones[z] = (GM_ValName_t){ z < 60 ? z + 1 : -(z - 59), sZoneNames[z] };
    }
    to_utf16(sNames[0], "Geographic (Latitude/Longitude)");
    to_utf16(sNames[1], "UTM");
    sList[0] = (GM_ProjectionInfo_t){ PRJ_GEO, sNames[0], sDatums, numDatums, kGeoUnits, 3, NULL, 0, NULL, 0 };
    sList[1] = (GM_ProjectionInfo_t){ PRJ_UTM, sNames[1], sDatums, numDatums, kUtmUnits, 4, sZones, 120, kUtmAttrs, 2 };
    *aProjCnt = 2;
    return sList;
}

EXPORT void GM_SetQueryProjectionCallback(QueryProjectionFunc aCallbackFunc)
{
    sQueryProjection = aCallbackFunc;
}

/* Asks the callback for the projection of data that names none; 0 when there is no answer. */
int query_projection(GM_Point_t aInitialPos, GM_Projection_t *aProj, uint8_t *aElevUnits)
{
    GM_Projection_t answer;
    uint8_t units = 0;
    memset(&answer, 0, sizeof(answer));
    if (sQueryProjection == NULL || !sQueryProjection(&answer, aInitialPos, &units) || proj_check(&answer) != Error_None)
        return 0;
    *aProj = answer;
    *aElevUnits = units;
    return 1;
}
