/*
 * Stand-in for the native mapping engine (not the engine itself): lidar points, queries, layer
 * statistics, class definitions and class filters.
 *
 * A query is a list of (layer, point index) pairs in the order they were added; reading goes on
 * from where the last read stopped. A query filter keeps a point when its class is enabled, one of
 * its return types is in the return mask (0: any), it lies in each range that is set (elevation,
 * height, intensity: when the maximum exceeds the minimum; NDVI, NDWI and scan angle: when marked
 * valid), it matches each flag pair marked valid, and, where lists are given, its 8-bit colour is
 * within the colour distance (per channel) of a kept colour, its point source id is listed, and
 * its segment id is listed (the stand-in keeps no segments: every point is in segment 0). Density
 * and return-height ranges cannot be judged here and are refused with Error_NotSupported. Invert
 * keeps the points the filter would drop. Height is taken above the nearest ground point of the
 * same layer, or above the layer's lowest point when it has none.
 *
 * Layer statistics count returns by return number (0 to 8). Classes have the standard LAS names,
 * groups and colours until set otherwise. The global class filter (every class at start) serves
 * queries made without a filter of their own, and drawing.
 *
 * For the processing calls (classify.c, lidarutil.c) it also gathers the points of layers or of a
 * query in a metric frame, with a grid index for neighbours, the median nearest-neighbour spacing,
 * heights above the nearest ground point, plane fits and clusters.
 */
#include "gm.h"

#include <float.h>
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { uint32_t Mask[8]; } GM_LidarClassFilter_t;
SIZE_CHECK(GM_LidarClassFilter_t, 32);

typedef struct {
    uint32_t Size;
    GM_LidarClassFilter_t ClassFilter;
    uint32_t ColorDist;
    uint32_t *ColorsToKeep;             /* ABGR */
    uint32_t ColorsToKeepCount, FilterFlags;
    float ElevMaxValidM, ElevMinValidM, HeightMaxValidM, HeightMinValidM;
    uint16_t IntensityMin, IntensityMax;
    uint8_t KeepFirstRetIfNoDelta;
    float NdviMaxValid, NdviMinValid;
    uint8_t NdviRangeValid;
    float NdwiMaxValid, NdwiMinValid;
    uint8_t NdwiRangeValid;
    uint32_t *PointSourceIdList;
    uint32_t PointSourceIdListCount;
    uint8_t ReturnHeightMaxAngle;
    float ReturnHeightMaxValidM, ReturnHeightMinValidM;
    uint32_t ReturnHeightMinKeepAllReturnCount, ReturnMask;
    double ScanAngleMax, ScanAngleMin;
    uint8_t ScanAngleValid;
    float DensityMax, DensityMin;
    uint8_t DensityRangeValid, Invert;
    uint32_t *SegmentIdList;
    uint32_t SegmentIdCount;
} GM_LidarQueryFilter_t;
SIZE_CHECK(GM_LidarQueryFilter_t, 184);

typedef struct {
    uint64_t Count;
    double MinZ, MaxZ;
    uint16_t MinI, MaxI;
    uint64_t SyntheticCount, WithheldCount, KeyPointCount, OverlapCount;
} GM_LidarReturnInfo_t;
SIZE_CHECK(GM_LidarReturnInfo_t, 64);

typedef struct { int64_t MinVal, MaxVal; } GM_LidarAttrInfo_t;

enum { LidarAttr_ReturnNo, LidarAttr_Intensity, LidarAttr_Class, LidarAttr_ScanAngle, LidarAttr_UserData,
       LidarAttr_PointSource, LidarAttr_NumTypes };

typedef struct {
    GM_LidarReturnInfo_t AllPoints;
    GM_LidarAttrInfo_t Attr[LidarAttr_NumTypes];
    GM_LidarReturnInfo_t Class[256], Return[9];
    double AvgElev, StdDevElev;
    uint16_t AvgIntensity, StdDevIntensity;
} GM_LidarStats_t;

typedef struct {
    uint8_t Class;
    uint16_t Group;
    const char *Name;
    uint32_t Color;                     /* ABGR */
} GM_LidarClassInfo_t;
SIZE_CHECK(GM_LidarClassInfo_t, 24);

enum { Group_Surface = 1, Group_OffSurface = 2, Group_Noise = 4, Group_Powerline = 8, Group_Structure = 16,
       Group_Vegetation = 32, Group_Bathy = 64, Group_Unclassified = 128 };

enum { GetFeature_UseLayerProj = 1 };

enum { LidarField_Class = 0x1, LidarField_Color = 0x2, LidarField_XY = 0x4, LidarField_Z = 0x8,
       LidarField_Intensity = 0x10, LidarField_KeyPoint = 0x20, LidarField_Overlap = 0x40,
       LidarField_Synthetic = 0x80, LidarField_Withheld = 0x100, LidarField_Deleted = 0x200,
       LidarField_NIR = 0x1000, LidarField_ReturnNum = 0x2000, LidarField_ReturnCount = 0x4000,
       LidarField_ScanAngle = 0x8000, LidarField_ScannerChannel = 0x10000, LidarField_SourceID = 0x20000,
       LidarField_UserData = 0x40000, LidarField_EdgeFlightLine = 0x80000, LidarField_ScanDirection = 0x200000 };

/* The point flag behind each pair of GM_LidarFilterFlags_t32 bits (valid, value), in pair order;
 * the last pair matches points with none of the others. */
static const uint32_t kFilterFlagBits[] = {
    LidarFlags_Withheld, LidarFlags_KeyPoint, LidarFlags_Overlap, LidarFlags_Synthetic, LidarFlags_Deleted,
    LidarFlags_Modified, LidarFlags_EdgeOfFlightLine, LidarFlags_ScanDir, 0
};
static const uint32_t kAnyFlag = LidarFlags_Withheld | LidarFlags_Synthetic | LidarFlags_KeyPoint | LidarFlags_Overlap |
                                 LidarFlags_EdgeOfFlightLine;

static const struct { uint8_t Class; uint16_t Group; const char *Name; uint32_t Color; } kClasses[] = {
    { 0, Group_Unclassified, "Created, Never Classified", 0xFFC0C0C0u },
    { 1, Group_Unclassified, "Unclassified", 0xFFA0A0A0u },
    { 2, Group_Surface, "Ground", 0xFF2A5C8Bu },
    { 3, Group_Vegetation, "Low Vegetation", 0xFF90EE90u },
    { 4, Group_Vegetation, "Medium Vegetation", 0xFF32CD32u },
    { 5, Group_Vegetation, "High Vegetation", 0xFF006400u },
    { 6, Group_Structure, "Building", 0xFF0000FFu },
    { 7, Group_Noise, "Low Point (Noise)", 0xFFFF00FFu },
    { 8, Group_Surface, "Model Key-point", 0xFF00FFFFu },
    { 9, Group_Surface, "Water", 0xFFFF0000u },
    { 10, Group_Surface, "Rail", 0xFF404040u },
    { 11, Group_Surface, "Road Surface", 0xFF808080u },
    { 12, Group_Unclassified, "Overlap", 0xFF00A5FFu },
    { 13, Group_Powerline, "Wire - Guard (Shield)", 0xFF00D7FFu },
    { 14, Group_Powerline, "Wire - Conductor (Phase)", 0xFF00FFFFu },
    { 15, Group_Powerline, "Transmission Tower", 0xFF0080FFu },
    { 16, Group_Powerline, "Wire-structure Connector", 0xFF008080u },
    { 17, Group_Structure, "Bridge Deck", 0xFF800080u },
    { 18, Group_Noise, "High Noise", 0xFFFF80FFu },
    { 19, Group_Structure, "Overhead Structure", 0xFF800000u },
    { 20, Group_Surface, "Ignored Ground", 0xFF5A7FA0u },
    { 21, Group_Surface, "Snow", 0xFFFFFFFFu },
    { 40, Group_Bathy, "Bathymetric Point", 0xFF8B0000u },
    { 41, Group_Bathy, "Water Surface", 0xFFFFBF00u },
    { 42, Group_Bathy, "Derived Water Surface", 0xFFFFD080u },
    { 43, Group_Bathy, "Submerged Object", 0xFF804000u },
    { 44, Group_Bathy, "IHO S-57 Object", 0xFF408080u },
    { 45, Group_Bathy, "No-Bottom-Found Bathymetry", 0xFF602020u },
};

static LidarQuery **sQueries;
static size_t sNumQueries;
static GM_LidarClassFilter_t sClassFilter;
static struct { int Set; uint16_t Group; char *Name; uint32_t Color; } sCustom[256];
static char sDefaultNames[256][16];     /* "Class N" for classes with no standard name */

void lidar_reset(void)
{
    memset(&sClassFilter, 0xFF, sizeof(sClassFilter));
    for (int i = 0; i < 256; i++) {
        free(sCustom[i].Name);
        sCustom[i].Name = NULL;
        sCustom[i].Set = 0;
    }
}

__attribute__((constructor)) static void lidar_start(void)
{
    lidar_reset();
}

static int class_bit(const GM_LidarClassFilter_t *aFilter, uint8_t aClass)
{
    return (aFilter->Mask[aClass / 32] >> (aClass % 32)) & 1;
}

int lidar_class_shown(uint8_t aClass)
{
    return class_bit(&sClassFilter, aClass);
}

static void default_class(uint8_t aClass, GM_LidarClassInfo_t *aInfo)
{
    for (size_t i = 0; i < sizeof(kClasses) / sizeof(kClasses[0]); i++)
        if (kClasses[i].Class == aClass) {
            *aInfo = (GM_LidarClassInfo_t){ aClass, kClasses[i].Group, kClasses[i].Name, kClasses[i].Color };
            return;
        }
    if (sDefaultNames[aClass][0] == '\0')
        snprintf(sDefaultNames[aClass], sizeof(sDefaultNames[aClass]), "Class %u", aClass);
    *aInfo = (GM_LidarClassInfo_t){ aClass, Group_Unclassified, sDefaultNames[aClass], 0xFFA0A0A0u };
}

static void class_info(uint8_t aClass, int aDefault, GM_LidarClassInfo_t *aInfo)
{
    default_class(aClass, aInfo);
    if (!aDefault && sCustom[aClass].Set)
        *aInfo = (GM_LidarClassInfo_t){ aClass, sCustom[aClass].Group, sCustom[aClass].Name, sCustom[aClass].Color };
}

EXPORT GM_Error_t32 GM_GetLidarClassInfo(uint8_t aLidarClass, GM_LidarClassInfo_t *aClassInfo, uint8_t aGetDefault)
{
    if (aClassInfo == NULL)
        return Error_InvalidParam;
    class_info(aLidarClass, aGetDefault, aClassInfo);
    return Error_None;
}

EXPORT GM_Error_t32 GM_SetLidarClassInfo(uint8_t aLidarClass, const GM_LidarClassInfo_t *aClassInfo)
{
    free(sCustom[aLidarClass].Name);
    sCustom[aLidarClass].Name = NULL;
    sCustom[aLidarClass].Set = aClassInfo != NULL;
    if (aClassInfo != NULL) {
        sCustom[aLidarClass].Group = aClassInfo->Group;
        sCustom[aLidarClass].Name = gm_strdup(aClassInfo->Name ? aClassInfo->Name : "");
        sCustom[aLidarClass].Color = aClassInfo->Color;
    }
    return Error_None;
}

EXPORT GM_Error_t32 GM_GetLidarClassFilter(GM_LidarClassFilter_t *aClassFilter)
{
    if (aClassFilter == NULL)
        return Error_InvalidParam;
    *aClassFilter = sClassFilter;
    return Error_None;
}

EXPORT GM_Error_t32 GM_SetLidarClassFilter(const GM_LidarClassFilter_t *aClassFilter)
{
    if (aClassFilter == NULL)
        return Error_InvalidParam;
    sClassFilter = *aClassFilter;
    return Error_None;
}

EXPORT GM_Error_t32 GM_LidarClassFilter_Init(GM_LidarClassFilter_t *aClassFilter, int32_t aEnableAll)
{
    if (aClassFilter == NULL)
        return Error_InvalidParam;
    memset(aClassFilter, aEnableAll ? 0xFF : 0, sizeof(*aClassFilter));
    return Error_None;
}

/* Enables each class whose group has any (aMatchAny) or all of the bits of the mask. */
EXPORT GM_Error_t32 GM_LidarClassFilter_EnableGroups(GM_LidarClassFilter_t *aClassFilter, uint16_t aGroupMask, int32_t aMatchAny)
{
    if (aClassFilter == NULL)
        return Error_InvalidParam;
    for (int c = 0; c < 256; c++) {
        GM_LidarClassInfo_t info;
        class_info((uint8_t)c, 0, &info);
        if (aMatchAny ? (info.Group & aGroupMask) != 0 : (info.Group & aGroupMask) == aGroupMask)
            aClassFilter->Mask[c / 32] |= 1u << (c % 32);
    }
    return Error_None;
}

EXPORT uint8_t GM_LidarClassFilter_IsClassEnabled(const GM_LidarClassFilter_t *aClassFilter, uint8_t aClass)
{
    return aClassFilter != NULL && class_bit(aClassFilter, aClass);
}

EXPORT GM_Error_t32 GM_LidarClassFilter_SetClassEnabled(GM_LidarClassFilter_t *aClassFilter, uint8_t aClass, uint8_t aEnable)
{
    if (aClassFilter == NULL)
        return Error_InvalidParam;
    if (aEnable)
        aClassFilter->Mask[aClass / 32] |= 1u << (aClass % 32);
    else
        aClassFilter->Mask[aClass / 32] &= ~(1u << (aClass % 32));
    return Error_None;
}

/* ---- points ---- */

#define GET_LIDAR_LAYER(handle) Layer *layer = layer_get(handle); \
    if (layer == NULL) return Error_InvalidLayer

EXPORT GM_Error_t32 GM_GetLidarPoint(void *aLayer, uint64_t aPointIndex, GM_LidarPoint_t *aLidarPoint, uint32_t aFlags,
                                     void *aReserved)
{
    GET_LIDAR_LAYER(aLayer);
    if (aLidarPoint == NULL)
        return Error_InvalidParam;
    if (aPointIndex >= layer->NumLidar)
        return Error_InvalidLidarPointIdx;
    *aLidarPoint = layer->Lidar[aPointIndex];
    if (!(aFlags & GetFeature_UseLayerProj))
        return proj_convert(&layer->Proj, &gCurProj, &aLidarPoint->Pos.X, &aLidarPoint->Pos.Y);
    return Error_None;
}

/* The point is given in the layer's projection; it keeps its place in the layer. */
EXPORT GM_Error_t32 GM_SetLidarPoint(void *aLayer, uint64_t aPointIndex, const GM_LidarPoint_t *aLidarPoint, void *aReserved)
{
    GET_LIDAR_LAYER(aLayer);
    if (aLidarPoint == NULL)
        return Error_InvalidParam;
    if (aPointIndex >= layer->NumLidar)
        return Error_InvalidLidarPointIdx;
    GM_LidarPoint_t *p = &layer->Lidar[aPointIndex];
    *p = *aLidarPoint;
    p->LayerHandle = layer;
    p->PointIdx = aPointIndex;
    p->Flags |= LidarFlags_Modified;
    return Error_None;
}

float lidar_height(const Layer *aLayer, uint64_t aIdx)
{
    const GM_LidarPoint_t *p = &aLayer->Lidar[aIdx];
    double best = DBL_MAX;
    float ground = 0.0f, low = FLT_MAX;
    for (uint64_t i = 0; i < aLayer->NumLidar; i++) {
        const GM_LidarPoint_t *g = &aLayer->Lidar[i];
        low = fminf(low, g->ElevMeters);
        double d = hypot(g->Pos.X - p->Pos.X, g->Pos.Y - p->Pos.Y);
        if (g->Class == LidarClass_Ground && d < best) {
            best = d;
            ground = g->ElevMeters;
        }
    }
    return p->ElevMeters - (best < DBL_MAX ? ground : low);
}

static void add_return(GM_LidarReturnInfo_t *aInfo, const GM_LidarPoint_t *aPoint)
{
    if (aInfo->Count++ == 0) {
        aInfo->MinZ = aInfo->MaxZ = aPoint->ElevMeters;
        aInfo->MinI = aInfo->MaxI = aPoint->Intensity;
    }
    aInfo->MinZ = fmin(aInfo->MinZ, aPoint->ElevMeters);
    aInfo->MaxZ = fmax(aInfo->MaxZ, aPoint->ElevMeters);
    aInfo->MinI = aPoint->Intensity < aInfo->MinI ? aPoint->Intensity : aInfo->MinI;
    aInfo->MaxI = aPoint->Intensity > aInfo->MaxI ? aPoint->Intensity : aInfo->MaxI;
    aInfo->SyntheticCount += (aPoint->Flags & LidarFlags_Synthetic) != 0;
    aInfo->WithheldCount += (aPoint->Flags & LidarFlags_Withheld) != 0;
    aInfo->KeyPointCount += (aPoint->Flags & LidarFlags_KeyPoint) != 0;
    aInfo->OverlapCount += (aPoint->Flags & LidarFlags_Overlap) != 0;
}

static void add_attr(GM_LidarAttrInfo_t *aAttr, int aFirst, int64_t aValue)
{
    if (aFirst || aValue < aAttr->MinVal)
        aAttr->MinVal = aValue;
    if (aFirst || aValue > aAttr->MaxVal)
        aAttr->MaxVal = aValue;
}

EXPORT GM_Error_t32 GM_GetLayerLidarStats(void *aLayer, GM_LidarStats_t *aLidarStats, void *aReserved)
{
    GET_LIDAR_LAYER(aLayer);
    if (aLidarStats == NULL)
        return Error_InvalidParam;
    memset(aLidarStats, 0, sizeof(*aLidarStats));
    double sumZ = 0, sumZ2 = 0, sumI = 0, sumI2 = 0;
    for (uint64_t i = 0; i < layer->NumLidar; i++) {
        const GM_LidarPoint_t *p = &layer->Lidar[i];
        add_return(&aLidarStats->AllPoints, p);
        add_return(&aLidarStats->Class[p->Class], p);
        if (p->RetNum < 9)
            add_return(&aLidarStats->Return[p->RetNum], p);
        const int64_t values[LidarAttr_NumTypes] = { p->RetNum, p->Intensity, p->Class, (int64_t)lround(p->ScanAngle),
                                                     p->UserData, p->SourceId };
        for (int a = 0; a < LidarAttr_NumTypes; a++)
            add_attr(&aLidarStats->Attr[a], i == 0, values[a]);
        sumZ += p->ElevMeters;
        sumZ2 += (double)p->ElevMeters * p->ElevMeters;
        sumI += p->Intensity;
        sumI2 += (double)p->Intensity * p->Intensity;
    }
    if (layer->NumLidar > 0) {
        double n = (double)layer->NumLidar;
        aLidarStats->AvgElev = sumZ / n;
        aLidarStats->StdDevElev = sqrt(fmax(0.0, sumZ2 / n - aLidarStats->AvgElev * aLidarStats->AvgElev));
        aLidarStats->AvgIntensity = (uint16_t)lround(sumI / n);
        aLidarStats->StdDevIntensity = (uint16_t)lround(sqrt(fmax(0.0, sumI2 / n - (sumI / n) * (sumI / n))));
    }
    return Error_None;
}

/* ---- queries ---- */

LidarQuery *query_get(void *aHandle)
{
    for (size_t i = 0; aHandle != NULL && i < sNumQueries; i++)
        if (sQueries[i] == aHandle)
            return sQueries[i];
    return NULL;
}

LidarQuery *query_new(void)
{
    LidarQuery *query = calloc(1, sizeof(LidarQuery));
    sQueries = gm_grow(sQueries, sNumQueries + 1, sizeof(LidarQuery *));
    sQueries[sNumQueries++] = query;
    return query;
}

void query_add(LidarQuery *aQuery, Layer *aLayer, uint64_t aIdx)
{
    aQuery->Refs = gm_grow(aQuery->Refs, aQuery->Count + 1, sizeof(LidarRef));
    aQuery->Refs[aQuery->Count++] = (LidarRef){ aLayer, aIdx };
}

static int64_t query_find(const LidarQuery *aQuery, const Layer *aLayer, uint64_t aIdx)
{
    for (uint64_t i = 0; i < aQuery->Count; i++)
        if (aQuery->Refs[i].Layer == aLayer && aQuery->Refs[i].Idx == aIdx)
            return (int64_t)i;
    return -1;
}

/* The GM_LidarReturnType_t8 bits of a point: unknown, first, second, last, single, first of
 * many, second of many, third or later of many, last of many. */
uint32_t lidar_return_types(const GM_LidarPoint_t *aPoint)
{
    uint8_t n = aPoint->RetNum, count = aPoint->RetCount;
    if (n == 0 || count == 0)
        return 1u << 0;
    uint32_t types = (n == 1) << 1 | (n == 2) << 2 | (n == count) << 3 | (count == 1) << 4;
    if (count > 1)
        types |= (n == 1) << 5 | (n == 2) << 6 | (n >= 3) << 7 | (n == count) << 8;
    return types;
}

static int in_list(const uint32_t *aList, uint32_t aCount, uint32_t aValue)
{
    for (uint32_t i = 0; i < aCount; i++)
        if (aList[i] == aValue)
            return 1;
    return 0;
}

static int near_color(const GM_LidarQueryFilter_t *aFilter, const GM_LidarPoint_t *aPoint)
{
    if (!(aPoint->Flags & LidarFlags_ColorValid))
        return 0;
    for (uint32_t i = 0; i < aFilter->ColorsToKeepCount; i++) {
        uint32_t c = aFilter->ColorsToKeep[i];
        if ((uint32_t)abs((aPoint->Red >> 8) - (int)(c & 0xFF)) <= aFilter->ColorDist &&
            (uint32_t)abs((aPoint->Green >> 8) - (int)(c >> 8 & 0xFF)) <= aFilter->ColorDist &&
            (uint32_t)abs((aPoint->Blue >> 8) - (int)(c >> 16 & 0xFF)) <= aFilter->ColorDist)
            return 1;
    }
    return 0;
}

static int in_range(double aValue, double aMin, double aMax)
{
    return aValue >= aMin && aValue <= aMax;
}

static int passes(const GM_LidarQueryFilter_t *aFilter, const Layer *aLayer, uint64_t aIdx)
{
    const GM_LidarPoint_t *p = &aLayer->Lidar[aIdx];
    if (aFilter == NULL)
        return lidar_class_shown(p->Class);
    if (!class_bit(&aFilter->ClassFilter, p->Class))
        return 0;
    if (aFilter->ReturnMask != 0 && !(aFilter->ReturnMask & lidar_return_types(p)))
        return 0;
    if (aFilter->ElevMaxValidM > aFilter->ElevMinValidM && !in_range(p->ElevMeters, aFilter->ElevMinValidM, aFilter->ElevMaxValidM))
        return 0;
    if (aFilter->IntensityMax > aFilter->IntensityMin && !in_range(p->Intensity, aFilter->IntensityMin, aFilter->IntensityMax))
        return 0;
    if (aFilter->ScanAngleValid && !in_range(p->ScanAngle, aFilter->ScanAngleMin, aFilter->ScanAngleMax))
        return 0;
    double nir = p->NIR, red = p->Red, green = p->Green;
    if (aFilter->NdviRangeValid && (nir + red == 0 || !in_range((nir - red) / (nir + red), aFilter->NdviMinValid, aFilter->NdviMaxValid)))
        return 0;
    if (aFilter->NdwiRangeValid && (green + nir == 0 || !in_range((green - nir) / (green + nir), aFilter->NdwiMinValid, aFilter->NdwiMaxValid)))
        return 0;
    for (int k = 0; k < (int)(sizeof(kFilterFlagBits) / sizeof(kFilterFlagBits[0])); k++) {
        if (!(aFilter->FilterFlags & (1u << (2 * k))))
            continue;
        int want = (aFilter->FilterFlags >> (2 * k + 1)) & 1;
        int has = kFilterFlagBits[k] ? (p->Flags & kFilterFlagBits[k]) != 0
                                     : (p->Flags & kAnyFlag) == 0;
        if (want != has)
            return 0;
    }
    if (aFilter->ColorsToKeep != NULL && !near_color(aFilter, p))
        return 0;
    if (aFilter->PointSourceIdList != NULL && !in_list(aFilter->PointSourceIdList, aFilter->PointSourceIdListCount, p->SourceId))
        return 0;
    if (aFilter->SegmentIdList != NULL && !in_list(aFilter->SegmentIdList, aFilter->SegmentIdCount, 0))
        return 0;
    if (aFilter->HeightMaxValidM > aFilter->HeightMinValidM &&
        !in_range(lidar_height(aLayer, aIdx), aFilter->HeightMinValidM, aFilter->HeightMaxValidM))
        return 0;
    return 1;
}

EXPORT GM_Error_t32 GM_InitLidarQueryFilter(GM_LidarQueryFilter_t *aFilter, uint8_t aEmptyClassFilter)
{
    if (aFilter == NULL)
        return Error_InvalidParam;
    memset(aFilter, 0, sizeof(*aFilter));
    aFilter->Size = sizeof(*aFilter);
    memset(&aFilter->ClassFilter, aEmptyClassFilter ? 0 : 0xFF, sizeof(aFilter->ClassFilter));
    aFilter->ReturnMask = 0xFFFFFFFFu;
    return Error_None;
}

EXPORT GM_Error_t32 GM_CreateEmptyLidarQuery(void **aLidarQuery)
{
    if (aLidarQuery == NULL)
        return Error_InvalidParam;
    *aLidarQuery = query_new();
    return Error_None;
}

EXPORT GM_Error_t32 GM_FreeLidarQuery(void *aLidarQuery)
{
    for (size_t i = 0; aLidarQuery != NULL && i < sNumQueries; i++)
        if (sQueries[i] == aLidarQuery) {
            free(sQueries[i]->Refs);
            free(sQueries[i]->Layers);
            free(sQueries[i]);
            sQueries[i] = sQueries[--sNumQueries];
            return Error_None;
        }
    return Error_InvalidLidarQuery;
}

/* The points of the layers (all loaded layers when none are given) inside the bounds (current
 * projection) that the filter keeps. */
EXPORT GM_Error_t32 GM_CreateLidarQuery(void **aLayerList, uint32_t aLayerCount, const GM_Rectangle_t *aWorldBounds,
                                        const GM_LidarQueryFilter_t *aFilter, void **aLidarQuery, uint64_t *aQueryPoints)
{
    if (aLidarQuery == NULL)
        return Error_InvalidParam;
    *aLidarQuery = NULL;
    if (aQueryPoints)
        *aQueryPoints = 0;
    if (aFilter && ((aFilter->DensityRangeValid && aFilter->DensityMax > aFilter->DensityMin) ||
                    aFilter->ReturnHeightMaxValidM > aFilter->ReturnHeightMinValidM))
        return Error_NotSupported;
    if (aLayerList == NULL || aLayerCount == 0)
        aLayerList = GM_GetLoadedLayerList(&aLayerCount);
    for (uint32_t i = 0; i < aLayerCount; i++)
        if (layer_get(aLayerList[i]) == NULL)
            return Error_InvalidLayer;
    int canceled = 0;
    uint32_t op = progress_start("Querying lidar points", &canceled);
    LidarQuery *query = query_new();
    for (uint32_t i = 0; i < aLayerCount && !canceled; i++) {
        Layer *layer = layer_get(aLayerList[i]);
        int seen = 0;
        for (uint32_t j = 0; j < i; j++)
            seen |= aLayerList[j] == aLayerList[i];
        for (uint64_t k = 0; !seen && k < layer->NumLidar; k++) {
            GM_Point_t at = layer->Lidar[k].Pos;
            if (aWorldBounds && (proj_convert(&layer->Proj, &gCurProj, &at.X, &at.Y) != Error_None ||
                                 at.X < aWorldBounds->MinX || at.X > aWorldBounds->MaxX ||
                                 at.Y < aWorldBounds->MinY || at.Y > aWorldBounds->MaxY))
                continue;
            if (passes(aFilter, layer, k) != (aFilter && aFilter->Invert))
                query_add(query, layer, k);
        }
        canceled = progress_percent(op, (i + 1) * 100 / aLayerCount);
    }
    progress_stop(op);
    if (canceled) {
        GM_FreeLidarQuery(query);
        return Error_OperationCanceled;
    }
    *aLidarQuery = query;
    if (aQueryPoints)
        *aQueryPoints = query->Count;
    return Error_None;
}

EXPORT GM_Error_t32 GM_AddLidarQueryToQuery(void *aAddToLidarQuery, void *aAddFromLidarQuery, void *aReserved)
{
    LidarQuery *to = query_get(aAddToLidarQuery), *from = query_get(aAddFromLidarQuery);
    if (to == NULL || from == NULL)
        return Error_InvalidLidarQuery;
    uint64_t count = from->Count;
    for (uint64_t i = 0; i < count; i++)
        if (query_find(to, from->Refs[i].Layer, from->Refs[i].Idx) < 0)
            query_add(to, from->Refs[i].Layer, from->Refs[i].Idx);
    return Error_None;
}

EXPORT GM_Error_t32 GM_AddRemovePointToLidarQuery(void *aLidarQuery, void *aLayer, uint64_t aPointIndex, uint8_t aAddPoint)
{
    LidarQuery *query = query_get(aLidarQuery);
    if (query == NULL)
        return Error_InvalidLidarQuery;
    GET_LIDAR_LAYER(aLayer);
    if (aPointIndex >= layer->NumLidar)
        return Error_InvalidLidarPointIdx;
    int64_t at = query_find(query, layer, aPointIndex);
    if (aAddPoint) {
        if (at >= 0)
            return Error_LidarPointInQuery;
        query_add(query, layer, aPointIndex);
    } else {
        if (at < 0)
            return Error_LidarPointNotInQuery;
        memmove(&query->Refs[at], &query->Refs[at + 1], (size_t)(query->Count - (uint64_t)at - 1) * sizeof(LidarRef));
        query->Count--;
        if (query->Next > (uint64_t)at)
            query->Next--;
    }
    return Error_None;
}

/* Points of layers closed since they were queried are passed over. */
EXPORT GM_Error_t32 GM_GetNextLidarQueryPoints(void *aLidarQuery, GM_LidarPoint_t *aPointList, uint32_t aListSize,
                                               uint32_t aFlags, uint32_t *aNumPointsRead, void *aReserved)
{
    LidarQuery *query = query_get(aLidarQuery);
    if (query == NULL)
        return Error_InvalidLidarQuery;
    if (aPointList == NULL || aNumPointsRead == NULL)
        return Error_InvalidParam;
    uint32_t n = 0;
    for (; n < aListSize && query->Next < query->Count; query->Next++) {
        const LidarRef *ref = &query->Refs[query->Next];
        if (layer_get(ref->Layer) == NULL)
            continue;
        GM_LidarPoint_t *p = &aPointList[n++];
        *p = ref->Layer->Lidar[ref->Idx];
        p->LayerHandle = ref->Layer;
        p->PointIdx = ref->Idx;
        if (!(aFlags & GetFeature_UseLayerProj))
            proj_convert(&ref->Layer->Proj, &gCurProj, &p->Pos.X, &p->Pos.Y);
    }
    *aNumPointsRead = n;
    return Error_None;
}

static void set_flag(GM_LidarPoint_t *aPoint, uint32_t aFlag, const GM_LidarPoint_t *aFrom)
{
    aPoint->Flags = (aPoint->Flags & ~aFlag) | (aFrom->Flags & aFlag);
}

/* Writes the fields the mask names (position in the current projection) into each point. */
EXPORT GM_Error_t32 GM_UpdateLidarQueryPoints(void *aLidarQuery, uint32_t aValidFields, const GM_LidarPoint_t *aNewPointData,
                                              void *aReserved)
{
    LidarQuery *query = query_get(aLidarQuery);
    if (query == NULL)
        return Error_InvalidLidarQuery;
    if (aNewPointData == NULL)
        return Error_InvalidParam;
    const GM_LidarPoint_t *v = aNewPointData;
    for (uint64_t i = 0; i < query->Count; i++) {
        Layer *layer = layer_get(query->Refs[i].Layer);
        if (layer == NULL)
            continue;
        GM_LidarPoint_t *p = &layer->Lidar[query->Refs[i].Idx];
        if (aValidFields & LidarField_Class) p->Class = v->Class;
        if (aValidFields & LidarField_Color) {
            p->Red = v->Red;
            p->Green = v->Green;
            p->Blue = v->Blue;
            p->Flags |= LidarFlags_ColorValid;
        }
        if (aValidFields & LidarField_XY) {
            GM_Point_t at = v->Pos;
            if (proj_convert(&gCurProj, &layer->Proj, &at.X, &at.Y) == Error_None)
                p->Pos = at;
        }
        if (aValidFields & LidarField_Z) p->ElevMeters = v->ElevMeters;
        if (aValidFields & LidarField_Intensity) p->Intensity = v->Intensity;
        if (aValidFields & LidarField_KeyPoint) set_flag(p, LidarFlags_KeyPoint, v);
        if (aValidFields & LidarField_Overlap) set_flag(p, LidarFlags_Overlap, v);
        if (aValidFields & LidarField_Synthetic) set_flag(p, LidarFlags_Synthetic, v);
        if (aValidFields & LidarField_Withheld) set_flag(p, LidarFlags_Withheld, v);
        if (aValidFields & LidarField_Deleted) set_flag(p, LidarFlags_Deleted, v);
        if (aValidFields & LidarField_EdgeFlightLine) set_flag(p, LidarFlags_EdgeOfFlightLine, v);
        if (aValidFields & LidarField_ScanDirection) set_flag(p, LidarFlags_ScanDir, v);
        if (aValidFields & LidarField_NIR) p->NIR = v->NIR;
        if (aValidFields & LidarField_ReturnNum) p->RetNum = v->RetNum;
        if (aValidFields & LidarField_ReturnCount) p->RetCount = v->RetCount;
        if (aValidFields & LidarField_ScanAngle) p->ScanAngle = v->ScanAngle;
        if (aValidFields & LidarField_ScannerChannel) p->ScannerChannel = v->ScannerChannel;
        if (aValidFields & LidarField_SourceID) p->SourceId = v->SourceId;
        if (aValidFields & LidarField_UserData) p->UserData = v->UserData;
        p->Flags |= LidarFlags_Modified;
    }
    return Error_None;
}

typedef struct {
    uint64_t NumPoints;
    void **LayerList;
    uint32_t LayerCount;
} GM_LidarQueryInfo_t;
SIZE_CHECK(GM_LidarQueryInfo_t, 24);

/* The layers are those of the query's points, in the order they first appear. */
EXPORT GM_Error_t32 GM_GetLidarQueryInfo(void *aLidarQuery, GM_LidarQueryInfo_t *aQueryInfo)
{
    if (aQueryInfo == NULL)
        return Error_InvalidParam;
    memset(aQueryInfo, 0, sizeof(*aQueryInfo));
    LidarQuery *query = query_get(aLidarQuery);
    if (query == NULL)
        return Error_InvalidLidarQuery;
    free(query->Layers);
    query->Layers = NULL;
    for (uint64_t i = 0; i < query->Count; i++) {
        Layer *layer = query->Refs[i].Layer;
        if (layer_get(layer) == NULL)
            continue;
        aQueryInfo->NumPoints++;
        uint32_t j = 0;
        while (j < aQueryInfo->LayerCount && query->Layers[j] != layer)
            j++;
        if (j == aQueryInfo->LayerCount) {
            query->Layers = gm_grow(query->Layers, j + 1, sizeof(void *));
            query->Layers[aQueryInfo->LayerCount++] = layer;
        }
    }
    aQueryInfo->LayerList = query->Layers;
    return Error_None;
}

/* ---- shared by the lidar operations ---- */

uint16_t lidar_class_group(uint8_t aClass)
{
    GM_LidarClassInfo_t info;
    class_info(aClass, 0, &info);
    return info.Group;
}

Layer *lidar_layer_new(const char *aDesc)
{
    Layer *layer = layer_new(KIND_LIDAR, NULL);
    layer->Desc = gm_strdup(aDesc);
    layer->TypeName = gm_strdup("Lidar Point Cloud");
    return layer;
}

/* Adds a copy of the point, placed at (aX, aY) in the layer's projection. */
void lidar_layer_add(Layer *aLayer, const GM_LidarPoint_t *aPoint, double aX, double aY)
{
    aLayer->Lidar = gm_grow(aLayer->Lidar, aLayer->NumLidar + 1, sizeof(GM_LidarPoint_t));
    GM_LidarPoint_t *p = &aLayer->Lidar[aLayer->NumLidar];
    *p = *aPoint;
    p->LayerHandle = aLayer;
    p->PointIdx = aLayer->NumLidar++;
    p->Pos.X = aX;
    p->Pos.Y = aY;
}

static double meters_per_unit(void)
{
    double m = proj_meters_per_unit(&gCurProj);
    return m > 0 ? m : 1.0;
}

/* Metres from the current projection: a plate carree on the point's own latitude for geographic. */
static void metric(double aCX, double aCY, double *aX, double *aY)
{
    if (proj_is_geographic(&gCurProj)) {
        *aX = aCX * 111320.0 * cos(aCY * M_PI / 180.0);
        *aY = aCY * 110574.0;
    } else {
        *aX = aCX * meters_per_unit();
        *aY = aCY * meters_per_unit();
    }
}

void lidar_unmetric(double aX, double aY, double *aCX, double *aCY)
{
    if (proj_is_geographic(&gCurProj)) {
        *aCY = aY / 110574.0;
        *aCX = aX / (111320.0 * cos(*aCY * M_PI / 180.0));
    } else {
        *aCX = aX / meters_per_unit();
        *aCY = aY / meters_per_unit();
    }
}

/* The points of the layers (all loaded layers when none are given) or of the query whose handle
 * the slot holds, deleted points left out. No points: Error_NoLidarLayersLoaded. */
GM_Error_t32 lidar_points(void **aLayers, uint32_t aCount, void **aQuerySlot, LidarPt **aPts, size_t *aNum)
{
    LidarRef *refs = NULL;
    uint64_t count = 0;
    *aPts = NULL;
    *aNum = 0;
    if (aQuerySlot != NULL) {
        LidarQuery *query = query_get(*aQuerySlot);
        if (query == NULL)
            return Error_InvalidLidarQuery;
        refs = query->Refs;
        count = query->Count;
    } else {
        if (aLayers == NULL || aCount == 0)
            aLayers = GM_GetLoadedLayerList(&aCount);
        for (uint32_t i = 0; i < aCount; i++)
            if (layer_get(aLayers[i]) == NULL)
                return Error_InvalidLayer;
        for (uint32_t i = 0; i < aCount; i++) {
            Layer *layer = layer_get(aLayers[i]);
            refs = gm_grow(refs, count + layer->NumLidar + 1, sizeof(LidarRef));
            for (uint64_t k = 0; k < layer->NumLidar; k++)
                refs[count++] = (LidarRef){ layer, k };
        }
    }
    LidarPt *pts = malloc(sizeof(LidarPt) * (size_t)count + 1);
    size_t n = 0;
    for (uint64_t i = 0; i < count; i++) {
        Layer *layer = layer_get(refs[i].Layer);
        if (layer == NULL || refs[i].Idx >= layer->NumLidar || (layer->Lidar[refs[i].Idx].Flags & LidarFlags_Deleted))
            continue;
        const GM_LidarPoint_t *p = &layer->Lidar[refs[i].Idx];
        LidarPt *out = &pts[n];
        out->Layer = layer;
        out->Idx = refs[i].Idx;
        out->CX = p->Pos.X;
        out->CY = p->Pos.Y;
        out->Z = p->ElevMeters;
        if (proj_convert(&layer->Proj, &gCurProj, &out->CX, &out->CY) != Error_None)
            continue;
        metric(out->CX, out->CY, &out->X, &out->Y);
        n++;
    }
    if (aQuerySlot == NULL)
        free(refs);
    if (n == 0) {
        free(pts);
        return Error_NoLidarLayersLoaded;
    }
    *aPts = pts;
    *aNum = n;
    return Error_None;
}

static int64_t cell_key(int64_t aCol, int64_t aRow)
{
    return aCol * 4294967296LL + aRow;
}

static int by_key(const void *aA, const void *aB)
{
    int64_t a = ((const PtEntry *)aA)->Key, b = ((const PtEntry *)aB)->Key;
    return (a > b) - (a < b);
}

/* A grid of the given cell size over the selected points (all when aSel is NULL). */
void ptindex_build(PtIndex *aIndex, const LidarPt *aPts, const size_t *aSel, size_t aNum, double aCell)
{
    aIndex->Cell = aCell > 0 ? aCell : 1.0;
    aIndex->Num = aNum;
    aIndex->MinX = aIndex->MinY = DBL_MAX;
    aIndex->Entries = malloc(sizeof(PtEntry) * aNum + 1);
    for (size_t i = 0; i < aNum; i++) {
        const LidarPt *p = &aPts[aSel ? aSel[i] : i];
        aIndex->MinX = fmin(aIndex->MinX, p->X);
        aIndex->MinY = fmin(aIndex->MinY, p->Y);
    }
    for (size_t i = 0; i < aNum; i++) {
        size_t idx = aSel ? aSel[i] : i;
        aIndex->Entries[i].Idx = idx;
        aIndex->Entries[i].Key = cell_key((int64_t)floor((aPts[idx].X - aIndex->MinX) / aIndex->Cell),
                                          (int64_t)floor((aPts[idx].Y - aIndex->MinY) / aIndex->Cell));
    }
    qsort(aIndex->Entries, aNum, sizeof(PtEntry), by_key);
}

size_t ptindex_near(const PtIndex *aIndex, const LidarPt *aPts, double aX, double aY, double aRadius, size_t **aOut,
                    size_t *aCap)
{
    size_t n = 0;
    int64_t reach = (int64_t)ceil(aRadius / aIndex->Cell);
    int64_t col = (int64_t)floor((aX - aIndex->MinX) / aIndex->Cell), row = (int64_t)floor((aY - aIndex->MinY) / aIndex->Cell);
    for (int64_t c = col - reach; c <= col + reach; c++)
        for (int64_t r = row - reach; r <= row + reach; r++) {
            int64_t key = cell_key(c, r);
            size_t lo = 0, hi = aIndex->Num;
            while (lo < hi) {
                size_t mid = (lo + hi) / 2;
                if (aIndex->Entries[mid].Key < key)
                    lo = mid + 1;
                else
                    hi = mid;
            }
            for (; lo < aIndex->Num && aIndex->Entries[lo].Key == key; lo++) {
                const LidarPt *p = &aPts[aIndex->Entries[lo].Idx];
                if (hypot(p->X - aX, p->Y - aY) > aRadius)
                    continue;
                if (n >= *aCap) {
                    *aCap = *aCap * 2 + 16;
                    *aOut = realloc(*aOut, sizeof(size_t) * *aCap);
                }
                (*aOut)[n++] = aIndex->Entries[lo].Idx;
            }
        }
    return n;
}

void ptindex_free(PtIndex *aIndex)
{
    free(aIndex->Entries);
    aIndex->Entries = NULL;
}

static int by_double(const void *aA, const void *aB)
{
    double a = *(const double *)aA, b = *(const double *)aB;
    return (a > b) - (a < b);
}

/* The nearest point to aPts[aIdx] among those indexed (other than itself and its duplicates),
 * searched in growing rings; its distance, or -1 when there is none. */
static double nearest(const PtIndex *aIndex, const LidarPt *aPts, size_t aIdx, double aFrom, double aLimit, size_t *aFound)
{
    size_t *near = NULL, cap = 0;
    double best = -1;
    for (double radius = aFrom; best < 0 && radius <= aLimit * 2; radius *= 2) {
        size_t n = ptindex_near(aIndex, aPts, aPts[aIdx].X, aPts[aIdx].Y, radius, &near, &cap);
        for (size_t i = 0; i < n; i++) {
            double d = hypot(aPts[near[i]].X - aPts[aIdx].X, aPts[near[i]].Y - aPts[aIdx].Y);
            if (near[i] != aIdx && d > 0 && (best < 0 || d < best)) {
                best = d;
                *aFound = near[i];
            }
        }
    }
    free(near);
    return best;
}

void lidar_bounds(const LidarPt *aPts, size_t aNum, GM_Rectangle_t *aOut)
{
    *aOut = (GM_Rectangle_t){ DBL_MAX, DBL_MAX, -DBL_MAX, -DBL_MAX };
    for (size_t i = 0; i < aNum; i++) {
        aOut->MinX = fmin(aOut->MinX, aPts[i].X);
        aOut->MaxX = fmax(aOut->MaxX, aPts[i].X);
        aOut->MinY = fmin(aOut->MinY, aPts[i].Y);
        aOut->MaxY = fmax(aOut->MaxY, aPts[i].Y);
    }
}

static double extent(const LidarPt *aPts, size_t aNum)
{
    GM_Rectangle_t b;
    lidar_bounds(aPts, aNum, &b);
    return fmax(b.MaxX - b.MinX, b.MaxY - b.MinY);
}

double lidar_spacing(const LidarPt *aPts, size_t aNum)
{
    double span = extent(aPts, aNum);
    if (aNum < 2 || span <= 0)
        return 1.0;
    PtIndex index;
    ptindex_build(&index, aPts, NULL, aNum, span / sqrt((double)aNum));
    size_t step = aNum > 2000 ? aNum / 2000 : 1, count = 0, found;
    double *dist = malloc(sizeof(double) * (aNum / step + 1));
    for (size_t i = 0; i < aNum; i += step) {
        double d = nearest(&index, aPts, i, index.Cell, span, &found);
        if (d > 0)
            dist[count++] = d;
    }
    qsort(dist, count, sizeof(double), by_double);
    double spacing = count ? dist[count / 2] : 1.0;
    free(dist);
    ptindex_free(&index);
    return spacing;
}

void lidar_heights(const LidarPt *aPts, size_t aNum, double *aHeights)
{
    size_t *ground = calloc(aNum + 1, sizeof(size_t)), numGround = 0;
    double low = DBL_MAX, span = extent(aPts, aNum);
    for (size_t i = 0; i < aNum; i++) {
        low = fmin(low, aPts[i].Z);
        if (aPts[i].Layer->Lidar[aPts[i].Idx].Class == LidarClass_Ground)
            ground[numGround++] = i;
    }
    PtIndex index;
    ptindex_build(&index, aPts, ground, numGround, fmax(span / 64, 1e-3));
    for (size_t i = 0; i < aNum; i++) {
        size_t *near = NULL, cap = 0, found = i;
        double best = DBL_MAX;
        for (double radius = index.Cell; numGround && best == DBL_MAX && radius <= span * 4 + index.Cell; radius *= 2) {
            size_t n = ptindex_near(&index, aPts, aPts[i].X, aPts[i].Y, radius, &near, &cap);
            for (size_t k = 0; k < n; k++) {
                double d = hypot(aPts[near[k]].X - aPts[i].X, aPts[near[k]].Y - aPts[i].Y);
                if (d < best) {
                    best = d;
                    found = near[k];
                }
            }
        }
        free(near);
        aHeights[i] = aPts[i].Z - (best < DBL_MAX ? aPts[found].Z : low);
    }
    ptindex_free(&index);
    free(ground);
}

/* A least-squares plane z = a x + b y + c through the points: its slope and the RMS of the
 * vertical residuals. 0 when the points do not fix a plane. */
int lidar_plane(const LidarPt *aPts, const size_t *aIdx, size_t aNum, double *aSlopeDeg, double *aRms)
{
    double mx = 0, my = 0, mz = 0, sxx = 0, sxy = 0, syy = 0, sxz = 0, syz = 0;
    if (aNum < 3)
        return 0;
    for (size_t i = 0; i < aNum; i++) {
        mx += aPts[aIdx[i]].X / aNum;
        my += aPts[aIdx[i]].Y / aNum;
        mz += aPts[aIdx[i]].Z / aNum;
    }
    for (size_t i = 0; i < aNum; i++) {
        double x = aPts[aIdx[i]].X - mx, y = aPts[aIdx[i]].Y - my, z = aPts[aIdx[i]].Z - mz;
        sxx += x * x;
        sxy += x * y;
        syy += y * y;
        sxz += x * z;
        syz += y * z;
    }
    double det = sxx * syy - sxy * sxy;
    if (fabs(det) <= 1e-12 * fmax(1.0, sxx * syy))
        return 0;
    double a = (sxz * syy - syz * sxy) / det, b = (syz * sxx - sxz * sxy) / det, sum = 0;
    for (size_t i = 0; i < aNum; i++) {
        double r = aPts[aIdx[i]].Z - mz - a * (aPts[aIdx[i]].X - mx) - b * (aPts[aIdx[i]].Y - my);
        sum += r * r;
    }
    *aRms = sqrt(sum / aNum);
    *aSlopeDeg = atan(hypot(a, b)) * 180.0 / M_PI;
    return 1;
}

/* Groups the selected points into clusters of points linked within aLink (horizontally). */
size_t lidar_clusters(const LidarPt *aPts, size_t aNum, const size_t *aSel, size_t aNumSel, double aLink, int *aLabel)
{
    PtIndex index;
    size_t *stack = malloc(sizeof(size_t) * aNumSel + 1), *near = NULL, cap = 0, clusters = 0;
    for (size_t i = 0; i < aNum; i++)
        aLabel[i] = -1;
    for (size_t i = 0; i < aNumSel; i++)
        aLabel[aSel[i]] = -2;
    ptindex_build(&index, aPts, aSel, aNumSel, aLink);
    for (size_t i = 0; i < aNumSel; i++) {
        if (aLabel[aSel[i]] != -2)
            continue;
        size_t top = 0;
        aLabel[aSel[i]] = (int)clusters;
        stack[top++] = aSel[i];
        while (top > 0) {
            size_t at = stack[--top];
            size_t n = ptindex_near(&index, aPts, aPts[at].X, aPts[at].Y, aLink, &near, &cap);
            for (size_t k = 0; k < n; k++)
                if (aLabel[near[k]] == -2) {
                    aLabel[near[k]] = (int)clusters;
                    stack[top++] = near[k];
                }
        }
        clusters++;
    }
    free(near);
    free(stack);
    ptindex_free(&index);
    return clusters;
}
