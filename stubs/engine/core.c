/*
 * Stand-in for the native mapping engine (not the engine itself): licence, version, settings
 * and logging, and the helpers the other files share.
 *
 * The stand-in stays unregistered: GM_IsRegistered answers 0 and every call that would take a
 * key or unlock code refuses with Error_NotRegistered. No key, file or setting changes that.
 */
#include "gm.h"

#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define STANDIN_VERSION 100u           /* 1.00 */

static const GM_Projection_t kStartProj = { PRJ_GEO, DATUM_WGS_84, PRJ_UNIT_ARC_DEGREES, 0, { { 0, 0 } } };

GM_Projection_t gCurProj = { PRJ_GEO, DATUM_WGS_84, PRJ_UNIT_ARC_DEGREES, 0, { { 0, 0 } } };
static char *sRegistryKey;
static char *sSettingsPath;
static uint32_t sMemoryLimit;
static char sMacAddress[32];

char *gm_strdup(const char *aStr)
{
    return aStr ? strdup(aStr) : NULL;
}

void *gm_grow(void *aPtr, size_t aCount, size_t aElemSize)
{
    return realloc(aPtr, (aCount ? aCount : 1) * aElemSize);
}

/* ---- licence and registration ---- */

EXPORT uint8_t GM_IsRegistered(void)
{
    return 0;
}

EXPORT GM_Error_t32 GM_SetLicenseKey(const char *aXmlKeyStr, void *aReserved)
{
    (void)aXmlKeyStr; (void)aReserved;
    return Error_NotRegistered;
}

EXPORT GM_Error_t32 GM_SetQuickPDFUnlockCode(const char *aUnlockCode)
{
    (void)aUnlockCode;
    return Error_NotRegistered;
}

EXPORT GM_Error_t32 GM_CreateS63UserPermitFile(const char *aFilename)
{
    (void)aFilename;
    return Error_NotRegistered;
}

EXPORT GM_Error_t32 GM_UpdatePyUsage(void)
{
    return Error_NotRegistered;
}

/* The address of the first network interface that has one, as the system lists it. */
EXPORT const char *GM_GetMACAddress(void)
{
    sMacAddress[0] = '\0';
    DIR *dir = opendir("/sys/class/net");
    struct dirent *entry;
    char best[256] = "";
    while (dir && (entry = readdir(dir)) != NULL) {
        if (entry->d_name[0] == '.' || strcmp(entry->d_name, "lo") == 0)
            continue;
        if (best[0] != '\0' && strcmp(entry->d_name, best) > 0)
            continue;
        char path[320], addr[32] = "";
        snprintf(path, sizeof(path), "/sys/class/net/%s/address", entry->d_name);
        FILE *f = fopen(path, "r");
        if (f && fgets(addr, sizeof(addr), f) && strncmp(addr, "00:00:00:00:00:00", 17) != 0) {
            addr[strcspn(addr, "\r\n")] = '\0';
            snprintf(best, sizeof(best), "%s", entry->d_name);
            snprintf(sMacAddress, sizeof(sMacAddress), "%s", addr);
        }
        if (f)
            fclose(f);
    }
    if (dir)
        closedir(dir);
    return sMacAddress;
}

/* ---- version, settings, memory limit, logging ---- */

EXPORT uint32_t GM_GetSDKVersion(void)
{
    return STANDIN_VERSION;
}

/* The time this file was compiled, in seconds since 1970-01-01. */
EXPORT uint32_t GM_GetSDKBuildDate(void)
{
    static const char *kMonths = "JanFebMarAprMayJunJulAugSepOctNovDec";
    struct tm when;
    char month[4];
    memset(&when, 0, sizeof(when));
    sscanf(__DATE__, "%3s %d %d", month, &when.tm_mday, &when.tm_year);
    sscanf(__TIME__, "%d:%d:%d", &when.tm_hour, &when.tm_min, &when.tm_sec);
    when.tm_mon = (int)((strstr(kMonths, month) - kMonths) / 3);
    when.tm_year -= 1900;
    return (uint32_t)timegm(&when);
}

EXPORT GM_Error_t32 GM_SetRegistryKey(const char *aKeyName)
{
    if (aKeyName == NULL || aKeyName[0] == '\0')
        return Error_InvalidParam;
    free(sRegistryKey);
    sRegistryKey = gm_strdup(aKeyName);
    return Error_None;
}

/* The settings file must lie in a folder that exists. */
EXPORT GM_Error_t32 GM_SetSettingsFilePath(const char *aPathName)
{
    if (aPathName == NULL || aPathName[0] == '\0')
        return Error_InvalidParam;
    char *folder = gm_strdup(aPathName);
    char *slash = strrchr(folder, '/');
    DIR *dir = NULL;
    if (slash != NULL) {
        *(slash == folder ? slash + 1 : slash) = '\0';
        dir = opendir(folder);
    }
    free(folder);
    if (slash != NULL && dir == NULL)
        return Error_FileError;
    if (dir)
        closedir(dir);
    free(sSettingsPath);
    sSettingsPath = gm_strdup(aPathName);
    return Error_None;
}

EXPORT void GM_SetMemoryLimit(uint32_t aMemoryLimit)
{
    sMemoryLimit = aMemoryLimit;
}

EXPORT void GM_RestoreDefaultSettings(void)
{
    gCurProj = kStartProj;
    free(sRegistryKey);
    free(sSettingsPath);
    sRegistryKey = sSettingsPath = NULL;
    sMemoryLimit = 0;
    options_reset();
    shade_reset();
    draw_reset();
    styles_reset();
    script_reset();
    lidar_reset();
    GM_SetExportCropAreas(NULL, 0, NULL);
}

/* Log levels run from Log_Critical (0) to Log_ExtremeDebug (5); Log_Timing is 100. */
EXPORT GM_Error_t32 GM_LogMessage(uint8_t aLevel, const char *aMessage)
{
    if (aMessage == NULL || (aLevel > 5 && aLevel != 100))
        return Error_InvalidParam;
    notify_message(aMessage);
    return Error_None;
}
