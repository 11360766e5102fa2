/*
 * Drives the spatial operations on small vector layers built in UTM zone 13: union, intersection,
 * difference, symmetric difference, predicates, buffers, hulls, centroids, dissolves and area
 * combining. P places features at metre offsets from (500000, 4000000), and many results are
 * checked through their areas, so the expected values are simple square-metre sums. Each operation
 * writes a new loaded layer under the name in its parameters; Result fetches that layer by name,
 * and the test disposes it.
 */
using System;
using System.Linq;
using GlobalMapper;
using GlobalMapper.Types;
using Xunit;

namespace MapSdk.Tests
{
    /// <summary>Layers in UTM zone 13 (also the current projection), so areas come in square metres.</summary>
    public class SpatialTests : IDisposable
    {
        private readonly GM_Projection_t mUtm;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from default settings
        /// with UTM 13 as the current projection, and Dispose resets it afterwards.
        /// </summary>
        public SpatialTests()
        {
            GM_Utility.RestoreDefaultSettings();
            GM_Projection_t.LoadProjectionFromEPSGCode(32613, out mUtm);
            GM_Utility.SetProjectionEx(mUtm, null, null);
        }

        public void Dispose()
        {
            GM_Utility.RestoreDefaultSettings();
        }

        private static GM_Point_t P(double aX, double aY)
        {
            return new GM_Point_t { mX = 500000 + aX, mY = 4000000 + aY };
        }

        /// <summary>
        /// Corners come in triples of x, y and side length, and each triple makes one axis-aligned
        /// square area feature.
        /// </summary>
        private GM_Layer_t Squares(string aName, params double[] aCorners)
        {
            GM_Layer_t layer = GM_Layer_t.CreateCustomVectorLayer(aName, mUtm);
            for (int i = 0; i < aCorners.Length; i += 3)
            {
                double x = aCorners[i], y = aCorners[i + 1], s = aCorners[i + 2];
                var area = new GM_AreaFeature_t { mPointList = new[] { P(x, y), P(x + s, y), P(x + s, y + s), P(x, y + s) } };
                Assert.Equal(GM_Error_t32.Error_None, layer.AddAreaToVectorLayer(area, GM_AddFeatureFlags_t8.AddFeature_UseDefaultStyle));
            }
            return layer;
        }

        /// <summary>
        /// Coordinates come in x, y pairs, and each pair makes one point feature.
        /// </summary>
        private GM_Layer_t Points(string aName, params double[] aXy)
        {
            GM_Layer_t layer = GM_Layer_t.CreateCustomVectorLayer(aName, mUtm);
            for (int i = 0; i < aXy.Length; i += 2)
                layer.AddPointToVectorLayer(new GM_PointFeature_t { mPos = P(aXy[i], aXy[i + 1]) }, GM_AddFeatureFlags_t8.AddFeature_UseDefaultStyle);
            return layer;
        }

        /// <summary>
        /// Takes the last loaded layer with the given name, so the most recently created result
        /// wins if a name repeats.
        /// </summary>
        private static GM_Layer_t Result(string aName)
        {
            return GM_LayerList_t.GetLoadedLayerList().ToArray().Last(l => l.GetLayerInfo().mDescription == aName);
        }

        /// <summary>
        /// Returns one area per area feature, in feature order; CalcEnclosedArea is given no
        /// projection.
        /// </summary>
        private static double[] Areas(GM_Layer_t aLayer)
        {
            return Enumerable.Range(0, (int)aLayer.GetLayerInfo().mNumAreas).Select(i =>
            {
                GM_Utility.CalcEnclosedArea(aLayer.GetAreaFeature((uint)i).mPointList, null, out double area);
                return area;
            }).ToArray();
        }

        [Fact]
        public void TheUnionOfTwoSquaresCoversBothLessTheirOverlap()
        {
            // Square a spans 0..10 and b spans 5..15 on both axes, so they overlap in a 5 by 5
            // patch: the union is 100 + 100 - 25 = 175 and the intersection is 25.
            using (GM_Layer_t a = Squares("a", 0, 0, 10))
            using (GM_Layer_t b = Squares("b", 5, 5, 10))
            {
                var parms = new GM_SpatialOps_Params_t("a or b");
                Assert.Equal(GM_Error_t32.Error_None, GM_SpatialOps.SpatialUnion(a, b, parms));
                // The parameters carry the new layer's handle back after the call.
                Assert.NotEqual(IntPtr.Zero, parms.mResultLayer);
                using (GM_Layer_t union = Result("a or b"))
                    Assert.Equal(175.0, Areas(union).Single(), 6);

                parms = new GM_SpatialOps_Params_t("a and b");
                Assert.Equal(GM_Error_t32.Error_None, GM_SpatialOps.SpatialOperation(GM_SpatialOperations_t8.SpatialOps_Intersection, a, b, parms));
                using (GM_Layer_t both = Result("a and b"))
                    Assert.Equal(25.0, Areas(both).Single(), 6);

                // A null second layer gives InvalidLayer, and parameters with no result name give
                // InvalidLayerName.
                Assert.Equal(GM_Error_t32.Error_InvalidLayer, GM_SpatialOps.SpatialUnion(a, null, parms));
                Assert.Equal(GM_Error_t32.Error_InvalidLayerName, GM_SpatialOps.SpatialDifference(a, b, new GM_SpatialOps_Params_t()));
                // Intersecting with an empty layer finds nothing and reports NothingFound.
                using (GM_Layer_t empty = GM_Layer_t.CreateCustomVectorLayer("empty", mUtm))
                    Assert.Equal(GM_Error_t32.Error_NothingFound, GM_SpatialOps.SpatialIntersection(empty, b, new GM_SpatialOps_Params_t("none")));
                // Spatial scripts are tab-separated as operation, first layer, second layer and
                // result name; the symmetric difference is 175 - 25 = 150, summed over the
                // result's areas.
                Assert.Equal(GM_Error_t32.Error_None, GM_SpatialOps.RunSpatialScript("SYMDIFF\ta\tb\tscripted"));
                using (GM_Layer_t scripted = Result("scripted"))
                    Assert.Equal(150.0, Areas(scripted).Sum(), 6);
                // An unknown operation gives NotSupported.
                Assert.Equal(GM_Error_t32.Error_NotSupported, GM_SpatialOps.RunSpatialScript("EXPLODE\ta"));
                // Naming a layer that isn't loaded fails, and no result layer called nope is
                // created.
                Assert.Equal(GM_Error_t32.Error_InvalidLayer, GM_SpatialOps.RunSpatialScript("INTERSECTION\ta\tnot loaded\tnope"));
                Assert.DoesNotContain(GM_LayerList_t.GetLoadedLayerList().ToArray(), l => l.GetLayerInfo().mDescription == "nope");
            }
        }

        [Fact]
        public void PredicatesKeepTheFeaturesOfTheFirstLayerThatPass()
        {
            // Points (1,1) and (9,9) lie inside the 0..10 square, and (20,20) lies outside it.
            using (GM_Layer_t square = Squares("square", 0, 0, 10))
            using (GM_Layer_t points = Points("points", 1, 1, 9, 9, 20, 20))
            {
                // The default target returns matching features in mResultFeatures instead of
                // making a layer or a selection.
                var parms = GM_SpatialOps.SpatialOpsParameterInit();
                Assert.Equal(GM_PredicateResultTargets_t8.PredicateResult_ReturnFeatures, parms.mPredicateResultTarget);
                // Within keeps the indices of features from the first layer, here points 0 and 1.
                Assert.Equal(GM_Error_t32.Error_None, GM_SpatialOps.SpatialWithin(points, square, parms));
                using (parms.mResultFeatures)
                    Assert.Equal(new uint[] { 0, 1 }, parms.mResultFeatures.mFeatureList.Cast<GM_FoundFeature_t>().Select(f => f.mFeatureIndex));
                // Contains tests the square against the points, so the single result is the square
                // itself.
                Assert.Equal(GM_Error_t32.Error_None, GM_SpatialOps.SpatialContains(square, points, parms));
                Assert.Equal(1ul, parms.mResultFeatures.mFeatureCount);
                // FF*FF**** is the DE-9IM pattern for no shared interior or boundary, which leaves
                // only point 2.
                Assert.Equal(GM_Error_t32.Error_None, GM_SpatialOps.SpatialRelate(points, square, parms, "FF*FF****"));
                Assert.Equal(2u, parms.mResultFeatures.mFeatureList[0].mFeatureIndex);
                parms.mResultFeatures.Dispose();

                // The two points within the square become the selection; a buffer of only the selected points makes two.
                parms.mPredicateResultTarget = GM_PredicateResultTargets_t8.PredicateResult_CreateNewSelection;
                Assert.Equal(GM_Error_t32.Error_None, GM_SpatialOps.SpatialWithin(points, square, parms));
                var distance = new GM_Distance_t { mDistance = 1, mUnits = UNIT.PRJ_UNIT_METERS };
                var selected = new GM_SpatialOps_Params_t("selected buffers") { mFeatureTypes1 = GM_FeatureFilters_t8.FilterIncludePoints | GM_FeatureFilters_t8.FilterIncludeOnlySelected };
                // FilterIncludeOnlySelected limits the buffer to the selection just made.
                Assert.Equal(GM_Error_t32.Error_None, GM_SpatialOps.SpatialBuffer(points, selected, distance, GM_FeatureGrouping_t8.GroupingNone, ""));
                using (GM_Layer_t buffers = Result("selected buffers"))
                    Assert.Equal(2u, buffers.GetLayerInfo().mNumAreas);

                parms.mPredicateResultTarget = GM_PredicateResultTargets_t8.PredicateResult_CreateNewLayer;
                parms.mResultLayerName = "outside";
                // CreateNewLayer puts the disjoint points into a layer named by mResultLayerName;
                // the only one is (20,20), at easting 500020.
                Assert.Equal(GM_Error_t32.Error_None, GM_SpatialOps.SpatialDisjoint(points, square, parms));
                using (GM_Layer_t outside = Result("outside"))
                    Assert.Equal(500020.0, outside.GetPointFeature(0).mPos.mX);
            }
        }

        [Fact]
        public void TransformsBuffersHullsAndDissolves()
        {
            // Point (3,3) lies inside the triangle formed by the other three, so the hull is that
            // triangle, with area 10 * 10 / 2 = 50.
            using (GM_Layer_t points = Points("pts", 0, 0, 10, 0, 0, 10, 3, 3))
            using (GM_Layer_t pair = Squares("pair", 0, 0, 10, 10, 0, 10))
            {
                var distance = new GM_Distance_t();
                // DistanceInit fills in metres as the default unit.
                GM_SpatialOps.DistanceInit(ref distance);
                Assert.Equal(UNIT.PRJ_UNIT_METERS, distance.mUnits);
                distance.mDistance = 10;
                var parms = new GM_SpatialOps_Params_t("buffers");
                Assert.Equal(GM_Error_t32.Error_None, GM_SpatialOps.SpatialBuffer(points, parms, distance, GM_FeatureGrouping_t8.GroupingNone, ""));
                using (GM_Layer_t buffers = Result("buffers"))
                    Assert.InRange(Areas(buffers)[0], Math.PI * 100 * 0.99, Math.PI * 100);

                Assert.Equal(GM_Error_t32.Error_None, GM_SpatialOps.SpatialConvexHull(points, new GM_SpatialOps_Params_t("hull"), GM_FeatureGrouping_t8.GroupingAll, ""));
                using (GM_Layer_t hull = Result("hull"))
                    Assert.Equal(50.0, Areas(hull).Single(), 6);
                // The second square spans 10..20, so its centroid easting is 500015.
                Assert.Equal(GM_Error_t32.Error_None, GM_SpatialOps.SpatialCentroid(pair, new GM_SpatialOps_Params_t("middles"), GM_FeatureGrouping_t8.GroupingNone, ""));
                using (GM_Layer_t middles = Result("middles"))
                    Assert.Equal(500015.0, middles.GetPointFeature(1).mPos.mX, 6);

                // The two squares share an edge, so dissolving them gives one area of 200 m².
                Assert.Equal(GM_Error_t32.Error_None, GM_SpatialOps.SpatialDissolve(pair, new GM_SpatialOps_Params_t("one"), GM_FeatureGrouping_t8.GroupingNone, ""));
                using (GM_Layer_t one = Result("one"))
                    Assert.Equal(200.0, Areas(one).Single(), 6);
                // MBR also needs a result layer name.
                Assert.Equal(GM_Error_t32.Error_InvalidLayerName, GM_SpatialOps.SpatialMBR(pair, new GM_SpatialOps_Params_t(), GM_FeatureGrouping_t8.GroupingAll, ""));

                using (GM_Layer_t target = GM_Layer_t.CreateCustomVectorLayer("target", mUtm))
                {
                    // Buffers point index 3, at (3,3), by 1 m into target, giving close to π
                    // square metres.
                    Assert.Equal(GM_Error_t32.Error_None, GM_Utility.CreateBufferArea(points, GM_FeatureClassType_t8.FeatureClass_Point, 3, 1, target));
                    Assert.InRange(Areas(target)[0], Math.PI * 0.99, Math.PI);
                    var left = new GM_AreaFeature_t { mPointList = new[] { P(0, 0), P(10, 0), P(10, 10), P(0, 10) } };
                    var right = new GM_AreaFeature_t { mPointList = new[] { P(10, 0), P(20, 0), P(20, 10), P(10, 10) } };
                    // CombineAreas merges the two touching squares into one 200 m² area, added to
                    // target after the buffer.
                    Assert.Equal(GM_Error_t32.Error_None, GM_AreaFeature_t.CombineAreas(new[] { left, right }, mUtm, target));
                    Assert.Equal(200.0, Areas(target)[1], 6);
                    // Index 9 is past the four points in the layer, so the call gives
                    // InvalidFeatureIndex.
                    Assert.Equal(GM_Error_t32.Error_InvalidFeatureIndex, GM_Utility.CreateBufferArea(points, GM_FeatureClassType_t8.FeatureClass_Point, 9, 1, target));
                }
            }
        }
    }
}
