/*
 * Builds vector, elevation grid and raster layers in memory, then checks several behaviours. The
 * engine returns features as they were given and applies edits and deletions. It finds features by
 * pixel distance and inside a polygon, and copies caller-owned buffers. Sample is the shared
 * fixture layer, also used by ExportTests, and each test opens its own copy, so edits stay within
 * that test. Feature objects read from a layer are disposable, and the last test checks that they
 * outlive the layer's Close.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using GlobalMapper;
using GlobalMapper.Types;
using Xunit;

namespace MapSdk.Tests
{
    public class FeatureTests
    {
        private static GM_Point_t P(double aX, double aY)
        {
            return new GM_Point_t { mX = aX, mY = aY };
        }

        /// <summary>
        /// Returns the engine's current projection; layers built with it export a GEOGCS projection
        /// file, so it acts as geographic here.
        /// </summary>
        private static GM_Projection_t Geographic()
        {
            GM_Utility.GetProjection(out GM_Projection_t proj);
            return proj;
        }

        /// <summary>
        /// A layer with a point at (1,1), a line from (0,0) to (10,0) and a 10x10 square area
        /// from (20,0) with a hole.
        /// </summary>
        internal static GM_Layer_t Sample()
        {
            GM_Layer_t layer = GM_Layer_t.CreateCustomVectorLayer("sample", Geographic());
            var point = new GM_PointFeature_t { mPos = P(1, 1) };
            // The point carries a name, two attributes and a scale of 2, so the read-back can
            // check that each one is kept.
            point.mFeatureInfo.mName = "well";
            point.mFeatureInfo.mAttrList = new[] { new GM_AttrValue_t { mName = "DEPTH", mVal = "12" }, new GM_AttrValue_t { mName = "ADDRESS", mVal = "1 Main St" } };
            point.mPointStyle.mScale = 2;
            // With flags 0 the point keeps its own style, whereas the area below asks for the
            // default style, which reads back as a solid brush.
            Assert.Equal(GM_Error_t32.Error_None, layer.AddPointToVectorLayer(point, 0));

            // One elevation for each vertex.
            var line = new GM_LineFeature_t { mPointList = new[] { P(0, 0), P(10, 0) }, mVertexElevList = new[] { 100f, 110f } };
            line.mFeatureInfo.mDesc = "road";
            line.mLineStyle.mPenColor = Color.FromArgb(255, 10, 20, 30);
            line.mLineStyle.mPenWidth = 3;
            Assert.Equal(GM_Error_t32.Error_None, layer.AddLineToVectorLayer(line, 0));

            // The hole at 24..26 by 4..6 lies inside the 20..30 by 0..10 square.
            var hole = new GM_HoleInArea_t { mPoints = new[] { P(24, 4), P(26, 4), P(26, 6), P(24, 6) } };
            var area = new GM_AreaFeature_t { mPointList = new[] { P(20, 0), P(30, 0), P(30, 10), P(20, 10) }, mHoleList = new[] { hole } };
            area.mFeatureInfo.mClass = (ushort)AreaFeatureClass_t16.AFC_ISLAND;
            Assert.Equal(GM_Error_t32.Error_None, layer.AddAreaToVectorLayer(area, GM_AddFeatureFlags_t8.AddFeature_UseDefaultStyle));
            return layer;
        }

        [Fact]
        public void FeaturesReadBackAsTheyWereAdded()
        {
            using (GM_Layer_t layer = Sample())
            {
                GM_LayerInfo_t info = layer.GetLayerInfo();
                // One feature of each kind.
                Assert.Equal(new uint[] { 1, 1, 1 }, new[] { info.mNumPoints, info.mNumLines, info.mNumAreas });

                using (GM_PointFeature_t point = layer.GetPointFeature(0))
                {
                    Assert.Equal(1.0, point.mPos.mX);
                    Assert.Equal("well", point.mFeatureInfo.mName);
                    // Attributes keep the order they were added in.
                    Assert.Equal(new[] { "DEPTH=12", "ADDRESS=1 Main St" }, point.mFeatureInfo.mAttrList.Select(a => a.mName + "=" + a.mVal));
                    Assert.Equal(2f, point.mPointStyle.mScale);
                }
                using (GM_LineFeature_t line = layer.GetLineFeature(0))
                {
                    Assert.Equal(new[] { 0.0, 10.0 }, line.mPointList.Select(p => p.mX));
                    Assert.Equal(new[] { 100f, 110f }, line.mVertexElevList);
                    Assert.Equal("road", line.mFeatureInfo.mDesc);
                    Assert.Equal(Color.FromArgb(255, 10, 20, 30).ToArgb(), line.mLineStyle.mPenColor.ToArgb());
                    Assert.Equal(3, line.mLineStyle.mPenWidth);
                }
                using (GM_AreaFeature_t area = layer.GetAreaFeature(0))
                {
                    Assert.Equal(4, area.mPointList.Length);
                    Assert.Single(area.mHoleList);
                    Assert.Equal(24.0, area.mHoleList[0].mPoints[0].mX);
                    Assert.Equal((ushort)AreaFeatureClass_t16.AFC_ISLAND, area.mFeatureInfo.mClass);
                    Assert.Equal(GM_BrushStyle_t16.BRUSH_SOLID, area.mAreaStyle.mBrushStyle);
                }
                // 100 matches the first, and lowest, vertex elevation of the line.
                Assert.Equal(GM_Error_t32.Error_None, layer.GetFeatureElevation(GM_FeatureClassType_t8.FeatureClass_Line, 0, out float elev));
                Assert.Equal(100f, elev);
                // The point has no elevation until a layer attribute is named as its source.
                Assert.Equal(GM_Error_t32.Error_NoFeatureElev, layer.GetFeatureElevation(GM_FeatureClassType_t8.FeatureClass_Point, 0, out elev));
                // Naming DEPTH in feet makes the point's "12" read as 12 × 0.3048 = 3.6576 metres,
                // which is compared to 4 decimals.
                layer.SetLayerElevationAttribute("DEPTH", 0);
                layer.SetLayerElevationUnits(GM_ElevUnits_t8.ElevUnit_Feet);
                Assert.Equal(GM_Error_t32.Error_None, layer.GetFeatureElevation(GM_FeatureClassType_t8.FeatureClass_Point, 0, out elev));
                Assert.Equal(12 * 0.3048f, elev, 4);

                // Past the counts the reads give null, without reaching the engine.
                Assert.Null(layer.GetPointFeature(1));
                Assert.Null(layer.GetAreaFeatureEx(5, 0, null));
            }
        }

        [Fact]
        public void EditsAndDeletesChangeWhatIsRead()
        {
            using (GM_Layer_t layer = Sample())
            {
                Assert.Equal(GM_Error_t32.Error_None, layer.SetFeatureLabel(GM_FeatureClassType_t8.FeatureClass_Point, 0, "spring"));
                Assert.Equal(GM_Error_t32.Error_None, layer.SetFeatureDescription(GM_FeatureClassType_t8.FeatureClass_Point, 0, "fresh"));
                Assert.Equal(GM_Error_t32.Error_None, layer.SetFeatureAttrList(GM_FeatureClassType_t8.FeatureClass_Point, 0, new[] { new GM_AttrValue_t { mName = "K", mVal = "V" } }));
                // A class number with no named constant is stored and read back as it is.
                Assert.Equal(GM_Error_t32.Error_None, layer.SetPointFeatureClass(0, (PointFeatureClass_t16)7));
                Assert.Equal(GM_Error_t32.Error_None, layer.SetPointFeaturePosition(0, P(5, 6), true));
                Assert.Equal(GM_Error_t32.Error_None, layer.SetLineFeaturePointListEx(0, new[] { P(1, 1), P(2, 2), P(3, 1) }, true, new[] { 1f, 2f, 3f }));
                // Index 1 addresses the area's first hole: afterwards mHoleList[0] starts at x 21.
                Assert.Equal(GM_Error_t32.Error_None, layer.SetAreaFeaturePointList(0, 1, new[] { P(21, 1), P(22, 1), P(22, 2) }, true));
                Assert.Equal(GM_Error_t32.Error_None, layer.SetLineFeatureDrawStyle(0, new GM_LineStyle_t { mPenWidth = 9 }));
                using (GM_PointFeature_t point = layer.GetPointFeature(0))
                {
                    Assert.Equal("spring", point.mFeatureInfo.mName);
                    Assert.Equal("fresh", point.mFeatureInfo.mDesc);
                    Assert.Equal("K", point.mFeatureInfo.mAttrList.Single().mName);
                    Assert.Equal(7, point.mFeatureInfo.mClass);
                    Assert.Equal(6.0, point.mPos.mY);
                }
                using (GM_LineFeature_t line = layer.GetLineFeature(0))
                {
                    Assert.Equal(3, line.mPointList.Length);
                    Assert.Equal(9, line.mLineStyle.mPenWidth);
                }
                using (GM_AreaFeature_t area = layer.GetAreaFeature(0))
                {
                    Assert.Equal(21.0, area.mHoleList[0].mPoints[0].mX);
                }

                // A hole outside its area is refused; holes and features are deleted and restored.
                var outside = new GM_HoleInArea_t { mPoints = new[] { P(50, 50), P(51, 50), P(51, 51) } };
                // The triangle at 50..51 lies well outside the square at 20..30 by 0..10.
                Assert.Equal(GM_Error_t32.Error_HoleNotInParent, layer.AddHoleInArea(layer, 0, ref outside, true));
                Assert.Equal(GM_Error_t32.Error_None, GM_Layer_t.DeleteHoleInArea(layer, 0, 0, true));
                Assert.Equal(GM_Error_t32.Error_None, GM_Layer_t.IsHoleInAreaDeleted(layer, 0, 0, out bool holeGone));
                Assert.True(holeGone);
                // Index 3 is past the area's single hole.
                Assert.Equal(GM_Error_t32.Error_InvalidHoleIndex, GM_Layer_t.DeleteHoleInArea(layer, 0, 3, true));
                using (GM_AreaFeature_t area = layer.GetAreaFeature(0))
                {
                    Assert.Empty(area.mHoleList);
                }
                Assert.Equal(GM_Error_t32.Error_None, layer.SetFeatureDelete(GM_FeatureClassType_t8.FeatureClass_Line, 0, true));
                Assert.Equal(GM_Error_t32.Error_None, layer.IsFeatureDeleted(GM_FeatureClassType_t8.FeatureClass_Line, 0, out bool gone));
                Assert.True(gone);
                // A deleted line still counts in the layer info, so the count alone does not show
                // deletions.
                Assert.Equal(1u, layer.GetLayerInfo().mNumLines);
                // Index 4 is past the single line.
                Assert.Equal(GM_Error_t32.Error_InvalidFeatureIndex, layer.SetFeatureDelete(GM_FeatureClassType_t8.FeatureClass_Line, 4, true));
            }
        }

        [Fact]
        public void FeaturesAreFoundNearAPixelAndInAnArea()
        {
            using (GM_Layer_t layer = Sample())
            using (GM_LayerList_t list = new GM_LayerList_t(layer, true))
            {
                // 100 x 100 pixels over 0..40 by 0..40: 2.5 pixels a unit.
                var world = new GM_Rectangle_t { mMinX = 0, mMinY = 0, mMaxX = 40, mMaxY = 40 };
                var pixels = new GM_PixelRect_t { mLeft = 0, mRight = 100, mTop = 0, mBottom = 100 };
                // Pixel (3.5, 97.5) is world (3.5 / 2.5, 40 - 97.5 / 2.5) = (1.4, 1). That is 0.4
                // units, or 1 pixel, from the point, and 1 unit, or 2.5 pixels, from the line, so
                // the point comes first with a distance of 1.
                Assert.Equal(GM_Error_t32.Error_None, GM_FindFeatures.FindNearestFeatures(P(3.5, 97.5), list, GM_FindFlags_t32.FindFlags_FindAll, world, pixels, out GM_FoundFeatureCollection_t near, 5, 10));
                Assert.Equal(new[] { "FeatureClass_Point", "FeatureClass_Line" }, near.Cast<GM_FoundFeature_t>().Select(f => f.mFeatureClassType.ToString()));
                Assert.Equal(1u, near[0].mDistance);
                Assert.True(near[0] != null);
                Assert.Equal("well", near.GetPoints()[0].mFeatureInfo.mName);
                // Inside the area (and not in its hole) the distance is 0.
                Assert.Equal(GM_Error_t32.Error_None, GM_FindFeatures.FindNearestFeatures(P(55, 80), list, GM_FindFlags_t32.FindFlags_FindAreas, world, pixels, out near, 5, 0));
                Assert.Equal(0u, near[0].mDistance);
                // Pixel (100, 0) is the world corner (40, 40), far from every feature, and the
                // empty result comes back as null.
                Assert.Equal(GM_Error_t32.Error_None, GM_FindFeatures.FindNearestFeatures(P(100, 0), list, GM_FindFlags_t32.FindFlags_FindAll, world, pixels, out near, 5, 3));
                Assert.Null(near);

                // The box spans x 5..25 and y -1..2, so it crosses the line along y 0 and the
                // square's bottom edge, while the point at x 1 lies outside it.
                var box = new GM_AreaFeature_t { mPointList = new[] { P(5, -1), P(25, -1), P(25, 2), P(5, 2) } };
                Assert.Equal(GM_Error_t32.Error_None, GM_FindFeatures.FindFeaturesInArea(list, GM_FindFlags_t32.FindFlags_FindAll, box, Geographic(), out GM_FoundFeatureResults_t inBox, null));
                using (inBox)
                {
                    Assert.Equal(2ul, inBox.mFeatureCount);
                    Assert.Single(inBox.mFeatureList.GetLines());
                    Assert.Single(inBox.mFeatureList.GetAreas());
                    // A layer built from the results holds just the found line and area, with
                    // their attributes.
                    using (GM_Layer_t copy = GM_Layer_t.CreateVectorLayerFromFindResults("found", Geographic(), inBox))
                    {
                        GM_LayerInfo_t info = copy.GetLayerInfo();
                        Assert.Equal(new uint[] { 0, 1, 1 }, new[] { info.mNumPoints, info.mNumLines, info.mNumAreas });
                        Assert.Equal("road", copy.GetLineFeature(0).mFeatureInfo.mDesc);
                    }
                }

                // A position next to the point finds its ADDRESS attribute, while at (3, 3)
                // nothing is found.
                Assert.Equal(GM_Error_t32.Error_None, GM_FindFeatures.FindNearestAddress(P(1.001, 1.001), list, out string address, 64, 1000, null));
                Assert.Equal("1 Main St", address);
                Assert.Equal(GM_Error_t32.Error_NothingFound, GM_FindFeatures.FindNearestAddress(P(3, 3), list, out address, 64, 1000, null));
            }

            using (GM_Layer_t empty = GM_Layer_t.CreateCustomVectorLayer("empty", Geographic()))
            using (GM_LayerList_t list = new GM_LayerList_t(empty, true))
            {
                // A layer with no features gives NotSupported rather than NothingFound.
                Assert.Equal(GM_Error_t32.Error_NotSupported, GM_FindFeatures.FindNearestAddress(P(1, 1), list, out string address, 64, 1000, null));
            }
        }

        [Fact]
        public void RasterAndGridLayersCopyTheCallersBuffer()
        {
            float[] elevs = { 1, 2, 3, 4, 5, 6 };
            IntPtr grid = Marshal.AllocCoTaskMem(elevs.Length * 4);
            Marshal.Copy(elevs, 0, grid, elevs.Length);
            // 3 by 2 samples 10 units apart from a top-left of (100, 200), so the grid spans y 200
            // - 2 × 10 = 180 up to 200.
            var layout = new GM_GridLayout_t { mTopLeft = P(100, 200), mXSpacing = 10, mYSpacing = 10, mNumSamplesX = 3, mNumSamplesY = 2, mValType = GM_BandValType_t8.VAL_F32, mNoDataValue = -9999 };
            using (GM_Layer_t layer = GM_Layer_t.CreateCustomElevGridLayer("grid", Geographic(), layout, grid, null))
            {
                // The buffer is freed before the layer is read, so the checks below rely on the
                // layer holding its own copy.
                Marshal.FreeCoTaskMem(grid);
                GM_LayerInfo_t info = layer.GetLayerInfo();
                Assert.Equal(3u, info.mPixelWidth);
                Assert.Equal(6f, info.mMaxElevation);
                Assert.Equal(180.0, info.mNativeRect.mMinY);
            }

            byte[] pixels = { 255, 0, 0, 0, 255, 0, 0, 0, /* row 2 */ 0, 0, 255, 9, 9, 9, 0, 0 };
            IntPtr data = Marshal.AllocCoTaskMem(pixels.Length);
            Marshal.Copy(pixels, 0, data, pixels.Length);
            // Each row has 2 pixels × 3 bands × 8 bits = 6 bytes of data padded to mBytesPerRow 8,
            // so the 16-byte buffer holds exactly 2 rows.
            var raster = new GM_RasterLayout_t { mTopLeft = P(0, 2), mXPixelSize = 1, mYPixelSize = 1, mPixelWidth = 2, mPixelHeight = 2, mNumBands = 3, mBitsPerBand = 8, mBytesPerRow = 8 };
            using (GM_Layer_t layer = GM_Layer_t.CreateCustomRasterLayer("image", Geographic(), raster, data))
            {
                Marshal.FreeCoTaskMem(data);
                GM_LayerInfo_t info = layer.GetLayerInfo();
                Assert.True(info.mHasRasterData);
                Assert.Equal(2u, info.mPixelHeight);
            }
            // Without a buffer no grid layer is made, and null comes back instead of an exception.
            Assert.Null(GM_Layer_t.CreateCustomElevGridLayer("none", Geographic(), layout, IntPtr.Zero, null));
        }

        [Fact]
        public void FreeingAFeatureAfterItsLayerClosedIsHarmless()
        {
            // The layer stays outside a using block because it has to close while the feature is
            // still in use.
            GM_Layer_t layer = Sample();
            GM_AreaFeature_t area = layer.GetAreaFeature(0);
            layer.Close();
            // The feature's data is still readable after Close: vertex 1 is (30, 0).
            Assert.Equal(30.0, area.mPointList[1].mX);
            // A second Dispose must not throw.
            area.Dispose();
            area.Dispose();
        }
    }
}
