/*
 * Stand-in for the native mapping engine (not the engine itself): spatial operations, handed to
 * GEOS through its C API.
 *
 * The features of a layer (as the feature-type filter says) become GEOS geometries in the first
 * layer's projection. Overlays combine the union of each layer's features; predicates keep the
 * features of the first layer for which every predicate asked holds against some feature of the
 * second; transforms make one shape per feature, per group (GroupingPartition: by the value of
 * the attribute named in the string, else by feature class) or for all features (GroupingAll);
 * a dissolve merges what touches or overlaps within a group. Results go to a new layer named as
 * asked (loaded, so it is listed), to the result features, or to the selection. Distances are in
 * their unit (metres, feet...; unknown: the layer's units), taken at the layer's middle for
 * geographic layers. An invalid shape is repaired when asked, else reported through the log
 * callback and halts, is skipped or is used as it is, as the error handling says.
 *
 * GM_RunSpatialScript runs lines of the plain form (layers named by their description):
 *   UNION|INTERSECTION|DIFFERENCE|SYMDIFF <tab> layer1 <tab> layer2 <tab> result
 *   BUFFER <tab> layer <tab> metres <tab> result
 *   DISSOLVE <tab> layer <tab> result
 */
#include "gm.h"

#include <geos_c.h>
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef void (*LogFunc)(const char *aMessage);

typedef struct {
    uint8_t FeatureTypes1, FeatureTypes2, PredicateResultTarget;
    const char *ResultLayerName;
    GM_FoundFeatureResults_t ResultFeatures;
    void *ResultLayer;
    uint8_t ResultFeatureTypes, ResultLayerIsTemp, ErrorHandling, AttemptRepair;
    LogFunc LogCallback;
} GM_SpatialOps_Params_t;
SIZE_CHECK(GM_SpatialOps_Params_t, 56);

typedef struct { double Distance; int16_t Units; } GM_Distance_t;
SIZE_CHECK(GM_Distance_t, 16);

enum { FilterAreas = 1, FilterLines = 2, FilterPoints = 4, FilterOnlySelected = 16 };
enum { Target_NewSelection, Target_AddToSelection, Target_RemoveFromSelection, Target_NewLayer, Target_ReturnFeatures, Target_Invert };
enum { OnErrorHalt, OnErrorSkip, OnErrorIgnore };
enum { GroupingNone, GroupingPartition, GroupingAll };
enum { Transform_MBR = 1, Transform_Center, Transform_ConvexHull, Transform_ConcaveHull, Transform_Buffer, Transform_Centroid,
       Transform_Circle };

static GEOSContextHandle_t sGeos;
static GM_FoundFeature_t *sSelection;
static size_t sNumSelection;

static const uint8_t kFilterOf[FT_COUNT] = { FilterAreas, FilterLines, FilterPoints };

static GEOSContextHandle_t geos(void)
{
    if (sGeos == NULL)
        sGeos = GEOS_init_r();
    return sGeos;
}

/* ---- features to and from GEOS ---- */

static GEOSCoordSequence *sequence(const Ring *aRing, const GM_Projection_t *aFrom, const GM_Projection_t *aTo, int aClose)
{
    int n = aRing->NumPoints, close = aClose && n > 0
        && (aRing->Points[0].X != aRing->Points[n - 1].X || aRing->Points[0].Y != aRing->Points[n - 1].Y);
    GEOSCoordSequence *seq = GEOSCoordSeq_create_r(geos(), (unsigned)(n + close), 2);
    for (int i = 0; i < n + close; i++) {
        double x = aRing->Points[i % n].X, y = aRing->Points[i % n].Y;
        proj_convert(aFrom, aTo, &x, &y);
        GEOSCoordSeq_setXY_r(geos(), seq, (unsigned)i, x, y);
    }
    return seq;
}

static GEOSGeometry *to_geos(const Layer *aLayer, int aType, const Feature *aFeature, const GM_Projection_t *aTo)
{
    if (aType == FT_POINT)
        return GEOSGeom_createPoint_r(geos(), sequence(&aFeature->Outer, &aLayer->Proj, aTo, 0));
    if (aType == FT_LINE)
        return aFeature->Outer.NumPoints < 2 ? NULL : GEOSGeom_createLineString_r(geos(), sequence(&aFeature->Outer, &aLayer->Proj, aTo, 0));
    if (aFeature->Outer.NumPoints < 3)
        return NULL;
    GEOSGeometry **holes = malloc(sizeof(GEOSGeometry *) * (size_t)(aFeature->NumHoles + 1));
    unsigned n = 0;
    for (int h = 0; h < aFeature->NumHoles; h++)
        if (!aFeature->Holes[h].Deleted && aFeature->Holes[h].NumPoints >= 3)
            holes[n++] = GEOSGeom_createLinearRing_r(geos(), sequence(&aFeature->Holes[h], &aLayer->Proj, aTo, 1));
    GEOSGeometry *shell = GEOSGeom_createLinearRing_r(geos(), sequence(&aFeature->Outer, &aLayer->Proj, aTo, 1));
    GEOSGeometry *poly = GEOSGeom_createPolygon_r(geos(), shell, holes, n);
    free(holes);
    return poly;
}

static void ring_from(Ring *aRing, const GEOSGeometry *aLine, int aDropLast)
{
    const GEOSCoordSequence *seq = GEOSGeom_getCoordSeq_r(geos(), aLine);
    unsigned n = 0;
    GEOSCoordSeq_getSize_r(geos(), seq, &n);
    if (aDropLast && n > 0)
        n--;
    aRing->NumPoints = (int)n;
    aRing->Points = gm_grow(NULL, n, sizeof(GM_Point_t));
    for (unsigned i = 0; i < n; i++)
        GEOSCoordSeq_getXY_r(geos(), seq, i, &aRing->Points[i].X, &aRing->Points[i].Y);
}

static Feature *new_shape(Layer *aOut, int aType)
{
    Feature *f = layer_add_feature(aOut, aType);
    Style style;
    class_style(aType, 0, &style);
    style_copy(aType, &f->Style, &style);
    return f;
}

/* Adds each part of a geometry to the layer as a feature of its type (filtered by aTypes). */
static void add_geometry(Layer *aOut, const GEOSGeometry *aGeom, uint8_t aTypes)
{
    int type = GEOSGeomTypeId_r(geos(), aGeom);
    if (GEOSisEmpty_r(geos(), aGeom))
        return;
    if (type == GEOS_MULTIPOINT || type == GEOS_MULTILINESTRING || type == GEOS_MULTIPOLYGON || type == GEOS_GEOMETRYCOLLECTION) {
        for (int i = 0; i < GEOSGetNumGeometries_r(geos(), aGeom); i++)
            add_geometry(aOut, GEOSGetGeometryN_r(geos(), aGeom, i), aTypes);
    } else if (type == GEOS_POINT && (aTypes & FilterPoints)) {
        ring_from(&new_shape(aOut, FT_POINT)->Outer, aGeom, 0);
    } else if ((type == GEOS_LINESTRING || type == GEOS_LINEARRING) && (aTypes & FilterLines)) {
        ring_from(&new_shape(aOut, FT_LINE)->Outer, aGeom, 0);
    } else if (type == GEOS_POLYGON && (aTypes & FilterAreas)) {
        Feature *f = new_shape(aOut, FT_AREA);
        ring_from(&f->Outer, GEOSGetExteriorRing_r(geos(), aGeom), 1);
        f->NumHoles = GEOSGetNumInteriorRings_r(geos(), aGeom);
        f->Holes = calloc((size_t)f->NumHoles + 1, sizeof(Ring));
        for (int h = 0; h < f->NumHoles; h++)
            ring_from(&f->Holes[h], GEOSGetInteriorRingN_r(geos(), aGeom, h), 1);
    }
}

/* A feature's valid geometry; NULL to skip it; sets *aHalt when the error handling halts. */
static GEOSGeometry *checked(const Layer *aLayer, int aType, int aIndex, const GM_SpatialOps_Params_t *aParams,
                             const GM_Projection_t *aTo, int *aHalt)
{
    GEOSGeometry *g = to_geos(aLayer, aType, &aLayer->Feat[aType][aIndex], aTo);
    if (g == NULL || GEOSisValid_r(geos(), g) == 1)
        return g;
    if (aParams && aParams->AttemptRepair) {
        GEOSGeometry *fixed = GEOSMakeValid_r(geos(), g);
        GEOSGeom_destroy_r(geos(), g);
        return fixed;
    }
    char *reason = GEOSisValidReason_r(geos(), g), message[512];
    snprintf(message, sizeof(message), "Feature %d of layer %s is not valid: %s", aIndex, aLayer->Desc ? aLayer->Desc : "", reason);
    GEOSFree_r(geos(), reason);
    if (aParams && aParams->LogCallback)
        aParams->LogCallback(message);
    else
        notify_message(message);
    int handling = aParams ? aParams->ErrorHandling : OnErrorHalt;
    if (handling == OnErrorIgnore)
        return g;
    GEOSGeom_destroy_r(geos(), g);
    *aHalt |= handling == OnErrorHalt;
    return NULL;
}

/* Where the feature stands in the selection; sNumSelection when it is not selected. */
static size_t find_selected(const void *aLayer, int aType, uint32_t aIndex)
{
    size_t at = 0;
    while (at < sNumSelection && !(sSelection[at].Layer == aLayer && sSelection[at].FeatureClassType == aType
                                   && sSelection[at].FeatureIndex == aIndex))
        at++;
    return at;
}

static int wanted(const Layer *aLayer, int aType, int aIndex, uint8_t aTypes)
{
    const Feature *f = &aLayer->Feat[aType][aIndex];
    return (aTypes & kFilterOf[aType]) && !f->Deleted
        && (!(aTypes & FilterOnlySelected) || find_selected(aLayer, aType, (uint32_t)aIndex) < sNumSelection);
}

/* The union of a layer's features (filtered), in aTo; NULL when there are none. */
static GEOSGeometry *layer_union(const Layer *aLayer, uint8_t aTypes, const GM_SpatialOps_Params_t *aParams,
                                 const GM_Projection_t *aTo, int *aHalt)
{
    GEOSGeometry **parts = NULL;
    unsigned n = 0;
    for (int t = 0; t < FT_COUNT; t++)
        for (int i = 0; !*aHalt && i < aLayer->NumFeat[t]; i++) {
            GEOSGeometry *g = wanted(aLayer, t, i, aTypes) ? checked(aLayer, t, i, aParams, aTo, aHalt) : NULL;
            if (g) {
                parts = gm_grow(parts, n + 1, sizeof(GEOSGeometry *));
                parts[n++] = g;
            }
        }
    if (n == 0 || *aHalt) {
        for (unsigned i = 0; i < n; i++)
            GEOSGeom_destroy_r(geos(), parts[i]);
        free(parts);
        return NULL;
    }
    GEOSGeometry *all = GEOSGeom_createCollection_r(geos(), GEOS_GEOMETRYCOLLECTION, parts, n);
    GEOSGeometry *u = GEOSUnaryUnion_r(geos(), all);
    GEOSGeom_destroy_r(geos(), all);
    free(parts);
    return u;
}

static GM_Error_t32 result_layer(GM_SpatialOps_Params_t *aParams, const GM_Projection_t *aProj, Layer **aOut)
{
    if (aParams->ResultLayerName == NULL || aParams->ResultLayerName[0] == '\0')
        return Error_InvalidLayerName;
    *aOut = GM_CreateCustomVectorLayer(aParams->ResultLayerName, aProj);
    aParams->ResultLayer = *aOut;
    return *aOut ? Error_None : Error_Projection;
}

/* ---- spatial operation entry points ---- */

EXPORT void GM_SpatialOpsParameterInit(GM_SpatialOps_Params_t *aParams)
{
    memset(aParams, 0, sizeof(*aParams));
    aParams->FeatureTypes1 = aParams->FeatureTypes2 = aParams->ResultFeatureTypes = FilterAreas | FilterLines | FilterPoints;
    aParams->PredicateResultTarget = Target_ReturnFeatures;
    aParams->ErrorHandling = OnErrorHalt;
}

EXPORT void GM_DistanceInit(GM_Distance_t *aParams)
{
    aParams->Distance = 0;
    aParams->Units = PRJ_UNIT_METERS;
}

static GM_Error_t32 overlay(int aOperation, void *aLayer1, void *aLayer2, GM_SpatialOps_Params_t *aParams)
{
    Layer *a = layer_get(aLayer1), *b = aLayer2 ? layer_get(aLayer2) : NULL, *out;
    int halt = 0;
    if (a == NULL || (aLayer2 && b == NULL))
        return Error_InvalidLayer;
    if (aParams == NULL || aOperation > 3)
        return Error_InvalidParam;
    GEOSGeometry *ga = layer_union(a, aParams->FeatureTypes1, aParams, &a->Proj, &halt);
    GEOSGeometry *gb = b ? layer_union(b, aParams->FeatureTypes2, aParams, &a->Proj, &halt) : NULL;
    GEOSGeometry *r = NULL;
    GM_Error_t32 err = halt ? Error_SpatialOperationsError : Error_None;
    if (err == Error_None && b == NULL)
        r = ga ? GEOSGeom_clone_r(geos(), ga) : NULL;
    else if (err == Error_None && ga && gb)
        r = aOperation == 0 ? GEOSIntersection_r(geos(), ga, gb) : aOperation == 1 ? GEOSUnion_r(geos(), ga, gb)
          : aOperation == 2 ? GEOSDifference_r(geos(), ga, gb) : GEOSSymDifference_r(geos(), ga, gb);
    else if (err == Error_None)
        r = (ga && aOperation != 0) ? GEOSGeom_clone_r(geos(), ga) : (gb && (aOperation == 1 || aOperation == 3)) ? GEOSGeom_clone_r(geos(), gb) : NULL;
    if (err == Error_None && r == NULL)
        err = Error_NothingFound;
    if (err == Error_None)
        err = result_layer(aParams, &a->Proj, &out);
    if (err == Error_None)
        add_geometry(out, r, aParams->ResultFeatureTypes);
    if (ga) GEOSGeom_destroy_r(geos(), ga);
    if (gb) GEOSGeom_destroy_r(geos(), gb);
    if (r) GEOSGeom_destroy_r(geos(), r);
    return err;
}

EXPORT GM_Error_t32 GM_SpatialOperation(uint8_t aOperation, void *aLayer1, void *aLayer2, GM_SpatialOps_Params_t *aParams)
{
    return aLayer2 ? overlay(aOperation, aLayer1, aLayer2, aParams) : Error_InvalidLayer;
}

EXPORT GM_Error_t32 GM_SpatialIntersection(void *aLayer1, void *aLayer2, GM_SpatialOps_Params_t *aParams)
{
    return GM_SpatialOperation(0, aLayer1, aLayer2, aParams);
}

EXPORT GM_Error_t32 GM_SpatialUnion(void *aLayer1, void *aLayer2, GM_SpatialOps_Params_t *aParams)
{
    return GM_SpatialOperation(1, aLayer1, aLayer2, aParams);
}

EXPORT GM_Error_t32 GM_SpatialDifference(void *aLayer1, void *aLayer2, GM_SpatialOps_Params_t *aParams)
{
    return GM_SpatialOperation(2, aLayer1, aLayer2, aParams);
}

EXPORT GM_Error_t32 GM_SpatialSymmetricDifference(void *aLayer1, void *aLayer2, GM_SpatialOps_Params_t *aParams)
{
    return GM_SpatialOperation(3, aLayer1, aLayer2, aParams);
}

EXPORT GM_Error_t32 GM_SpatialUnionSingle(void *aLayer, GM_SpatialOps_Params_t *aParams)
{
    return overlay(1, aLayer, NULL, aParams);
}

/* ---- predicates ---- */

enum { Pred_Intersects = 1, Pred_Overlaps = 2, Pred_Touches = 4, Pred_Contains = 8, Pred_Equals = 16, Pred_Within = 32,
       Pred_Disjoint = 64 };

static int holds(uint16_t aPredicates, const char *aPattern, const GEOSGeometry *aA, const GEOSGeometry *aB)
{
    GEOSContextHandle_t h = geos();
    if (aPattern)
        return GEOSRelatePattern_r(h, aA, aB, aPattern) == 1;
    return (!(aPredicates & Pred_Intersects) || GEOSIntersects_r(h, aA, aB) == 1)
        && (!(aPredicates & Pred_Overlaps) || GEOSOverlaps_r(h, aA, aB) == 1)
        && (!(aPredicates & Pred_Touches) || GEOSTouches_r(h, aA, aB) == 1)
        && (!(aPredicates & Pred_Contains) || GEOSContains_r(h, aA, aB) == 1)
        && (!(aPredicates & Pred_Equals) || GEOSEquals_r(h, aA, aB) == 1)
        && (!(aPredicates & Pred_Within) || GEOSWithin_r(h, aA, aB) == 1)
        && (!(aPredicates & Pred_Disjoint) || GEOSDisjoint_r(h, aA, aB) == 1);
}

static void select_features(int aTarget, const GM_FoundFeature_t *aFound, size_t aCount)
{
    if (aTarget == Target_NewSelection) {
        free(sSelection);
        sSelection = NULL;
        sNumSelection = 0;
    }
    for (size_t i = 0; i < aCount; i++) {
        size_t at = find_selected(aFound[i].Layer, aFound[i].FeatureClassType, aFound[i].FeatureIndex);
        int present = at < sNumSelection;
        if (present && (aTarget == Target_RemoveFromSelection || aTarget == Target_Invert)) {
            sSelection[at] = sSelection[--sNumSelection];
        } else if (!present && aTarget != Target_RemoveFromSelection) {
            sSelection = gm_grow(sSelection, sNumSelection + 1, sizeof(GM_FoundFeature_t));
            sSelection[sNumSelection++] = aFound[i];
        }
    }
}

static GM_Error_t32 predicate(uint16_t aPredicates, const char *aPattern, void *aLayer1, void *aLayer2, GM_SpatialOps_Params_t *aParams)
{
    Layer *a = layer_get(aLayer1), *b = layer_get(aLayer2);
    GM_SpatialOps_Params_t defaults;
    int halt = 0;
    if (a == NULL || b == NULL)
        return Error_InvalidLayer;
    if (aParams == NULL) {
        GM_SpatialOpsParameterInit(&defaults);
        aParams = &defaults;
    }
    GEOSGeometry **others = NULL;
    size_t numOthers = 0;
    for (int t = 0; t < FT_COUNT; t++)
        for (int i = 0; !halt && i < b->NumFeat[t]; i++) {
            GEOSGeometry *g = wanted(b, t, i, aParams->FeatureTypes2) ? checked(b, t, i, aParams, &a->Proj, &halt) : NULL;
            if (g) {
                others = gm_grow(others, numOthers + 1, sizeof(GEOSGeometry *));
                others[numOthers++] = g;
            }
        }
    GM_FoundFeature_t *found = NULL;
    size_t count = 0;
    for (int t = 0; t < FT_COUNT; t++)
        for (int i = 0; !halt && i < a->NumFeat[t]; i++) {
            GEOSGeometry *g = wanted(a, t, i, aParams->FeatureTypes1) ? checked(a, t, i, aParams, &a->Proj, &halt) : NULL;
            int pass = 0;
            for (size_t k = 0; g && !pass && k < numOthers; k++)
                pass = holds(aPredicates, aPattern, g, others[k]);
            if (pass) {
                found = gm_grow(found, count + 1, sizeof(GM_FoundFeature_t));
                found[count++] = (GM_FoundFeature_t){ a, (uint8_t)t, (uint32_t)i, 0 };
            }
            if (g)
                GEOSGeom_destroy_r(geos(), g);
        }
    for (size_t k = 0; k < numOthers; k++)
        GEOSGeom_destroy_r(geos(), others[k]);
    free(others);
    if (halt) {
        free(found);
        return Error_SpatialOperationsError;
    }
    if (aParams->PredicateResultTarget == Target_ReturnFeatures) {
        aParams->ResultFeatures.FeatureList = found;
        aParams->ResultFeatures.FeatureCount = count;
        return Error_None;
    }
    GM_Error_t32 err = Error_None;
    if (aParams->PredicateResultTarget == Target_NewLayer) {
        GM_FoundFeatureResults_t list = { found, count };
        if (aParams->ResultLayerName == NULL || aParams->ResultLayerName[0] == '\0')
            err = Error_InvalidLayerName;
        else
            aParams->ResultLayer = GM_CreateVectorLayerFromFindResults(aParams->ResultLayerName, &a->Proj, &list);
    } else {
        select_features(aParams->PredicateResultTarget, found, count);
    }
    free(found);
    return err;
}

EXPORT GM_Error_t32 GM_SpatialPredicate(uint16_t aPredicate, void *aLayer1, void *aLayer2, GM_SpatialOps_Params_t *aParams)
{
    return predicate(aPredicate, NULL, aLayer1, aLayer2, aParams);
}

#define PREDICATE(name, bit) \
    EXPORT GM_Error_t32 name(void *aLayer1, void *aLayer2, GM_SpatialOps_Params_t *aParams) \
    { return predicate(bit, NULL, aLayer1, aLayer2, aParams); }
PREDICATE(GM_SpatialIntersects, Pred_Intersects)
PREDICATE(GM_SpatialOverlaps, Pred_Overlaps)
PREDICATE(GM_SpatialTouches, Pred_Touches)
PREDICATE(GM_SpatialContains, Pred_Contains)
PREDICATE(GM_SpatialEquals, Pred_Equals)
PREDICATE(GM_SpatialWithin, Pred_Within)
PREDICATE(GM_SpatialDisjoint, Pred_Disjoint)

EXPORT GM_Error_t32 GM_SpatialRelate(void *aLayer1, void *aLayer2, GM_SpatialOps_Params_t *aParams, const char *aStr)
{
    if (aStr == NULL || strlen(aStr) != 9)
        return Error_InvalidParam;
    return predicate(0, aStr, aLayer1, aLayer2, aParams);
}

/* ---- transforms and dissolve ---- */

/* Units of the layer in one unit of the distance (degrees: 111320 m each, along a meridian). */
static double distance_factor(const Layer *aLayer, int16_t aUnits)
{
    static const double kMeters[] = { [PRJ_UNIT_US_FEET] = 1200.0 / 3937.0, [PRJ_UNIT_METERS] = 1, [5] = 0.3048, [6] = 1852,
                                      [7] = 0.9144, [15] = 0.01, [16] = 0.001, [17] = 1000, [26] = 1609.344 };
    double meters = (aUnits >= 0 && aUnits < 27) ? kMeters[aUnits] : 0, mpu = proj_meters_per_unit(&aLayer->Proj);
    if (meters == 0)
        return 1;                       /* unknown units: the layer's own */
    if (mpu > 0)
        return meters / mpu;
    return meters / 111320.0 * (aLayer->Proj.Unit == PRJ_UNIT_RADIANS ? M_PI / 180 : aLayer->Proj.Unit == 3 ? 3600 : 1);
}

static const char *group_key(const Feature *aFeature, const char *aAttr, char *aBuf, size_t aSize)
{
    for (int a = 0; aAttr && aAttr[0] && a < aFeature->NumAttrs; a++)
        if (strcasecmp(aFeature->Attrs[a].Name, aAttr) == 0)
            return aFeature->Attrs[a].Val;
    snprintf(aBuf, aSize, "%u", aFeature->Class);
    return aBuf;
}

static GEOSGeometry *transform(int aTransform, const GEOSGeometry *aG, double aValue)
{
    GEOSContextHandle_t h = geos();
    switch (aTransform) {
    case Transform_MBR: return GEOSEnvelope_r(h, aG);
    case Transform_Center: {
        double x0, y0, x1, y1;
        GEOSGeom_getXMin_r(h, aG, &x0); GEOSGeom_getYMin_r(h, aG, &y0);
        GEOSGeom_getXMax_r(h, aG, &x1); GEOSGeom_getYMax_r(h, aG, &y1);
        return GEOSGeom_createPointFromXY_r(h, (x0 + x1) / 2, (y0 + y1) / 2);
    }
    case Transform_ConvexHull: return GEOSConvexHull_r(h, aG);
    case Transform_ConcaveHull: return GEOSConcaveHull_r(h, aG, aValue, 0);
    case Transform_Buffer: return GEOSBuffer_r(h, aG, aValue, 16);
    case Transform_Centroid: return GEOSGetCentroid_r(h, aG);
    case Transform_Circle: {
        if (aValue <= 0)
            return GEOSMinimumBoundingCircle_r(h, aG, NULL, NULL);
        GEOSGeometry *c = GEOSGetCentroid_r(h, aG), *r = GEOSBuffer_r(h, c, aValue, 16);
        GEOSGeom_destroy_r(h, c);
        return r;
    }
    default: return GEOSUnaryUnion_r(h, aG);    /* dissolve */
    }
}

#define Transform_Dissolve 100

/* Applies a transform per feature or per group of features into the result layer. */
static GM_Error_t32 transform_layer(int aTransform, void *aLayer, GM_SpatialOps_Params_t *aParams, double aValue,
                                    int16_t aUnits, uint8_t aGrouping, const char *aStr)
{
    Layer *layer = layer_get(aLayer), *out;
    int halt = 0;
    if (layer == NULL)
        return Error_InvalidLayer;
    if (aParams == NULL || aGrouping > GroupingAll)
        return Error_InvalidParam;
    if (aTransform == Transform_Dissolve && aGrouping == GroupingNone)
        aGrouping = GroupingAll;        /* a dissolve merges across features */
    GM_Error_t32 err = result_layer(aParams, &layer->Proj, &out);
    if (err != Error_None)
        return err;
    if (aTransform == Transform_Buffer || aTransform == Transform_Circle)
        aValue *= distance_factor(layer, aUnits);
    typedef struct { char *Key; GEOSGeometry **Parts; unsigned Count; } Group;
    Group *groups = NULL;
    size_t numGroups = 0;
    for (int t = 0; t < FT_COUNT; t++)
        for (int i = 0; !halt && i < layer->NumFeat[t]; i++) {
            char buf[32];
            GEOSGeometry *g = wanted(layer, t, i, aParams->FeatureTypes1) ? checked(layer, t, i, aParams, &layer->Proj, &halt) : NULL;
            if (g == NULL)
                continue;
            const char *key = aGrouping == GroupingAll ? "" : aGrouping == GroupingPartition ? group_key(&layer->Feat[t][i], aStr, buf, sizeof(buf)) : NULL;
            size_t at = numGroups;
            for (size_t k = 0; key && k < numGroups; k++)
                if (strcmp(groups[k].Key, key) == 0)
                    at = k;
            if (at == numGroups) {
                groups = gm_grow(groups, numGroups + 1, sizeof(Group));
                groups[numGroups++] = (Group){ gm_strdup(key ? key : ""), NULL, 0 };
            }
            groups[at].Parts = gm_grow(groups[at].Parts, groups[at].Count + 1, sizeof(GEOSGeometry *));
            groups[at].Parts[groups[at].Count++] = g;
        }
    for (size_t k = 0; k < numGroups; k++) {
        GEOSGeometry *all = GEOSGeom_createCollection_r(geos(), GEOS_GEOMETRYCOLLECTION, groups[k].Parts, groups[k].Count);
        GEOSGeometry *r = halt ? NULL : transform(aTransform, all, aValue);
        if (r) {
            add_geometry(out, r, aParams->ResultFeatureTypes);
            GEOSGeom_destroy_r(geos(), r);
        }
        GEOSGeom_destroy_r(geos(), all);
        free(groups[k].Parts);
        free(groups[k].Key);
    }
    free(groups);
    if (halt) {
        layer_close(out);
        aParams->ResultLayer = NULL;
        return Error_SpatialOperationsError;
    }
    return numGroups ? Error_None : Error_NothingFound;
}

EXPORT GM_Error_t32 GM_SpatialTransform(uint16_t aTransform, void *aLayer, GM_SpatialOps_Params_t *aParams, uint8_t aGrouping, const char *aStr)
{
    if (aTransform < Transform_MBR || aTransform > Transform_Circle)
        return Error_InvalidParam;
    return transform_layer(aTransform, aLayer, aParams, aTransform == Transform_ConcaveHull ? 0.5 : 0, -1, aGrouping, aStr);
}

#define TRANSFORM(name, code) \
    EXPORT GM_Error_t32 name(void *aLayer, GM_SpatialOps_Params_t *aParams, uint8_t aGrouping, const char *aStr) \
    { return transform_layer(code, aLayer, aParams, 0, -1, aGrouping, aStr); }
TRANSFORM(GM_SpatialMBR, Transform_MBR)
TRANSFORM(GM_SpatialCentroid, Transform_Centroid)
TRANSFORM(GM_SpatialCenter, Transform_Center)
TRANSFORM(GM_SpatialConvexHull, Transform_ConvexHull)
TRANSFORM(GM_SpatialDissolve, Transform_Dissolve)

EXPORT GM_Error_t32 GM_SpatialConcaveHull(void *aLayer, GM_SpatialOps_Params_t *aParams, double aSmoothing, uint8_t aGrouping, const char *aStr)
{
    return transform_layer(Transform_ConcaveHull, aLayer, aParams, aSmoothing, -1, aGrouping, aStr);
}

EXPORT GM_Error_t32 GM_SpatialCircle(void *aLayer, GM_SpatialOps_Params_t *aParams, const GM_Distance_t *aDistance, uint8_t aGrouping,
                                     const char *aStr)
{
    return transform_layer(Transform_Circle, aLayer, aParams, aDistance ? aDistance->Distance : 0, aDistance ? aDistance->Units : -1,
                           aGrouping, aStr);
}

EXPORT GM_Error_t32 GM_SpatialBuffer(void *aLayer, GM_SpatialOps_Params_t *aParams, const GM_Distance_t *aDistance, uint8_t aGrouping,
                                     const char *aStr)
{
    if (aDistance == NULL)
        return Error_InvalidParam;
    return transform_layer(Transform_Buffer, aLayer, aParams, aDistance->Distance, aDistance->Units, aGrouping, aStr);
}

/* ---- the older calls ---- */

/* The buffer (distance in metres) of one feature, added to an existing layer as areas. */
EXPORT GM_Error_t32 GM_CreateBufferArea(void *aFeatureLayer, uint8_t aFeatureClassType, uint32_t aFeatureIndex, double aBufferDistance,
                                        void *aBufferLayer)
{
    Layer *from = layer_get(aFeatureLayer), *to = layer_get(aBufferLayer);
    int halt = 0;
    if (from == NULL || to == NULL)
        return Error_InvalidLayer;
    if (layer_feature(from, aFeatureClassType, aFeatureIndex) == NULL)
        return Error_InvalidFeatureIndex;
    GEOSGeometry *g = checked(from, aFeatureClassType, (int)aFeatureIndex, NULL, &to->Proj, &halt);
    if (g == NULL)
        return Error_CreateBufferError;
    GEOSGeometry *r = GEOSBuffer_r(geos(), g, aBufferDistance * distance_factor(to, PRJ_UNIT_METERS), 16);
    GEOSGeom_destroy_r(geos(), g);
    if (r == NULL)
        return Error_CreateBufferError;
    add_geometry(to, r, FilterAreas);
    GEOSGeom_destroy_r(geos(), r);
    return Error_None;
}

/* The union of the areas (an array of pointers to areas), added to the layer as areas. */
EXPORT GM_Error_t32 GM_CombineAreas(const GM_AreaFeature_t **aAreaList, uint32_t aNumAreas, const GM_Projection_t *aAreaProj,
                                    void *aNewAreaLayer)
{
    Layer *to = layer_get(aNewAreaLayer);
    if (to == NULL)
        return Error_InvalidLayer;
    if (aAreaList == NULL || aNumAreas == 0)
        return Error_InvalidParam;
    Layer scratch;
    memset(&scratch, 0, sizeof(scratch));
    scratch.Proj = aAreaProj ? *aAreaProj : gCurProj;
    GEOSGeometry **parts = malloc(sizeof(GEOSGeometry *) * aNumAreas);
    unsigned n = 0;
    for (uint32_t i = 0; i < aNumAreas; i++) {
        const GM_AreaFeature_t *a = aAreaList[i];
        if (a == NULL || a->NumPoints < 3)
            continue;
        Feature f;
        memset(&f, 0, sizeof(f));
        f.Outer = (Ring){ (int)a->NumPoints, a->PointList, NULL, 0 };
        Ring *holes = calloc(a->NumHoles + 1, sizeof(Ring));
        for (uint32_t h = 0; h < a->NumHoles; h++)
            holes[h] = (Ring){ (int)a->HoleList[h].NumPoints, a->HoleList[h].Points, NULL, 0 };
        f.Holes = holes;
        f.NumHoles = (int)a->NumHoles;
        GEOSGeometry *g = to_geos(&scratch, FT_AREA, &f, &to->Proj);
        free(holes);
        if (g && GEOSisValid_r(geos(), g) != 1) {
            GEOSGeometry *fixed = GEOSMakeValid_r(geos(), g);
            GEOSGeom_destroy_r(geos(), g);
            g = fixed;
        }
        if (g)
            parts[n++] = g;
    }
    if (n == 0) {
        free(parts);
        return Error_CombineError;
    }
    GEOSGeometry *all = GEOSGeom_createCollection_r(geos(), GEOS_GEOMETRYCOLLECTION, parts, n);
    GEOSGeometry *u = GEOSUnaryUnion_r(geos(), all);
    add_geometry(to, u, FilterAreas);
    GEOSGeom_destroy_r(geos(), u);
    GEOSGeom_destroy_r(geos(), all);
    free(parts);
    return Error_None;
}

/* ---- the plain script ---- */

static void *layer_named(const char *aName)
{
    uint32_t count;
    void **layers = GM_GetLoadedLayerList(&count);
    for (uint32_t i = 0; aName && i < count; i++)
        if (((Layer *)layers[i])->Desc && strcmp(((Layer *)layers[i])->Desc, aName) == 0)
            return layers[i];
    return NULL;
}

EXPORT GM_Error_t32 GM_RunSpatialScript(const char *aStr)
{
    static const char *kOps[] = { "INTERSECTION", "UNION", "DIFFERENCE", "SYMDIFF" };
    GM_Error_t32 err = Error_None;
    if (aStr == NULL)
        return Error_InvalidParam;
    char *text = gm_strdup(aStr), *save = NULL;
    for (char *line = strtok_r(text, "\r\n", &save); line && err == Error_None; line = strtok_r(NULL, "\r\n", &save)) {
        char *fields[5] = { NULL }, *fsave = NULL;
        int n = 0;
        for (char *f = strtok_r(line, "\t", &fsave); f && n < 5; f = strtok_r(NULL, "\t", &fsave))
            fields[n++] = f;
        if (n == 0)
            continue;
        GM_SpatialOps_Params_t params;
        GM_SpatialOpsParameterInit(&params);
        params.ResultLayerName = fields[n - 1];
        int op = -1;
        for (int k = 0; k < 4; k++)
            if (strcasecmp(fields[0], kOps[k]) == 0)
                op = k;
        if (op >= 0 && n == 4)
            err = layer_named(fields[2]) ? overlay(op, layer_named(fields[1]), layer_named(fields[2]), &params) : Error_InvalidLayer;
        else if (strcasecmp(fields[0], "BUFFER") == 0 && n == 4)
            err = transform_layer(Transform_Buffer, layer_named(fields[1]), &params, atof(fields[2]), PRJ_UNIT_METERS, GroupingNone, NULL);
        else if (strcasecmp(fields[0], "DISSOLVE") == 0 && n == 3)
            err = transform_layer(Transform_Dissolve, layer_named(fields[1]), &params, 0, -1, GroupingAll, NULL);
        else
            err = Error_NotSupported;
    }
    free(text);
    return err;
}
