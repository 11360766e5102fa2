/*
 * Stand-in for the native mapping engine (not the engine itself): projections and datums.
 *
 * Supported: geographic (PRJ_GEO; degrees, radians or arc seconds) and UTM (PRJ_UTM; metres,
 * US or international feet, kilometres) by the standard transverse Mercator series. The UTM zone
 * is the ZONE attribute; the southern hemisphere is a negative ZONE or a FALSE_NORTHING of
 * 10,000,000. A NULL projection is geographic WGS 84 in degrees.
 * Datums: WGS 84, NAD83, ETRS89 and GDA94 (all on the WGS 84 / GRS 80 ellipsoid, no shift), and
 * custom datums, shifted to WGS 84 through earth-centred coordinates by their three or seven
 * parameters (deltas in metres, rotations in arc seconds, scale in parts per million).
 * Anything else answers Error_Projection.
 */
#include "gm.h"

#include <ctype.h>
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define DEG (M_PI / 180.0)
#define ATTR_FALSE_NORTHING 5
#define ATTR_ZONE 31
#define MEAN_RADIUS 6371008.7714

typedef struct { char *Name; double A, B; } Ellipsoid;
typedef struct {
    int16_t Code;
    uint32_t Method;
    char *Name, *Ellipsoid, *EpsgName;
    double Params[7];                   /* dx, dy, dz (m), scale (ppm), rx, ry, rz (arc seconds) */
} Datum;

static Ellipsoid sEllipsoids[64] = { { "WGS 84", 6378137.0, 6356752.314245179 },
                                     { "GRS 1980", 6378137.0, 6356752.314140356 } };
static int sNumEllipsoids = 2;
static Datum sDatums[64] = {
    { DATUM_WGS_84, 0, "WGS84", "WGS 84", "WGS_1984", { 0 } },
    { 14, 0, "NAD83", "GRS 1980", "North_American_1983", { 0 } },
    { 108, 0, "ETRS89", "GRS 1980", "European_Terrestrial_Reference_System_1989", { 0 } },
    { 35, 0, "GDA94", "GRS 1980", "Geocentric_Datum_of_Australia_1994", { 0 } },
};
static int sNumDatums = 4;
static int16_t sNextDatumCode = 20000;

static const Datum *find_datum(int16_t aCode)
{
    for (int i = 0; i < sNumDatums; i++)
        if (sDatums[i].Code == aCode)
            return &sDatums[i];
    return NULL;
}

static const Ellipsoid *find_ellipsoid(const char *aName)
{
    for (int i = 0; aName && i < sNumEllipsoids; i++)
        if (strcasecmp(sEllipsoids[i].Name, aName) == 0)
            return &sEllipsoids[i];
    return NULL;
}

static double attr(const GM_Projection_t *aProj, int aAttr, double aDefault)
{
    for (uint32_t i = 0; i < aProj->NumAttrs && i < 16; i++)
        if (aProj->Attr[i].Attr == aAttr)
            return aProj->Attr[i].Value;
    return aDefault;
}

static double unit_factor(int aUnit)  /* size of one unit, in metres or radians */
{
    switch (aUnit) {
    case PRJ_UNIT_RADIANS: return 1.0;
    case PRJ_UNIT_ARC_DEGREES: return DEG;
    case 3: return DEG / 3600.0;        /* arc seconds */
    case PRJ_UNIT_METERS: return 1.0;
    case PRJ_UNIT_US_FEET: return 1200.0 / 3937.0;
    case 5: return 0.3048;              /* international feet */
    case 17: return 1000.0;             /* kilometres */
    default: return 0;
    }
}

/* Metres per unit of a projected system (0 for geographic or unknown units). */
double proj_meters_per_unit(const GM_Projection_t *aProj)
{
    if (aProj == NULL || aProj->ProjSys != PRJ_UTM || aProj->Unit == PRJ_UNIT_RADIANS
        || aProj->Unit == PRJ_UNIT_ARC_DEGREES || aProj->Unit == 3)
        return 0;
    return unit_factor(aProj->Unit);
}

int proj_is_geographic(const GM_Projection_t *aProj)
{
    return aProj == NULL || aProj->ProjSys == PRJ_GEO;
}

static int utm_zone(const GM_Projection_t *aProj, int *aSouth)
{
    double zone = attr(aProj, ATTR_ZONE, 0);
    *aSouth = zone < 0 || attr(aProj, ATTR_FALSE_NORTHING, 0) >= 10000000.0;
    return (int)fabs(zone);
}

/* Whether the stand-in can convert coordinates of this projection. */
GM_Error_t32 proj_check(const GM_Projection_t *aProj)
{
    int south;
    if (aProj == NULL)
        return Error_None;
    if (find_datum(aProj->Datum) == NULL)
        return Error_Projection;
    if (aProj->ProjSys == PRJ_GEO)
        return aProj->Unit == PRJ_UNIT_RADIANS || aProj->Unit == PRJ_UNIT_ARC_DEGREES || aProj->Unit == 3
            ? Error_None : Error_Projection;
    if (aProj->ProjSys == PRJ_UTM) {
        int zone = utm_zone(aProj, &south);
        return zone >= 1 && zone <= 60 && proj_meters_per_unit(aProj) > 0 ? Error_None : Error_Projection;
    }
    return Error_Projection;
}

/* ---- ellipsoid and earth-centred coordinates ---- */

static void datum_axes(const Datum *aDatum, double *aA, double *aB)
{
    const Ellipsoid *e = find_ellipsoid(aDatum->Ellipsoid);
    *aA = e ? e->A : sEllipsoids[0].A;
    *aB = e ? e->B : sEllipsoids[0].B;
}

static void geo_to_ecef(double aA, double aB, double aLon, double aLat, double aH, double aXyz[3])
{
    double e2 = 1 - (aB * aB) / (aA * aA);
    double n = aA / sqrt(1 - e2 * sin(aLat) * sin(aLat));
    aXyz[0] = (n + aH) * cos(aLat) * cos(aLon);
    aXyz[1] = (n + aH) * cos(aLat) * sin(aLon);
    aXyz[2] = (n * (1 - e2) + aH) * sin(aLat);
}

static void ecef_to_geo(double aA, double aB, const double aXyz[3], double *aLon, double *aLat, double *aH)
{
    double e2 = 1 - (aB * aB) / (aA * aA);
    double p = hypot(aXyz[0], aXyz[1]);
    double lat = atan2(aXyz[2], p * (1 - e2)), n = aA, h = 0;
    for (int i = 0; i < 10; i++) {
        n = aA / sqrt(1 - e2 * sin(lat) * sin(lat));
        h = p / cos(lat) - n;
        lat = atan2(aXyz[2], p * (1 - e2 * n / (n + h)));
    }
    *aLon = atan2(aXyz[1], aXyz[0]);
    *aLat = lat;
    *aH = h;
}

static int datum_shifts(const Datum *aDatum)
{
    for (int i = 0; i < 7; i++)
        if (aDatum->Params[i] != 0)
            return 1;
    const Ellipsoid *e = find_ellipsoid(aDatum->Ellipsoid);
    return e && fabs(e->A - sEllipsoids[0].A) + fabs(e->B - sEllipsoids[0].B) > 0.001;
}

/* Moves a point between a datum and WGS 84 (aToWgs84 says which way). */
static void datum_shift(const Datum *aDatum, int aToWgs84, double *aLon, double *aLat, double *aH)
{
    double a, b, xyz[3], out[3];
    const double *p = aDatum->Params;
    if (!datum_shifts(aDatum))
        return;
    double sign = aToWgs84 ? 1 : -1, s = 1 + sign * p[3] * 1e-6;
    double rx = sign * p[4] / 3600 * DEG, ry = sign * p[5] / 3600 * DEG, rz = sign * p[6] / 3600 * DEG;
    if (aToWgs84)
        datum_axes(aDatum, &a, &b);
    else
        a = sEllipsoids[0].A, b = sEllipsoids[0].B;
    geo_to_ecef(a, b, *aLon, *aLat, *aH, xyz);
    out[0] = sign * p[0] + s * (xyz[0] - rz * xyz[1] + ry * xyz[2]);
    out[1] = sign * p[1] + s * (rz * xyz[0] + xyz[1] - rx * xyz[2]);
    out[2] = sign * p[2] + s * (-ry * xyz[0] + rx * xyz[1] + xyz[2]);
    if (aToWgs84)
        a = sEllipsoids[0].A, b = sEllipsoids[0].B;
    else
        datum_axes(aDatum, &a, &b);
    ecef_to_geo(a, b, out, aLon, aLat, aH);
}

/* ---- transverse Mercator (UTM) ---- */

static void utm_forward(double aA, double aB, int aZone, int aSouth, double aLon, double aLat, double *aX, double *aY)
{
    double e2 = 1 - (aB * aB) / (aA * aA), ep2 = e2 / (1 - e2), k0 = 0.9996;
    double lon0 = (aZone * 6 - 183) * DEG;
    double n = aA / sqrt(1 - e2 * sin(aLat) * sin(aLat)), t = tan(aLat) * tan(aLat);
    double c = ep2 * cos(aLat) * cos(aLat), a = (aLon - lon0) * cos(aLat);
    double e4 = e2 * e2, e6 = e4 * e2;
    double m = aA * ((1 - e2 / 4 - 3 * e4 / 64 - 5 * e6 / 256) * aLat
                     - (3 * e2 / 8 + 3 * e4 / 32 + 45 * e6 / 1024) * sin(2 * aLat)
                     + (15 * e4 / 256 + 45 * e6 / 1024) * sin(4 * aLat) - (35 * e6 / 3072) * sin(6 * aLat));
    *aX = 500000.0 + k0 * n * (a + (1 - t + c) * pow(a, 3) / 6 + (5 - 18 * t + t * t + 72 * c - 58 * ep2) * pow(a, 5) / 120);
    *aY = (aSouth ? 10000000.0 : 0) + k0 * (m + n * tan(aLat) * (a * a / 2 + (5 - t + 9 * c + 4 * c * c) * pow(a, 4) / 24
                                         + (61 - 58 * t + t * t + 600 * c - 330 * ep2) * pow(a, 6) / 720));
}

static void utm_inverse(double aA, double aB, int aZone, int aSouth, double aX, double aY, double *aLon, double *aLat)
{
    double e2 = 1 - (aB * aB) / (aA * aA), ep2 = e2 / (1 - e2), k0 = 0.9996;
    double e4 = e2 * e2, e6 = e4 * e2, e1 = (1 - sqrt(1 - e2)) / (1 + sqrt(1 - e2));
    double m = (aY - (aSouth ? 10000000.0 : 0)) / k0;
    double mu = m / (aA * (1 - e2 / 4 - 3 * e4 / 64 - 5 * e6 / 256));
    double p = mu + (3 * e1 / 2 - 27 * pow(e1, 3) / 32) * sin(2 * mu) + (21 * e1 * e1 / 16 - 55 * pow(e1, 4) / 32) * sin(4 * mu)
             + (151 * pow(e1, 3) / 96) * sin(6 * mu) + (1097 * pow(e1, 4) / 512) * sin(8 * mu);
    double c = ep2 * cos(p) * cos(p), t = tan(p) * tan(p);
    double n = aA / sqrt(1 - e2 * sin(p) * sin(p)), r = aA * (1 - e2) / pow(1 - e2 * sin(p) * sin(p), 1.5);
    double d = (aX - 500000.0) / (n * k0);
    *aLat = p - (n * tan(p) / r) * (d * d / 2 - (5 + 3 * t + 10 * c - 4 * c * c - 9 * ep2) * pow(d, 4) / 24
                                    + (61 + 90 * t + 298 * c + 45 * t * t - 252 * ep2 - 3 * c * c) * pow(d, 6) / 720);
    *aLon = (aZone * 6 - 183) * DEG + (d - (1 + 2 * t + c) * pow(d, 3) / 6
                                       + (5 - 2 * c + 28 * t - 3 * c * c + 8 * ep2 + 24 * t * t) * pow(d, 5) / 120) / cos(p);
}

/* ---- conversions ---- */

/* Coordinates of aProj to WGS 84 longitude/latitude in radians (aH: height, may be shifted). */
GM_Error_t32 proj_to_wgs84(const GM_Projection_t *aProj, double aX, double aY, double *aLon, double *aLat, double *aH)
{
    int south;
    double a, b;
    GM_Error_t32 err = proj_check(aProj);
    if (err != Error_None)
        return err;
    if (aProj == NULL) {
        *aLon = aX * DEG;
        *aLat = aY * DEG;
        return Error_None;
    }
    const Datum *datum = find_datum(aProj->Datum);
    datum_axes(datum, &a, &b);
    if (aProj->ProjSys == PRJ_GEO) {
        *aLon = aX * unit_factor(aProj->Unit);
        *aLat = aY * unit_factor(aProj->Unit);
    } else {
        int zone = utm_zone(aProj, &south);
        double f = unit_factor(aProj->Unit);
        utm_inverse(a, b, zone, south, aX * f, aY * f, aLon, aLat);
    }
    datum_shift(datum, 1, aLon, aLat, aH);
    return Error_None;
}

GM_Error_t32 proj_from_wgs84(const GM_Projection_t *aProj, double aLon, double aLat, double aH, double *aX, double *aY)
{
    int south;
    double a, b;
    GM_Error_t32 err = proj_check(aProj);
    if (err != Error_None)
        return err;
    if (aProj == NULL) {
        *aX = aLon / DEG;
        *aY = aLat / DEG;
        return Error_None;
    }
    const Datum *datum = find_datum(aProj->Datum);
    datum_shift(datum, 0, &aLon, &aLat, &aH);
    datum_axes(datum, &a, &b);
    if (aProj->ProjSys == PRJ_GEO) {
        *aX = aLon / unit_factor(aProj->Unit);
        *aY = aLat / unit_factor(aProj->Unit);
    } else {
        int zone = utm_zone(aProj, &south);
        double f = unit_factor(aProj->Unit);
        utm_forward(a, b, zone, south, aLon, aLat, aX, aY);
        *aX /= f;
        *aY /= f;
    }
    return Error_None;
}

int proj_equal(const GM_Projection_t *aA, const GM_Projection_t *aB)
{
    int southA = 0, southB = 0;
    GM_Projection_t geo = { PRJ_GEO, DATUM_WGS_84, PRJ_UNIT_ARC_DEGREES, 0, { { 0, 0 } } };
    if (aA == NULL) aA = &geo;
    if (aB == NULL) aB = &geo;
    if (aA->ProjSys != aB->ProjSys || aA->Datum != aB->Datum || aA->Unit != aB->Unit)
        return 0;
    if (aA->ProjSys == PRJ_UTM)
        return utm_zone(aA, &southA) == utm_zone(aB, &southB) && southA == southB;
    return aA->ProjSys == PRJ_GEO || memcmp(aA, aB, sizeof(*aA)) == 0;
}

/* A height counts where a datum shift moves the point through ECEF. */
static GM_Error_t32 convert_at(const GM_Projection_t *aFrom, const GM_Projection_t *aTo, double *aX, double *aY, double aH)
{
    double lon, lat;
    if (proj_equal(aFrom, aTo))
        return Error_None;
    GM_Error_t32 err = proj_to_wgs84(aFrom, *aX, *aY, &lon, &lat, &aH);
    if (err == Error_None)
        err = proj_from_wgs84(aTo, lon, lat, aH, aX, aY);
    return err;
}

GM_Error_t32 proj_convert(const GM_Projection_t *aFrom, const GM_Projection_t *aTo, double *aX, double *aY)
{
    return convert_at(aFrom, aTo, aX, aY, 0);
}

GM_Error_t32 proj_convert_rect(const GM_Projection_t *aFrom, const GM_Projection_t *aTo, const GM_Rectangle_t *aIn,
                               GM_Rectangle_t *aOut)
{
    GM_Rectangle_t r = { 1e300, 1e300, -1e300, -1e300 };
    if (proj_equal(aFrom, aTo)) {
        *aOut = *aIn;
        return Error_None;
    }
    for (int i = 0; i <= 20; i++)
        for (int edge = 0; edge < 4; edge++) {
            double t = i / 20.0;
            double x = edge < 2 ? aIn->MinX + t * (aIn->MaxX - aIn->MinX) : (edge == 2 ? aIn->MinX : aIn->MaxX);
            double y = edge >= 2 ? aIn->MinY + t * (aIn->MaxY - aIn->MinY) : (edge == 0 ? aIn->MinY : aIn->MaxY);
            GM_Error_t32 err = proj_convert(aFrom, aTo, &x, &y);
            if (err != Error_None)
                return err;
            if (x < r.MinX) r.MinX = x;
            if (x > r.MaxX) r.MaxX = x;
            if (y < r.MinY) r.MinY = y;
            if (y > r.MaxY) r.MaxY = y;
        }
    *aOut = r;
    return Error_None;
}

/* ---- reprojection entry points ---- */

EXPORT GM_Error_t32 GM_ProjectPointAtElev(double aXIn, double aYIn, double *aXOut, double *aYOut,
                                          const GM_Projection_t *aProjIn, const GM_Projection_t *aProjOut, double aElev)
{
    *aXOut = aXIn;
    *aYOut = aYIn;
    return convert_at(aProjIn, aProjOut, aXOut, aYOut, aElev);
}

EXPORT GM_Error_t32 GM_ProjectPoint(double aXIn, double aYIn, double *aXOut, double *aYOut,
                                    const GM_Projection_t *aProjIn, const GM_Projection_t *aProjOut)
{
    return GM_ProjectPointAtElev(aXIn, aYIn, aXOut, aYOut, aProjIn, aProjOut, 0);
}

EXPORT GM_Error_t32 GM_ProjectPointList(GM_Point_t *aPointList, uint32_t aNumPoints, const float *aElevList,
                                        const GM_Projection_t *aProjIn, const GM_Projection_t *aProjOut)
{
    if (aPointList == NULL && aNumPoints > 0)
        return Error_InvalidParam;
    for (uint32_t i = 0; i < aNumPoints; i++) {
        GM_Error_t32 err = convert_at(aProjIn, aProjOut, &aPointList[i].X, &aPointList[i].Y, aElevList ? aElevList[i] : 0);
        if (err != Error_None)
            return err;
    }
    return Error_None;
}

EXPORT GM_Error_t32 GM_ProjectRectangle(const GM_Rectangle_t *aRectIn, GM_Rectangle_t *aRectOut,
                                        const GM_Projection_t *aProjIn, const GM_Projection_t *aProjOut)
{
    if (aRectIn == NULL || aRectOut == NULL)
        return Error_InvalidParam;
    memset(aRectOut, 0, sizeof(*aRectOut));
    return proj_convert_rect(aProjIn, aProjOut, aRectIn, aRectOut);
}

EXPORT GM_Error_t32 GM_ProjectPointToECEF(double aXIn, double aYIn, double aZIn, double *aX, double *aY, double *aZ,
                                          int16_t aDatum, const GM_Projection_t *aProjIn)
{
    double lon, lat, h = aZIn, a, b, xyz[3];
    const Datum *datum = find_datum(aDatum);
    if (datum == NULL)
        return Error_Projection;
    GM_Error_t32 err = proj_to_wgs84(aProjIn, aXIn, aYIn, &lon, &lat, &h);
    if (err != Error_None)
        return err;
    datum_shift(datum, 0, &lon, &lat, &h);
    datum_axes(datum, &a, &b);
    geo_to_ecef(a, b, lon, lat, h, xyz);
    *aX = xyz[0];
    *aY = xyz[1];
    *aZ = xyz[2];
    return Error_None;
}

EXPORT GM_Error_t32 GM_ProjectPointFromECEF(double aX, double aY, double aZ, double *aXOut, double *aYOut, double *aZOut,
                                            int16_t aDatum, const GM_Projection_t *aProjOut)
{
    double lon, lat, h, a, b, xyz[3] = { aX, aY, aZ };
    const Datum *datum = find_datum(aDatum);
    if (datum == NULL)
        return Error_Projection;
    datum_axes(datum, &a, &b);
    ecef_to_geo(a, b, xyz, &lon, &lat, &h);
    datum_shift(datum, 1, &lon, &lat, &h);
    *aZOut = h;
    return proj_from_wgs84(aProjOut, lon, lat, h, aXOut, aYOut);
}

/* ---- MGRS ---- */

static const char *kBands = "CDEFGHJKLMNPQRSTUVWX";
static const char *kColumns[3] = { "ABCDEFGH", "JKLMNPQR", "STUVWXYZ" };
static const char *kRows = "ABCDEFGHJKLMNPQRSTUV";

static int standard_zone(double aLonDeg, double aLatDeg)
{
    int zone = (int)floor((aLonDeg + 180) / 6) + 1;
    if (zone > 60) zone = 60;
    if (aLatDeg >= 56 && aLatDeg < 64 && aLonDeg >= 3 && aLonDeg < 12) zone = 32;
    if (aLatDeg >= 72) {
        if (aLonDeg >= 0 && aLonDeg < 9) zone = 31;
        else if (aLonDeg >= 9 && aLonDeg < 21) zone = 33;
        else if (aLonDeg >= 21 && aLonDeg < 33) zone = 35;
        else if (aLonDeg >= 33 && aLonDeg < 42) zone = 37;
    }
    return zone;
}

EXPORT GM_Error_t32 GM_GetMGRSCoordinates(double aX, double aY, uint8_t aLatLon, char *aMgrsStr)
{
    double lon, lat, h = 0, e, n;
    if (aMgrsStr == NULL)
        return Error_InvalidParam;
    aMgrsStr[0] = '\0';
    GM_Error_t32 err = proj_to_wgs84(aLatLon ? NULL : &gCurProj, aX, aY, &lon, &lat, &h);
    if (err != Error_None)
        return err;
    double latDeg = lat / DEG, lonDeg = lon / DEG;
    if (latDeg < -80 || latDeg > 84)
        return Error_NotSupported;      /* the polar regions use UPS */
    int zone = standard_zone(lonDeg, latDeg);
    int band = (int)floor((latDeg + 80) / 8);
    if (band > 19) band = 19;
    utm_forward(sEllipsoids[0].A, sEllipsoids[0].B, zone, latDeg < 0, lon, lat, &e, &n);
    int col = (int)floor(e / 100000) - 1, row = ((int)floor(n / 100000) + (zone % 2 == 0 ? 5 : 0)) % 20;
    snprintf(aMgrsStr, 40, "%d%c%c%c%05d%05d", zone, kBands[band], kColumns[(zone - 1) % 3][col], kRows[row],
             (int)floor(fmod(e, 100000)), (int)floor(fmod(n, 100000)));
    return Error_None;
}

EXPORT GM_Error_t32 GM_DecodeMGRSCoordinates(const char *aMgrsStr, double *aX, double *aY, uint8_t aLatLon)
{
    char text[64], digits[16];
    size_t len = 0, nd = 0;
    *aX = *aY = 0;
    for (const char *p = aMgrsStr; p && *p && len < sizeof(text) - 1; p++)
        if (!isspace((unsigned char)*p))
            text[len++] = (char)toupper((unsigned char)*p);
    text[len] = '\0';
    int zone = 0, pos = 0;
    while (isdigit((unsigned char)text[pos]) && pos < 2)
        zone = zone * 10 + (text[pos++] - '0');
    if (zone < 1 || zone > 60 || len < (size_t)pos + 3)
        return Error_MGRSParseError;
    const char *band = strchr(kBands, text[pos]);
    const char *col = strchr(kColumns[(zone - 1) % 3], text[pos + 1]);
    const char *row = strchr(kRows, text[pos + 2]);
    for (const char *p = text + pos + 3; *p; p++) {
        if (!isdigit((unsigned char)*p) || nd >= 10)
            return Error_MGRSParseError;
        digits[nd++] = *p;
    }
    if (!band || !col || !row || !text[pos] || !text[pos + 1] || !text[pos + 2] || nd % 2 != 0)
        return Error_MGRSParseError;
    double scale = pow(10, 5 - (double)nd / 2), e = 0, n = 0;
    for (size_t i = 0; i < nd / 2; i++) {
        e = e * 10 + (digits[i] - '0');
        n = n * 10 + (digits[nd / 2 + i] - '0');
    }
    int bandIdx = (int)(band - kBands), south = bandIdx < 10;
    e = (double)(col - kColumns[(zone - 1) % 3] + 1) * 100000 + e * scale;
    n = (double)(((row - kRows) - (zone % 2 == 0 ? 5 : 0) + 20) % 20) * 100000 + n * scale;
    double bandLat = (-80 + 8.0 * bandIdx) * DEG, minE, minN, lon, lat;
    utm_forward(sEllipsoids[0].A, sEllipsoids[0].B, zone, south, (zone * 6 - 183) * DEG, bandLat, &minE, &minN);
    n += floor(minN / 2000000) * 2000000;
    if (n < minN - 1)
        n += 2000000;
    utm_inverse(sEllipsoids[0].A, sEllipsoids[0].B, zone, south, e, n, &lon, &lat);
    return proj_from_wgs84(aLatLon ? NULL : &gCurProj, lon, lat, 0, aX, aY);
}

/* ---- measuring ---- */

static double great_circle(double aLon1, double aLat1, double aLon2, double aLat2)
{
    double s = sin((aLat2 - aLat1) / 2), t = sin((aLon2 - aLon1) / 2);
    return 2 * MEAN_RADIUS * asin(fmin(1, sqrt(s * s + cos(aLat1) * cos(aLat2) * t * t)));
}

static double initial_bearing(double aLon1, double aLat1, double aLon2, double aLat2)
{
    double b = atan2(sin(aLon2 - aLon1) * cos(aLat2),
                     cos(aLat1) * sin(aLat2) - sin(aLat1) * cos(aLat2) * cos(aLon2 - aLon1)) / DEG;
    return fmod(b + 360, 360);
}

/* Input in degrees when aLatLon, else in the current projection (geographic: degrees of it). */
static GM_Error_t32 to_lonlat(uint8_t aLatLon, double aX, double aY, double *aLon, double *aLat)
{
    double h = 0;
    return proj_to_wgs84(aLatLon ? NULL : &gCurProj, aX, aY, aLon, aLat, &h);
}

EXPORT GM_Error_t32 GM_CalcDistance(double aFromX, double aFromY, double aToX, double aToY, uint8_t aLatLon, double *aDist)
{
    double lon1, lat1, lon2, lat2, mpu = aLatLon ? 0 : proj_meters_per_unit(&gCurProj);
    if (aDist == NULL)
        return Error_InvalidParam;
    if (mpu > 0) {
        *aDist = hypot(aToX - aFromX, aToY - aFromY) * mpu;
        return Error_None;
    }
    GM_Error_t32 err = to_lonlat(aLatLon, aFromX, aFromY, &lon1, &lat1);
    if (err == Error_None)
        err = to_lonlat(aLatLon, aToX, aToY, &lon2, &lat2);
    *aDist = err == Error_None ? great_circle(lon1, lat1, lon2, lat2) : 0;
    return err;
}

enum { CalcBearing_LatLon = 1, CalcBearing_MagNorth = 2, CalcBearing_GridNorth = 4 };

EXPORT GM_Error_t32 GM_CalcBearing(double aFromX, double aFromY, double aToX, double aToY, uint8_t aFlags, double *aBearing)
{
    double lon1, lat1, lon2, lat2;
    int latLon = aFlags & CalcBearing_LatLon;
    if (aBearing == NULL)
        return Error_InvalidParam;
    *aBearing = 0;
    if (aFlags & CalcBearing_MagNorth)
        return Error_NotSupported;      /* no magnetic model */
    if (!latLon && (proj_meters_per_unit(&gCurProj) > 0 || (aFlags & CalcBearing_GridNorth))) {
        *aBearing = fmod(atan2(aToX - aFromX, aToY - aFromY) / DEG + 360, 360);
        return Error_None;
    }
    GM_Error_t32 err = to_lonlat((uint8_t)latLon, aFromX, aFromY, &lon1, &lat1);
    if (err == Error_None)
        err = to_lonlat((uint8_t)latLon, aToX, aToY, &lon2, &lat2);
    if (err == Error_None)
        *aBearing = initial_bearing(lon1, lat1, lon2, lat2);
    return err;
}

EXPORT GM_Error_t32 GM_CalcProjectedLocation(double aFromX, double aFromY, double aBearing, double aDist,
                                             double *aToX, double *aToY, uint8_t aLatLon)
{
    double lon, lat, mpu = aLatLon ? 0 : proj_meters_per_unit(&gCurProj), b = aBearing * DEG;
    *aToX = aFromX;
    *aToY = aFromY;
    if (mpu > 0) {
        *aToX += aDist * sin(b) / mpu;
        *aToY += aDist * cos(b) / mpu;
        return Error_None;
    }
    GM_Error_t32 err = to_lonlat(aLatLon, aFromX, aFromY, &lon, &lat);
    if (err != Error_None || aDist == 0)
        return err;
    double d = aDist / MEAN_RADIUS;
    double lat2 = asin(sin(lat) * cos(d) + cos(lat) * sin(d) * cos(b));
    double lon2 = lon + atan2(sin(b) * sin(d) * cos(lat), cos(d) - sin(lat) * sin(lat2));
    return proj_from_wgs84(aLatLon ? NULL : &gCurProj, lon2, lat2, 0, aToX, aToY);
}

/* Area in square metres: planar in a projected system, on the sphere of mean radius otherwise. */
EXPORT GM_Error_t32 GM_CalcEnclosedArea(const GM_Point_t *aPtList, uint32_t aNumPoints, const GM_Projection_t *aProj,
                                        double *aArea)
{
    const GM_Projection_t *proj = aProj ? aProj : &gCurProj;
    double sum = 0, mpu = proj_meters_per_unit(proj);
    *aArea = 0;
    if (aPtList == NULL || aNumPoints < 3)
        return Error_InvalidParam;
    GM_Error_t32 err = proj_check(proj);
    for (uint32_t i = 0; err == Error_None && i < aNumPoints; i++) {
        GM_Point_t p = aPtList[i], q = aPtList[(i + 1) % aNumPoints];
        if (mpu > 0) {
            sum += p.X * q.Y - q.X * p.Y;
            continue;
        }
        double lon1, lat1, lon2, lat2, h = 0;
        err = proj_to_wgs84(proj, p.X, p.Y, &lon1, &lat1, &h);
        if (err == Error_None)
            err = proj_to_wgs84(proj, q.X, q.Y, &lon2, &lat2, &h);
        sum += (lon2 - lon1) * (2 + sin(lat1) + sin(lat2));
    }
    if (err == Error_None)
        *aArea = mpu > 0 ? fabs(sum) / 2 * mpu * mpu : fabs(sum) * MEAN_RADIUS * MEAN_RADIUS / 2;
    return err;
}

/* Metres across the rectangle (current projection) at its middle, and metres from bottom to top. */
GM_Error_t32 rect_size_meters(const GM_Rectangle_t *aRect, double *aWidth, double *aHeight)
{
    double cx = (aRect->MinX + aRect->MaxX) / 2, cy = (aRect->MinY + aRect->MaxY) / 2;
    GM_Error_t32 err = GM_CalcDistance(aRect->MinX, cy, aRect->MaxX, cy, 0, aWidth);
    if (err == Error_None)
        err = GM_CalcDistance(cx, aRect->MinY, cx, aRect->MaxY, 0, aHeight);
    return err;
}

EXPORT GM_Error_t32 GM_CalcWorldRectSize(const GM_Rectangle_t *aWorldBounds, double *aWidthMeters, double *aHeightMeters)
{
    *aWidthMeters = *aHeightMeters = 0;
    if (aWorldBounds == NULL)
        return Error_InvalidParam;
    return rect_size_meters(aWorldBounds, aWidthMeters, aHeightMeters);
}

/*
 * The world rectangle around the centre that a view of the given pixel size shows at the scale
 * 1:aScale, for pixels of 1/96 inch.
 */
EXPORT GM_Error_t32 GM_CalcScaleRectangle(GM_Point_t *aCenterPoint, double aScale, void *aDC, int32_t aPixWidth,
                                          int32_t aPixHeight, GM_Rectangle_t *aScaleRect)
{
    double w, h, pixel = 0.0254 / 96;
    (void)aDC;
    memset(aScaleRect, 0, sizeof(*aScaleRect));
    if (aCenterPoint == NULL || aScale <= 0 || aPixWidth <= 0 || aPixHeight <= 0)
        return Error_InvalidParam;
    GM_Rectangle_t unit = { aCenterPoint->X - 0.5, aCenterPoint->Y - 0.5, aCenterPoint->X + 0.5, aCenterPoint->Y + 0.5 };
    GM_Error_t32 err = rect_size_meters(&unit, &w, &h);
    if (err != Error_None || w <= 0 || h <= 0)
        return err != Error_None ? err : Error_Projection;
    double halfX = aPixWidth * pixel * aScale / w / 2, halfY = aPixHeight * pixel * aScale / h / 2;
    aScaleRect->MinX = aCenterPoint->X - halfX;
    aScaleRect->MaxX = aCenterPoint->X + halfX;
    aScaleRect->MinY = aCenterPoint->Y - halfY;
    aScaleRect->MaxY = aCenterPoint->Y + halfY;
    return Error_None;
}

/* ---- datums and ellipsoids ---- */

typedef struct {
    uint32_t Method;
    const char *DatumName, *EllipsoidName;
    double DeltaX, DeltaY, DeltaZ, Scale, RotX, RotY, RotZ, PrimeMeridian;
    const char *PrimeMeridianName;
    double SemiMajor, SemiMinor;
} GM_DatumInfo_t;
SIZE_CHECK(GM_DatumInfo_t, 112);

/* The caller reads its block back even on an error, so the block is cleared first. */
EXPORT GM_Error_t32 GM_GetDatumInfo(int16_t aDatumCode, GM_DatumInfo_t *aDatumInfo)
{
    double a, b;
    if (aDatumInfo == NULL)
        return Error_InvalidParam;
    memset(aDatumInfo, 0, sizeof(*aDatumInfo));
    const Datum *datum = find_datum(aDatumCode);
    if (datum == NULL)
        return Error_InvalidParam;
    datum_axes(datum, &a, &b);
    aDatumInfo->Method = datum->Method;
    aDatumInfo->DatumName = datum->Name;
    aDatumInfo->EllipsoidName = datum->Ellipsoid;
    aDatumInfo->DeltaX = datum->Params[0];
    aDatumInfo->DeltaY = datum->Params[1];
    aDatumInfo->DeltaZ = datum->Params[2];
    aDatumInfo->Scale = datum->Params[3];
    aDatumInfo->RotX = datum->Params[4];
    aDatumInfo->RotY = datum->Params[5];
    aDatumInfo->RotZ = datum->Params[6];
    aDatumInfo->PrimeMeridianName = "Greenwich";
    aDatumInfo->SemiMajor = a;
    aDatumInfo->SemiMinor = b;
    return Error_None;
}

static GM_Error_t32 add_ellipsoid(const char *aName, double aSemiMajor, double aSemiMinor)
{
    if (aName == NULL || aName[0] == '\0' || aSemiMajor <= 0 || aSemiMinor <= 0 || aSemiMinor > aSemiMajor)
        return Error_InvalidParam;
    if (find_ellipsoid(aName))
        return Error_EllipsoidAlreadyExists;
    if (sNumEllipsoids == (int)(sizeof(sEllipsoids) / sizeof(sEllipsoids[0])))
        return Error_OutOfMemory;
    sEllipsoids[sNumEllipsoids++] = (Ellipsoid){ gm_strdup(aName), aSemiMajor, aSemiMinor };
    return Error_None;
}

EXPORT GM_Error_t32 GM_AddCustomEllipsoid(const char *aEllipsoidName, double aSemiMajor, double aSemiMinor)
{
    return add_ellipsoid(aEllipsoidName, aSemiMajor, aSemiMinor);
}

/*
 * The ellipsoid is found by name, or made from the given axes under that name. Molodensky uses
 * the three deltas; Bursa-Wolfe adds scale and rotations.
 */
EXPORT GM_Error_t32 GM_AddCustomDatum(const GM_DatumInfo_t *aDatumInfo, int16_t *aDatumCode)
{
    *aDatumCode = -1;
    if (aDatumInfo == NULL || aDatumInfo->DatumName == NULL || aDatumInfo->DatumName[0] == '\0' || aDatumInfo->Method > 1)
        return Error_InvalidParam;
    if (aDatumInfo->PrimeMeridian != 0)
        return Error_NotSupported;          /* only Greenwich */
    for (int i = 0; i < sNumDatums; i++)
        if (strcasecmp(sDatums[i].Name, aDatumInfo->DatumName) == 0)
            return Error_DatumAlreadyExists;
    if (find_ellipsoid(aDatumInfo->EllipsoidName) == NULL) {
        if (aDatumInfo->SemiMajor <= 0)
            return Error_UnknownEllipsoid;
        GM_Error_t32 err = add_ellipsoid(aDatumInfo->EllipsoidName, aDatumInfo->SemiMajor, aDatumInfo->SemiMinor);
        if (err != Error_None)
            return err;
    }
    if (sNumDatums == (int)(sizeof(sDatums) / sizeof(sDatums[0])))
        return Error_OutOfMemory;
    Datum *datum = &sDatums[sNumDatums++];
    memset(datum, 0, sizeof(*datum));
    datum->Code = sNextDatumCode++;
    datum->Method = aDatumInfo->Method;
    datum->Name = gm_strdup(aDatumInfo->DatumName);
    datum->Ellipsoid = gm_strdup(find_ellipsoid(aDatumInfo->EllipsoidName)->Name);
    datum->EpsgName = datum->Name;
    double params[7] = { aDatumInfo->DeltaX, aDatumInfo->DeltaY, aDatumInfo->DeltaZ };
    if (aDatumInfo->Method == 1) {
        params[3] = aDatumInfo->Scale;
        params[4] = aDatumInfo->RotX;
        params[5] = aDatumInfo->RotY;
        params[6] = aDatumInfo->RotZ;
    }
    memcpy(datum->Params, params, sizeof(params));
    *aDatumCode = datum->Code;
    return Error_None;
}

/* WKT names of a datum: its name there and its ellipsoid's axes. 0 when unknown. */
int proj_datum_wkt(int16_t aCode, const char **aName, const char **aEllipsoid, double *aA, double *aB)
{
    const Datum *datum = find_datum(aCode);
    if (datum == NULL)
        return 0;
    *aName = datum->EpsgName;
    *aEllipsoid = datum->Ellipsoid;
    datum_axes(datum, aA, aB);
    return 1;
}

/* The datum whose WKT name or own name is aName (case and underscores aside); -1 when none. */
int proj_datum_by_name(const char *aName)
{
    for (int i = 0; i < sNumDatums; i++) {
        const char *names[2] = { sDatums[i].EpsgName, sDatums[i].Name };
        for (int k = 0; k < 2; k++) {
            const char *p = aName, *q = names[k];
            if (strncasecmp(p, "D_", 2) == 0)
                p += 2;
            while (*p && *q && (tolower((unsigned char)*p) == tolower((unsigned char)*q)
                                || ((*p == '_' || *p == ' ') && (*q == '_' || *q == ' ')))) {
                p++;
                q++;
            }
            if (*p == '\0' && *q == '\0')
                return sDatums[i].Code;
        }
    }
    return -1;
}

/* The datums the stand-in knows, as (code, name) pairs for the projection list. */
int proj_datum_list(GM_ValName_t *aList, int aMax)
{
    int n = 0;
    for (int i = 0; i < sNumDatums && n < aMax; i++, n++) {
        aList[n].Val = sDatums[i].Code;
        aList[n].Name = sDatums[i].Name;
    }
    return n;
}
