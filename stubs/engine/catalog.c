/*
 * Stand-in for the native mapping engine (not the engine itself): map catalogs.
 *
 * A catalog is a layer holding a list of maps: files, loaded on first use (each load is heard by
 * the child-layer callback), or layers given to it (which stay the caller's). Its bounds are
 * those of its enabled maps; drawing it draws them. A catalog is saved as text that GM_LoadLayer
 * opens back as the same catalog (extension .gmc):
 *   GMCATALOG 1
 *   DESC <tab> description
 *   DISPLAY <tab> type <tab> value <tab> value2 <tab> hide bounds
 *   MAP <tab> file name <tab> disabled          (one per map that has a file)
 */
#include "gm.h"

#include <stdio.h>
#include <stdlib.h>
#include <string.h>

Layer *catalog_map(Layer *aCatalog, uint32_t aIndex)
{
    CatalogMap *m = &aCatalog->Maps[aIndex];
    if (m->Map != NULL && layer_get(m->Map) == NULL)
        m->Map = NULL;                  /* a given layer the caller has closed */
    if (m->Map == NULL && m->Filename != NULL) {
        Layer *layer = NULL;
        if (load_file(m->Filename, NULL, m->HasProj ? &m->Proj : NULL, LoadFlags_HideWarnings | LoadFlags_NoProjPrompt, &layer) != Error_None)
            return NULL;
        layer_hide(layer);
        notify_child_layer(layer, ChildLayerOp_Load, aCatalog);
        m->Map = layer;
        m->Owned = 1;
    }
    return m->Map;
}

#define GET_CATALOG(handle) Layer *cat = layer_get(handle); \
    if (cat == NULL || cat->Kind != KIND_CATALOG) return Error_InvalidLayer

static CatalogMap *add_map(Layer *aCatalog)
{
    aCatalog->Maps = gm_grow(aCatalog->Maps, aCatalog->NumMaps + 1, sizeof(CatalogMap));
    CatalogMap *m = &aCatalog->Maps[aCatalog->NumMaps++];
    memset(m, 0, sizeof(*m));
    return m;
}

EXPORT void *GM_MapCatalogCreate(const char *aDescription, const GM_Projection_t *aProj)
{
    if (aProj != NULL && proj_check(aProj) != Error_None)
        return NULL;
    Layer *cat = layer_new(KIND_CATALOG, NULL);
    cat->Desc = gm_strdup(aDescription ? aDescription : "Map Catalog");
    cat->TypeName = gm_strdup("Map Catalog");
    cat->Proj = aProj ? *aProj : gCurProj;
    return cat;
}

EXPORT GM_Error_t32 GM_MapCatalogAddFile(void *aCatalogLayer, const char *aFilename)
{
    GET_CATALOG(aCatalogLayer);
    FILE *file = aFilename ? fopen(aFilename, "r") : NULL;
    if (file == NULL)
        return Error_MissingFile;
    fclose(file);
    for (uint32_t i = 0; i < cat->NumMaps; i++)
        if (cat->Maps[i].Filename && strcmp(cat->Maps[i].Filename, aFilename) == 0)
            return Error_FileAlreadyInCatalog;
    add_map(cat)->Filename = gm_strdup(aFilename);
    return Error_None;
}

EXPORT GM_Error_t32 GM_MapCatalogAddLayer(void *aCatalogLayer, void *aMapLayer)
{
    GET_CATALOG(aCatalogLayer);
    Layer *map = layer_get(aMapLayer);
    if (map == NULL || map == cat)
        return Error_InvalidLayer;
    add_map(cat)->Map = map;
    return Error_None;
}

EXPORT GM_Error_t32 GM_MapCatalogRemoveMap(void *aCatalogLayer, uint32_t aMapIndex)
{
    GET_CATALOG(aCatalogLayer);
    if (aMapIndex >= cat->NumMaps)
        return Error_InvalidMapIndex;
    CatalogMap *m = &cat->Maps[aMapIndex];
    if (m->Owned && layer_get(m->Map))
        layer_close(m->Map);
    free(m->Filename);
    memmove(m, m + 1, (cat->NumMaps - aMapIndex - 1) * sizeof(CatalogMap));
    cat->NumMaps--;
    return Error_None;
}

EXPORT GM_Error_t32 GM_MapCatalogDisableMap(void *aCatalogLayer, uint32_t aMapIndex, uint8_t aDisable)
{
    GET_CATALOG(aCatalogLayer);
    if (aMapIndex >= cat->NumMaps)
        return Error_InvalidMapIndex;
    cat->Maps[aMapIndex].Disabled = aDisable != 0;
    return Error_None;
}

/* Moves aNumMapsToMove maps from aCurMapIndex so that the first of them lands at aNewMapIndex. */
EXPORT GM_Error_t32 GM_MapCatalogChangeMapOrder(void *aCatalogLayer, uint32_t aCurMapIndex, uint32_t aNewMapIndex,
                                                int32_t aNumMapsToMove, void *aReserved)
{
    (void)aReserved;
    GET_CATALOG(aCatalogLayer);
    uint32_t n = aNumMapsToMove > 0 ? (uint32_t)aNumMapsToMove : 1;
    if (aCurMapIndex + n > cat->NumMaps || aNewMapIndex + n > cat->NumMaps)
        return Error_InvalidMapIndex;
    CatalogMap *moved = malloc(n * sizeof(CatalogMap));
    memcpy(moved, &cat->Maps[aCurMapIndex], n * sizeof(CatalogMap));
    memmove(&cat->Maps[aCurMapIndex], &cat->Maps[aCurMapIndex + n], (cat->NumMaps - aCurMapIndex - n) * sizeof(CatalogMap));
    memmove(&cat->Maps[aNewMapIndex + n], &cat->Maps[aNewMapIndex], (cat->NumMaps - n - aNewMapIndex) * sizeof(CatalogMap));
    memcpy(&cat->Maps[aNewMapIndex], moved, n * sizeof(CatalogMap));
    free(moved);
    return Error_None;
}

typedef struct {
    uint32_t Size, NumMaps;
    uint8_t DisplayType, HideBounds;
    double DisplayValue, DisplayValue2;
} GM_MapCatalogInfo_t;
SIZE_CHECK(GM_MapCatalogInfo_t, 32);

EXPORT GM_Error_t32 GM_MapCatalogGetInfo(void *aCatalogLayer, GM_MapCatalogInfo_t *aCatalogInfo)
{
    GET_CATALOG(aCatalogLayer);
    if (aCatalogInfo == NULL || aCatalogInfo->Size != sizeof(GM_MapCatalogInfo_t))
        return Error_InvalidParam;
    aCatalogInfo->NumMaps = cat->NumMaps;
    aCatalogInfo->DisplayType = cat->DisplayType;
    aCatalogInfo->HideBounds = cat->HideBounds;
    aCatalogInfo->DisplayValue = cat->DisplayValue;
    aCatalogInfo->DisplayValue2 = cat->DisplayValue2;
    return Error_None;
}

/* Never NULL (the caller reads it unchecked): a map that is not there has an empty info. */
EXPORT const GM_LayerInfo_t *GM_MapCatalogGetMapInfo(void *aCatalogLayer, uint32_t aMapIndex)
{
    static GM_LayerInfo_t sEmpty;
    Layer *cat = layer_get(aCatalogLayer);
    Layer *map = (cat && cat->Kind == KIND_CATALOG && aMapIndex < cat->NumMaps) ? catalog_map(cat, aMapIndex) : NULL;
    const GM_LayerInfo_t *info = map ? GM_GetLayerInfo(map) : NULL;
    if (info && cat->Maps[aMapIndex].Disabled)
        map->Info.Enabled = 0;
    return info ? info : &sEmpty;
}

/* Display types run from MapCatalog_DisplayTypePercent (0) to MapCatalog_DisplayTypeScaleRange (3). */
EXPORT GM_Error_t32 GM_MapCatalogSetDisplayInfo(void *aCatalogLayer, uint8_t aDisplayType, double aDisplayValue,
                                                double aDisplayValue2, uint8_t aHideBounds)
{
    GET_CATALOG(aCatalogLayer);
    if (aDisplayType > 3)
        return Error_InvalidParam;
    cat->DisplayType = aDisplayType;
    cat->DisplayValue = aDisplayValue;
    cat->DisplayValue2 = aDisplayValue2;
    cat->HideBounds = aHideBounds != 0;
    return Error_None;
}

/* MapCatalog_SetMapProjection (0) gives the map its projection; NULL gives it back its own. */
EXPORT GM_Error_t32 GM_MapCatalogSetMapOption(void *aCatalogLayer, uint32_t aMapIndex, uint8_t aMapOpt, const GM_Projection_t *aMapProj)
{
    GET_CATALOG(aCatalogLayer);
    if (aMapIndex >= cat->NumMaps)
        return Error_InvalidMapIndex;
    if (aMapOpt != 0 || (aMapProj && proj_check(aMapProj) != Error_None))
        return Error_InvalidParam;
    CatalogMap *m = &cat->Maps[aMapIndex];
    m->HasProj = aMapProj != NULL;
    if (aMapProj)
        m->Proj = *aMapProj;
    if (m->Owned && layer_get(m->Map)) {
        layer_close(m->Map);
        m->Map = NULL;                  /* loaded again with the projection */
    } else if (m->Map && aMapProj) {
        m->Map->Proj = *aMapProj;
    }
    return Error_None;
}

static void put_escaped(FILE *aFile, const char *aText)
{
    for (const char *p = aText ? aText : ""; *p; p++)
        fputc(*p == '\t' || *p == '\n' ? ' ' : *p, aFile);
}

EXPORT GM_Error_t32 GM_MapCatalogSave(void *aCatalogLayer, const char *aFilename)
{
    GET_CATALOG(aCatalogLayer);
    FILE *file = aFilename ? fopen(aFilename, "w") : NULL;
    if (file == NULL)
        return Error_ExportError;
    fprintf(file, "GMCATALOG 1\nDESC\t");
    put_escaped(file, cat->Desc);
    fprintf(file, "\nDISPLAY\t%u\t%.17g\t%.17g\t%u\n", cat->DisplayType, cat->DisplayValue, cat->DisplayValue2, cat->HideBounds);
    for (uint32_t i = 0; i < cat->NumMaps; i++) {
        const char *name = cat->Maps[i].Filename ? cat->Maps[i].Filename
                         : (cat->Maps[i].Map && layer_get(cat->Maps[i].Map)) ? cat->Maps[i].Map->Filename : NULL;
        char *full = name ? realpath(name, NULL) : NULL;
        if (full)
            fprintf(file, "MAP\t%s\t%d\n", full, cat->Maps[i].Disabled);
        free(full);
    }
    return fclose(file) == 0 ? Error_None : Error_ExportError;
}

/* Reads a saved catalog (load.c hands .gmc files here). */
GM_Error_t32 catalog_load(const char *aFilename, Layer **aLayer)
{
    char line[4400];
    FILE *file = fopen(aFilename, "r");
    if (file == NULL)
        return Error_LoadError;
    if (fgets(line, sizeof(line), file) == NULL || strncmp(line, "GMCATALOG", 9) != 0) {
        fclose(file);
        return Error_InvalidFormat;
    }
    Layer *cat = GM_MapCatalogCreate(NULL, NULL);
    free(cat->Filename);
    cat->Filename = gm_strdup(aFilename);
    while (fgets(line, sizeof(line), file)) {
        line[strcspn(line, "\r\n")] = '\0';
        char *save = NULL, *key = strtok_r(line, "\t", &save), *a = strtok_r(NULL, "\t", &save);
        if (key && a && strcmp(key, "DESC") == 0) {
            free(cat->Desc);
            cat->Desc = gm_strdup(a);
        } else if (key && a && strcmp(key, "DISPLAY") == 0) {
            char *b = strtok_r(NULL, "\t", &save), *c = strtok_r(NULL, "\t", &save), *d = strtok_r(NULL, "\t", &save);
            GM_MapCatalogSetDisplayInfo(cat, (uint8_t)atoi(a), b ? atof(b) : 0, c ? atof(c) : 0, (uint8_t)(d ? atoi(d) : 0));
        } else if (key && a && strcmp(key, "MAP") == 0) {
            char *disabled = strtok_r(NULL, "\t", &save);
            CatalogMap *m = add_map(cat);
            m->Filename = gm_strdup(a);
            m->Disabled = disabled && atoi(disabled);
        }
    }
    fclose(file);
    *aLayer = cat;
    return Error_None;
}
