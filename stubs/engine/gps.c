/*
 * Stand-in for the native mapping engine (not the engine itself): GPS tracking.
 *
 * The device is a file: NMEA sentences are read from the named file, from COM<port> for a serial
 * device and from USB for a USB device (in the working folder), on a worker thread, as a device
 * would push them. Each line whose checksum holds is read: $GPGGA (position, fix quality,
 * satellites, HDOP, altitude), $GPRMC (position, speed, course, date), $GPGSA (PDOP) and $GPGST
 * (position errors). Each position goes to the callback as GPS_EVENT_NEW_POS with its longitude
 * and latitude; the start and end of tracking as GPS_EVENT_STATE_CHANGED, and the end of the file
 * as GPS_EVENT_END_OF_FILE. With GPS_NMEA_REALTIME_PLAYBACK the lines come as far apart as their
 * times are. The getters give the last fix; PDOP is the HDOP until a $GPGSA gives it.
 */
#include "gm.h"

#include <errno.h>
#include <math.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef void (*GpsFunc)(uint32_t aEvent, void *aEventData);

enum { GPS_EVENT_NEW_POS, GPS_EVENT_STATE_CHANGED, GPS_EVENT_END_OF_FILE };
enum { GPS_FIX_NO_SOLN, GPS_FIX_2D, GPS_FIX_3D, GPS_FIX_2D_DIFF, GPS_FIX_3D_DIFF };
enum { GPS_NMEA_REALTIME_PLAYBACK = 1 };

typedef struct {
    int Valid;                          /* a position has been read */
    double Lon, Lat, DayTime, Day;      /* seconds into the day; days since 1970 */
    float Altitude, Bearing, Velocity, HorzError, VertError, PDOP;
    int HavePDOP;                       /* a $GPGSA gave the PDOP */
    uint32_t NumSats;
    uint8_t FixType;
} Fix;

static pthread_mutex_t sLock = PTHREAD_MUTEX_INITIALIZER;
static pthread_t sThread;
static int sTracking, sStop;
static FILE *sFile;
static GpsFunc sFunc;
static uint32_t sFlags;
static Fix sFix;

static int checksum_ok(const char *aLine)
{
    const char *star = strchr(aLine, '*');
    unsigned sum = 0, given;
    if (aLine[0] != '$' || star == NULL || sscanf(star + 1, "%2x", &given) != 1)
        return 0;
    for (const char *c = aLine + 1; c < star; c++)
        sum ^= (unsigned char)*c;
    return sum == given;
}

/* ddmm.mmmm and its hemisphere to signed degrees. */
static double degrees(const char *aValue, const char *aHemisphere)
{
    double v = atof(aValue), d = floor(v / 100) + fmod(v, 100) / 60;
    return (*aHemisphere == 'S' || *aHemisphere == 'W') ? -d : d;
}

static double day_time(const char *aValue)
{
    double v = atof(aValue);
    return floor(v / 10000) * 3600 + fmod(floor(v / 100), 100) * 60 + fmod(v, 100);
}

/* Reads one sentence into the fix; 1 when it gave a position. */
static int read_sentence(char *aLine, Fix *aFix)
{
    char *f[24] = { NULL };
    int n = 0;
    *strchr(aLine, '*') = '\0';
    for (char *at = aLine; at && n < 24; n++) {
        f[n] = at;
        at = strchr(at, ',');
        if (at)
            *at++ = '\0';
    }
    const char *type = f[0] + 3;
    if (strcmp(type, "GGA") == 0 && n >= 10) {
        int quality = atoi(f[6]);
        aFix->DayTime = day_time(f[1]);
        aFix->FixType = quality == 0 ? GPS_FIX_NO_SOLN : (*f[9] ? GPS_FIX_3D : GPS_FIX_2D) + (quality == 2 ? 2 : 0);
        if (quality == 0)
            return 0;
        aFix->NumSats = (uint32_t)atoi(f[7]);
        if (!aFix->HavePDOP)
            aFix->PDOP = (float)atof(f[8]);
        aFix->Altitude = (float)atof(f[9]);
        aFix->Lat = degrees(f[2], f[3]);
        aFix->Lon = degrees(f[4], f[5]);
        return 1;
    }
    if (strcmp(type, "RMC") == 0 && n >= 10) {
        aFix->DayTime = day_time(f[1]);
        if (*f[2] != 'A')
            return 0;
        int date = atoi(f[9]);
        struct tm tm = { .tm_mday = date / 10000, .tm_mon = date / 100 % 100 - 1, .tm_year = 100 + date % 100 };
        aFix->Day = floor((double)timegm(&tm) / 86400);
        aFix->Lat = degrees(f[3], f[4]);
        aFix->Lon = degrees(f[5], f[6]);
        aFix->Velocity = (float)(atof(f[7]) * 1852.0 / 3600.0);
        aFix->Bearing = (float)atof(f[8]);
        return 1;
    }
    if (strcmp(type, "GSA") == 0 && n >= 16) {
        aFix->PDOP = (float)atof(f[15]);
        aFix->HavePDOP = 1;
    }
    if (strcmp(type, "GST") == 0 && n >= 9) {
        aFix->HorzError = (float)hypot(atof(f[6]), atof(f[7]));
        aFix->VertError = (float)atof(f[8]);
    }
    return 0;
}

static void *track(void *aArg)
{
    char line[1024];
    double last = -1;
    if (sFunc)
        sFunc(GPS_EVENT_STATE_CHANGED, NULL);
    while (!sStop && fgets(line, sizeof(line), sFile)) {
        if (!checksum_ok(line))
            continue;
        pthread_mutex_lock(&sLock);
        Fix fix = sFix;
        int moved = read_sentence(line, &fix);
        fix.Valid |= moved;
        sFix = fix;
        pthread_mutex_unlock(&sLock);
        if ((sFlags & GPS_NMEA_REALTIME_PLAYBACK) && last >= 0 && fix.DayTime > last) {
            double wait = fmin(fix.DayTime - last, 10.0);
            struct timespec ts = { (time_t)wait, (long)((wait - floor(wait)) * 1e9) };
            while (nanosleep(&ts, &ts) == -1 && errno == EINTR)
                ;                       /* a signal woke the thread: sleep the rest */
        }
        last = fix.DayTime;
        GM_Point_t at = { fix.Lon, fix.Lat };
        if (moved && sFunc)
            sFunc(GPS_EVENT_NEW_POS, &at);
    }
    if (!sStop && sFunc)
        sFunc(GPS_EVENT_END_OF_FILE, NULL);
    if (sFunc)
        sFunc(GPS_EVENT_STATE_CHANGED, NULL);
    return NULL;
}

static GM_Error_t32 start(const char *aFilename, uint32_t aFlags, GpsFunc aFunc)
{
    if (sTracking)
        return Error_GPSAlreadyTracking;
    if (aFilename == NULL || (sFile = fopen(aFilename, "r")) == NULL)
        return Error_MissingFile;
    sFunc = aFunc;
    sFlags = aFlags;
    sStop = 0;
    memset(&sFix, 0, sizeof(sFix));
    if (pthread_create(&sThread, NULL, track, NULL) != 0) {
        fclose(sFile);
        return Error_Unspecified;
    }
    sTracking = 1;
    return Error_None;
}

EXPORT GM_Error_t32 GM_GPSStartTrackingNMEAFile(const char *aFilename, uint32_t aNmeaFlags, GpsFunc aCallbackFunc, void *aReserved)
{
    return start(aFilename, aNmeaFlags, aCallbackFunc);
}

EXPORT GM_Error_t32 GM_GPSStartTrackingSerial(uint8_t aFormat, uint8_t aPort, uint32_t aBaud, GpsFunc aCallbackFunc, uint32_t aReserved)
{
    char name[16];
    snprintf(name, sizeof(name), "COM%u", aPort);
    return start(name, 0, aCallbackFunc);
}

EXPORT GM_Error_t32 GM_GPSStartTrackingUSB(GpsFunc aCallbackFunc, uint32_t aReserved)
{
    return start("USB", 0, aCallbackFunc);
}

EXPORT GM_Error_t32 GM_GPSStopTracking(void)
{
    if (!sTracking)
        return Error_NothingChanged;
    sStop = 1;
    pthread_join(sThread, NULL);
    fclose(sFile);
    sTracking = 0;
    return Error_None;
}

/* The last fix, or Error_GPSDataNotValid before the first. */
static GM_Error_t32 last_fix(Fix *aFix)
{
    pthread_mutex_lock(&sLock);
    *aFix = sFix;
    pthread_mutex_unlock(&sLock);
    return aFix->Valid ? Error_None : Error_GPSDataNotValid;
}

EXPORT GM_Error_t32 GM_GPSGetLocation(GM_Point_t *aCurPos, uint8_t aGetLatLon)
{
    Fix fix;
    GM_Error_t32 err = last_fix(&fix);
    if (err != Error_None || aCurPos == NULL)
        return aCurPos ? err : Error_InvalidParam;
    *aCurPos = (GM_Point_t){ fix.Lon, fix.Lat };
    return aGetLatLon ? Error_None : proj_convert(NULL, &gCurProj, &aCurPos->X, &aCurPos->Y);
}

#define GETTER(name, field) \
    EXPORT GM_Error_t32 name(float *aValue) \
    { \
        Fix fix; \
        GM_Error_t32 err = last_fix(&fix); \
        if (err == Error_None && aValue) \
            *aValue = fix.field; \
        return aValue ? err : Error_InvalidParam; \
    }

GETTER(GM_GPSGetAltitude, Altitude)
GETTER(GM_GPSGetBearing, Bearing)
GETTER(GM_GPSGetVelocity, Velocity)

EXPORT GM_Error_t32 GM_GPSGetFixInfo(float *aHorzPosError, float *aVertPosError, float *aPDOP, uint32_t *aNumSats)
{
    Fix fix;
    GM_Error_t32 err = last_fix(&fix);
    if (aHorzPosError == NULL || aVertPosError == NULL || aPDOP == NULL || aNumSats == NULL)
        return Error_InvalidParam;
    *aHorzPosError = fix.HorzError;
    *aVertPosError = fix.VertError;
    *aPDOP = fix.PDOP;
    *aNumSats = fix.NumSats;
    return err;
}

EXPORT uint8_t GM_GPSGetFixType(void)
{
    Fix fix;
    last_fix(&fix);
    return fix.FixType;
}

EXPORT GM_Error_t32 GM_GPSGetTimeEx(int64_t *aFixTime, double *aFractionalSeconds)
{
    Fix fix;
    GM_Error_t32 err = last_fix(&fix);
    if (aFixTime == NULL || aFractionalSeconds == NULL)
        return Error_InvalidParam;
    *aFixTime = (int64_t)(fix.Day * 86400 + floor(fix.DayTime));
    *aFractionalSeconds = fix.DayTime - floor(fix.DayTime);
    return err;
}

/* The vessel: an arrow along the last bearing, aVesselHeight long and aVesselWidth wide. */
EXPORT GM_Error_t32 GM_GPSRenderVessel(void *aDC, const GM_Rectangle_t *aWorldBounds, const GM_PixelRect_t *aPixelRect,
                                       uint32_t aVesselHeight, uint32_t aVesselWidth, uint32_t aVesselColor)
{
    Fix fix;
    GM_Error_t32 err = last_fix(&fix);
    GM_Point_t at = { fix.Lon, fix.Lat };
    if (err == Error_None)
        err = proj_convert(NULL, &gCurProj, &at.X, &at.Y);
    if (err != Error_None)
        return err;
    return draw_marker(aDC, aWorldBounds, aPixelRect, at, fix.Bearing, aVesselHeight, aVesselWidth, aVesselColor);
}
