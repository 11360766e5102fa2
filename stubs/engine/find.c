/*
 * Stand-in for the native mapping engine (not the engine itself): finding features near a pixel
 * or in an area, the nearest address, and layers made from what was found.
 *
 * Near a pixel: distances are measured in pixels of the given view (a point to its position, a
 * line to its nearest segment, an area 0 inside it and else to its edge), nearest first.
 * In an area: points inside it, and lines and areas that have a vertex inside it, cross its edge
 * or hold it. An empty layer list means all loaded layers. An address is the ADDRESS attribute
 * of the nearest feature (by its nearest vertex) that has one.
 */
#include "gm.h"

#include <float.h>
#include <math.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

enum { FindFlags_FindAreas = 1, FindFlags_FindLines = 2, FindFlags_FindPoints = 4, FindFlags_FindLidar = 0x40 };

static void **layer_list(void **aLayerList, uint32_t *aLayerCount)
{
    return (aLayerList == NULL || *aLayerCount == 0) ? GM_GetLoadedLayerList(aLayerCount) : aLayerList;
}

static int wants(uint32_t aFlags, int aType)
{
    static const uint32_t kFlag[] = { FindFlags_FindAreas, FindFlags_FindLines, FindFlags_FindPoints };
    if ((aFlags & (FindFlags_FindAreas | FindFlags_FindLines | FindFlags_FindPoints | FindFlags_FindLidar)) == 0)
        return aType < FT_COUNT;
    return aType == FT_LIDAR ? (aFlags & FindFlags_FindLidar) != 0 : (aFlags & kFlag[aType]) != 0;
}

static double segment_distance(double aX, double aY, GM_Point_t aA, GM_Point_t aB)
{
    double dx = aB.X - aA.X, dy = aB.Y - aA.Y, len2 = dx * dx + dy * dy;
    double t = len2 > 0 ? ((aX - aA.X) * dx + (aY - aA.Y) * dy) / len2 : 0;
    t = t < 0 ? 0 : t > 1 ? 1 : t;
    return hypot(aX - (aA.X + t * dx), aY - (aA.Y + t * dy));
}

/* The ring's vertices in pixels of the view (malloc'd). */
static GM_Point_t *ring_pixels(const View *aView, const Layer *aLayer, const Ring *aRing)
{
    GM_Point_t *out = gm_grow(NULL, (size_t)aRing->NumPoints, sizeof(GM_Point_t));
    for (int i = 0; i < aRing->NumPoints; i++) {
        double x = aRing->Points[i].X, y = aRing->Points[i].Y;
        proj_convert(&aLayer->Proj, &gCurProj, &x, &y);
        view_to_pixel(aView, x, y, &out[i].X, &out[i].Y);
    }
    return out;
}

static double ring_distance(const GM_Point_t *aPixels, int aCount, int aClosed, double aX, double aY)
{
    double best = aCount == 1 ? hypot(aX - aPixels[0].X, aY - aPixels[0].Y) : DBL_MAX;
    for (int i = 0; i + 1 < aCount + (aClosed ? 1 : 0); i++)
        best = fmin(best, segment_distance(aX, aY, aPixels[i], aPixels[(i + 1) % aCount]));
    return best;
}

static double feature_distance(const View *aView, const Layer *aLayer, int aType, const Feature *aFeature, double aX, double aY)
{
    GM_Point_t *outer = ring_pixels(aView, aLayer, &aFeature->Outer);
    double best = ring_distance(outer, aFeature->Outer.NumPoints, aType == FT_AREA, aX, aY);
    int inside = aType == FT_AREA && point_in_ring(outer, aFeature->Outer.NumPoints, aX, aY);
    free(outer);
    for (int h = 0; aType == FT_AREA && h < aFeature->NumHoles; h++) {
        if (aFeature->Holes[h].Deleted)
            continue;
        GM_Point_t *hole = ring_pixels(aView, aLayer, &aFeature->Holes[h]);
        best = fmin(best, ring_distance(hole, aFeature->Holes[h].NumPoints, 1, aX, aY));
        inside = inside && !point_in_ring(hole, aFeature->Holes[h].NumPoints, aX, aY);
        free(hole);
    }
    return inside ? 0 : best;
}

typedef struct { GM_FoundFeature_t Found; double Distance; } Candidate;

static int by_distance(const void *aA, const void *aB)
{
    double a = ((const Candidate *)aA)->Distance, b = ((const Candidate *)aB)->Distance;
    return (a > b) - (a < b);
}

EXPORT GM_Error_t32 GM_FindNearestFeatures(const GM_Point_t *aPixelSearchPt, void **aLayerList, uint32_t aLayerCount,
                                           uint32_t aFindFlags, const GM_Rectangle_t *aWorldBounds,
                                           const GM_PixelRect_t *aPixelRect, GM_FoundFeature_t *aNearestFeatures,
                                           uint32_t aMaxFeatures, uint32_t *aFoundFeatureCnt, uint32_t aMaxDistPixels)
{
    View view;
    Candidate *found = NULL;
    size_t count = 0;
    *aFoundFeatureCnt = 0;
    if (aPixelSearchPt == NULL || (aNearestFeatures == NULL && aMaxFeatures > 0))
        return Error_InvalidParam;
    if (!view_make(aWorldBounds, aPixelRect, 0, &view))
        return Error_InvalidParam;
    void **layers = layer_list(aLayerList, &aLayerCount);
    for (uint32_t l = 0; l < aLayerCount; l++) {
        Layer *layer = layer_get(layers[l]);
        if (layer == NULL)
            return Error_InvalidLayer;
        for (int t = 0; t < FT_COUNT; t++)
            for (int i = 0; wants(aFindFlags, t) && i < layer->NumFeat[t]; i++) {
                if (layer->Feat[t][i].Deleted || !class_enabled(t, layer->Feat[t][i].Class))
                    continue;
                double d = feature_distance(&view, layer, t, &layer->Feat[t][i], aPixelSearchPt->X, aPixelSearchPt->Y);
                if (d > aMaxDistPixels)
                    continue;
                found = gm_grow(found, count + 1, sizeof(Candidate));
                found[count++] = (Candidate){ { layer, (uint8_t)t, (uint32_t)i, (uint32_t)lround(d) }, d };
            }
        for (uint64_t i = 0; wants(aFindFlags, FT_LIDAR) && i < layer->NumLidar; i++) {
            Ring ring = { 1, &layer->Lidar[i].Pos, NULL, 0 };
            GM_Point_t *px = ring_pixels(&view, layer, &ring);
            double d = hypot(px->X - aPixelSearchPt->X, px->Y - aPixelSearchPt->Y);
            free(px);
            if (d > aMaxDistPixels)
                continue;
            found = gm_grow(found, count + 1, sizeof(Candidate));
            found[count++] = (Candidate){ { layer, FT_LIDAR, (uint32_t)i, (uint32_t)lround(d) }, d };
        }
    }
    qsort(found, count, sizeof(Candidate), by_distance);
    for (size_t i = 0; i < count && i < aMaxFeatures; i++)
        aNearestFeatures[(*aFoundFeatureCnt)++] = found[i].Found;
    free(found);
    return Error_None;
}

/* ---- in an area ---- */

static int segments_cross(GM_Point_t aA, GM_Point_t aB, GM_Point_t aC, GM_Point_t aD)
{
    double d1 = (aD.X - aC.X) * (aA.Y - aC.Y) - (aD.Y - aC.Y) * (aA.X - aC.X);
    double d2 = (aD.X - aC.X) * (aB.Y - aC.Y) - (aD.Y - aC.Y) * (aB.X - aC.X);
    double d3 = (aB.X - aA.X) * (aC.Y - aA.Y) - (aB.Y - aA.Y) * (aC.X - aA.X);
    double d4 = (aB.X - aA.X) * (aD.Y - aA.Y) - (aB.Y - aA.Y) * (aD.X - aA.X);
    return ((d1 > 0) != (d2 > 0)) && ((d3 > 0) != (d4 > 0));
}

/* Whether a ring (closed when aClosed) meets the search area aArea (closed). */
static int ring_meets(const GM_Point_t *aRing, int aCount, int aClosed, const GM_Point_t *aArea, int aAreaCount)
{
    for (int i = 0; i < aCount; i++)
        if (point_in_ring(aArea, aAreaCount, aRing[i].X, aRing[i].Y))
            return 1;
    for (int i = 0; i + 1 < aCount + (aClosed ? 1 : 0); i++)
        for (int j = 0; j < aAreaCount; j++)
            if (segments_cross(aRing[i], aRing[(i + 1) % aCount], aArea[j], aArea[(j + 1) % aAreaCount]))
                return 1;
    return aClosed && aAreaCount > 0 && point_in_ring(aRing, aCount, aArea[0].X, aArea[0].Y);
}

EXPORT GM_Error_t32 GM_FindFeaturesInArea(void **aLayerList, uint32_t aLayerCount, uint32_t aFindFlags,
                                          const GM_AreaFeature_t *aAreaToSearch, const GM_Projection_t *aAreaProj,
                                          GM_FoundFeatureResults_t *aResults, void *aReserved)
{
    (void)aReserved;
    aResults->FeatureList = NULL;
    aResults->FeatureCount = 0;
    if (aAreaToSearch == NULL || aAreaToSearch->NumPoints < 3 || aAreaToSearch->PointList == NULL)
        return Error_InvalidParam;
    void **layers = layer_list(aLayerList, &aLayerCount);
    int n = (int)aAreaToSearch->NumPoints;
    GM_Point_t *area = gm_grow(NULL, (size_t)n, sizeof(GM_Point_t));
    for (uint32_t l = 0; l < aLayerCount; l++) {
        Layer *layer = layer_get(layers[l]);
        GM_Error_t32 err = layer ? Error_None : Error_InvalidLayer;
        for (int i = 0; err == Error_None && i < n; i++) {
            area[i] = aAreaToSearch->PointList[i];
            err = proj_convert(aAreaProj, &layer->Proj, &area[i].X, &area[i].Y);
        }
        if (err != Error_None) {
            free(area);
            free(aResults->FeatureList);
            aResults->FeatureList = NULL;
            aResults->FeatureCount = 0;
            return err;
        }
        for (int t = 0; t < FT_COUNT; t++)
            for (int i = 0; wants(aFindFlags, t) && i < layer->NumFeat[t]; i++) {
                Feature *f = &layer->Feat[t][i];
                if (f->Deleted || !class_enabled(t, f->Class) || !ring_meets(f->Outer.Points, f->Outer.NumPoints, t == FT_AREA, area, n))
                    continue;
                aResults->FeatureList = gm_grow(aResults->FeatureList, aResults->FeatureCount + 1, sizeof(GM_FoundFeature_t));
                aResults->FeatureList[aResults->FeatureCount++] = (GM_FoundFeature_t){ layer, (uint8_t)t, (uint32_t)i, 0 };
            }
        for (uint64_t i = 0; wants(aFindFlags, FT_LIDAR) && i < layer->NumLidar; i++) {
            if (!point_in_ring(area, n, layer->Lidar[i].Pos.X, layer->Lidar[i].Pos.Y))
                continue;
            aResults->FeatureList = gm_grow(aResults->FeatureList, aResults->FeatureCount + 1, sizeof(GM_FoundFeature_t));
            aResults->FeatureList[aResults->FeatureCount++] = (GM_FoundFeature_t){ layer, FT_LIDAR, (uint32_t)i, 0 };
        }
    }
    free(area);
    return Error_None;
}

EXPORT GM_Error_t32 GM_FreeFeatureResultList(GM_FoundFeatureResults_t *aResultList)
{
    if (aResultList == NULL)
        return Error_InvalidParam;
    free(aResultList->FeatureList);
    aResultList->FeatureList = NULL;
    aResultList->FeatureCount = 0;
    return Error_None;
}

/* A new vector layer holding copies of the found features, moved into the given projection. */
EXPORT void *GM_CreateVectorLayerFromFindResults(const char *aDescription, const GM_Projection_t *aProj,
                                                 const GM_FoundFeatureResults_t *aResultList)
{
    if (aResultList == NULL || (aResultList->FeatureList == NULL && aResultList->FeatureCount > 0))
        return NULL;
    Layer *out = GM_CreateCustomVectorLayer(aDescription, aProj);
    for (uint64_t k = 0; out && k < aResultList->FeatureCount; k++) {
        const GM_FoundFeature_t *hit = &aResultList->FeatureList[k];
        Layer *from = layer_get(hit->Layer);
        Feature *src = layer_feature(from, hit->FeatureClassType, hit->FeatureIndex);
        if (src == NULL)
            continue;
        int t = hit->FeatureClassType;
        Feature *f = layer_add_feature(out, t);
        f->Name = gm_strdup(src->Name);
        f->Desc = gm_strdup(src->Desc);
        f->Class = src->Class;
        f->Attrs = gm_grow(NULL, (size_t)src->NumAttrs, sizeof(GM_AttrValue_t));
        for (int i = 0; i < src->NumAttrs; i++) {
            f->Attrs[i].Name = gm_strdup(src->Attrs[i].Name);
            f->Attrs[i].Val = gm_strdup(src->Attrs[i].Val);
        }
        f->NumAttrs = src->NumAttrs;
        style_copy(t, &f->Style, &src->Style);
        f->Holes = calloc((size_t)src->NumHoles + 1, sizeof(Ring));
        f->NumHoles = src->NumHoles;
        for (int r = -1; r < src->NumHoles; r++) {
            const Ring *in = r < 0 ? &src->Outer : &src->Holes[r];
            Ring *ring = r < 0 ? &f->Outer : &f->Holes[r];
            ring->Points = gm_grow(NULL, (size_t)in->NumPoints, sizeof(GM_Point_t));
            ring->NumPoints = in->NumPoints;
            ring->Deleted = in->Deleted;
            for (int p = 0; p < in->NumPoints; p++) {
                ring->Points[p] = in->Points[p];
                proj_convert(&from->Proj, aProj, &ring->Points[p].X, &ring->Points[p].Y);
            }
            if (in->Elevs) {
                ring->Elevs = malloc(sizeof(float) * (size_t)in->NumPoints);
                memcpy(ring->Elevs, in->Elevs, sizeof(float) * (size_t)in->NumPoints);
            }
        }
    }
    return out;
}

/* ---- nearest address ---- */

static const char *address_of(const Feature *aFeature)
{
    for (int i = 0; i < aFeature->NumAttrs; i++)
        if (strcasecmp(aFeature->Attrs[i].Name, "ADDRESS") == 0 && aFeature->Attrs[i].Val[0])
            return aFeature->Attrs[i].Val;
    return NULL;
}

EXPORT GM_Error_t32 GM_FindNearestAddress(const GM_Point_t *aSearchPt, void **aLayerList, uint32_t aLayerCount,
                                          char *aAddressStr, uint32_t aMaxAddressLen, double aMaxDistMeters, void *aReserved)
{
    double sx, sy, best = DBL_MAX;
    const char *address = NULL;
    (void)aReserved;
    if (aSearchPt == NULL || aAddressStr == NULL || aMaxAddressLen == 0)
        return Error_InvalidParam;
    aAddressStr[0] = '\0';
    sx = aSearchPt->X;
    sy = aSearchPt->Y;
    GM_Error_t32 err = proj_convert(&gCurProj, NULL, &sx, &sy);
    if (err != Error_None)
        return err;
    void **layers = layer_list(aLayerList, &aLayerCount);
    for (uint32_t l = 0; l < aLayerCount; l++) {
        Layer *layer = layer_get(layers[l]);
        if (layer == NULL)
            return Error_InvalidLayer;
        for (int t = 0; t < FT_COUNT; t++)
            for (int i = 0; i < layer->NumFeat[t]; i++) {
                const Feature *f = &layer->Feat[t][i];
                const char *text = f->Deleted ? NULL : address_of(f);
                for (int p = 0; text && p < f->Outer.NumPoints; p++) {
                    double x = f->Outer.Points[p].X, y = f->Outer.Points[p].Y, d;
                    if (proj_convert(&layer->Proj, NULL, &x, &y) != Error_None || GM_CalcDistance(sx, sy, x, y, 1, &d) != Error_None)
                        continue;
                    if (d < best) {
                        best = d;
                        address = text;
                    }
                }
            }
    }
    if (address == NULL)
        return Error_NotSupported;
    if (aMaxDistMeters > 0 && best > aMaxDistMeters)
        return Error_NothingFound;
    strncat(aAddressStr, address, aMaxAddressLen - 1);
    return Error_None;
}
