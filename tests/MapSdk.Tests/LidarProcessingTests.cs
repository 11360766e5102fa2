using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using GlobalMapper;
using GlobalMapper.Lidar;
using GlobalMapper.Types;
using Xunit;

namespace MapSdk.Tests
{
    /// <summary>Clouds in UTM zone 13 (also the current projection), so distances are in metres.</summary>
    public class LidarProcessingTests : IClassFixture<TestFiles>, IDisposable
    {
        /// <summary>
        /// Cloud coordinates are offsets from this origin. 500000 is the UTM false easting, so
        /// points lie on the zone's central meridian.
        /// </summary>
        private const double X0 = 500000, Y0 = 4000000;
        private readonly TestFiles mFiles;
        private readonly GM_Projection_t mUtm;

        public LidarProcessingTests(TestFiles aFiles)
        {
            mFiles = aFiles;
            // Clears settings left by earlier tests before setting UTM zone 13N (EPSG 32613).
            // Dispose restores the defaults so later tests do not inherit UTM.
            GM_Utility.RestoreDefaultSettings();
            GM_Projection_t.LoadProjectionFromEPSGCode(32613, out mUtm);
            GM_Utility.SetProjectionEx(mUtm, null, null);
        }

        public void Dispose()
        {
            GM_Utility.RestoreDefaultSettings();
        }

        /// <summary>A cloud of (x, y, z) triples, in metres from the origin.</summary>
        private GM_Layer_t Cloud(string aName, params double[] aXyz)
        {
            var text = new StringBuilder();
            // Invariant culture keeps '.' as the decimal mark so it cannot clash with the comma
            // separator. The array length must be a multiple of 3.
            for (int i = 0; i < aXyz.Length; i += 3)
                text.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X0 + aXyz[i], Y0 + aXyz[i + 1], aXyz[i + 2]));
            return GM_Layer_t.LoadLayer(mFiles.Write(aName + ".xyz", text.ToString()));
        }

        /// <summary>Flat ground at 100 m, 21 x 21 points a metre apart, with a 6 m box over 7..13 and a lone point at 400 m.</summary>
        private GM_Layer_t BoxOnGround()
        {
            // There are 21 * 21 = 441 points. The roof covers 7..13 inclusive, 7 * 7 = 49 points,
            // spanning 6 m each way at 106 m, 6 m above the ground.
            var xyz = (from x in Enumerable.Range(0, 21)
                       from y in Enumerable.Range(0, 21)
                       let roof = x >= 7 && x <= 13 && y >= 7 && y <= 13
                       select new double[] { x, y, roof ? 106 : 100 }).SelectMany(p => p).ToList();
            // The lone point sits 300 m above the ground and is expected to be classed as high
            // noise.
            xyz.AddRange(new double[] { 0.5, 20.5, 400 });
            return Cloud("box", xyz.ToArray());
        }

        private static int[] ClassCounts(GM_Layer_t aCloud)
        {
            // The class counts are indexed by class code, which the tests use as array positions.
            aCloud.GetLayerLidarStats(out GM_LidarStats_t stats, null);
            return stats.mClassStats.Select(s => (int)s.mCount).ToArray();
        }

        [Fact]
        public void NoiseGroundAndABuildingAreClassified()
        {
            using (GM_Layer_t cloud = BoxOnGround())
            {
                var layers = new GM_LayerList_t(cloud, true);
                GM_LidarQuery_t.CreateLidarQuery(layers, null, null, out GM_LidarQuery_t all, out ulong count);
                using (all)
                    Assert.Equal(GM_Error_t32.Error_None, GM_LidarClassify_t.LidarClassifyNoiseFromQuery(all, new GM_ClassifyNoiseSetup_t(GM_ClassifyNoiseFlags_t32.ClassifyNoise_Defaults)));
                Assert.Equal(GM_Error_t32.Error_None, GM_LidarClassify_t.LidarClassifyGround(layers, new GM_ClassifyGroundSetup_t(0)));
                Assert.Equal(GM_Error_t32.Error_None, GM_LidarClassify_t.LidarClassifyBuildingVeg(layers, new GM_ClassifyNonGroundSetup_t(0)));

                int[] counts = ClassCounts(cloud);
                Assert.Equal(1, counts[(int)GM_LidarClass_t8.LidarClass_HighNoise]);
                // Ground is all points except the 49 roof points; the noise point lies outside the
                // grid count of 441.
                Assert.Equal(441 - 49, counts[(int)GM_LidarClass_t8.LidarClass_Ground]);
                Assert.Equal(49, counts[(int)GM_LidarClass_t8.LidarClass_Building]);
                Assert.Equal(0, counts[(int)GM_LidarClass_t8.LidarClass_HighVeg]);
            }
            // The graph setup's default minimum cluster size (10) leaves a lone point 5 m above a patch unclassified.
            using (GM_Layer_t patch = Cloud("patch", Enumerable.Range(0, 25).SelectMany(i => new double[] { i % 5, i / 5, 100 }).Concat(new double[] { 2.5, 2.5, 105 }).ToArray()))
            {
                var layers = new GM_LayerList_t(patch, true);
                GM_LidarClassify_t.LidarClassifyGround(layers, new GM_ClassifyGroundSetup_t(0));
                Assert.Equal(GM_Error_t32.Error_None, GM_LidarClassify_t.LidarClassifyGraph(layers, new GM_ClassifyGraphSetup_t(0)));
                Assert.Equal(0, ClassCounts(patch)[(int)GM_LidarClass_t8.LidarClass_HighVeg]);
            }
        }

        [Fact]
        public void ABuildingOutlineIsExtractedIntoTheCallersList()
        {
            using (GM_Layer_t cloud = BoxOnGround())
            {
                var layers = new GM_LayerList_t(cloud, true);
                GM_LidarClassify_t.LidarClassifyGround(layers, new GM_ClassifyGroundSetup_t(0));
                GM_LidarClassify_t.LidarClassifyBuildingVeg(layers, new GM_ClassifyNonGroundSetup_t(0));

                var setup = new GM_LidarExtractSetup_t(0) { mTypes = GM_LidarExtractType_t32.LidarExtract_Buildings };
                // The caller supplies an empty list that receives the extracted layers, which are
                // disposed with it.
                var output = new GM_LidarExtractOutput_t(new GM_LayerList_t());
                Assert.Equal(GM_Error_t32.Error_None, GM_LidarExtract_t.LidarExtractFeatures(layers, setup, output));
                using (output.mExtractedLayers)
                {
                    Assert.Equal(new[] { "Building Outlines", "Building Footprints" }, output.mExtractedLayers.ToArray().Select(l => l.GetLayerInfo().mDescription));
                    GM_AreaFeature_t roof = output.mExtractedLayers[0].GetAreaFeature(0);
                    GM_Utility.CalcEnclosedArea(roof.mPointList, null, out double area);
                    // The roof spans 6 m by 6 m, giving 36 square metres.
                    Assert.Equal(36.0, area, 6);
                    // The height is 106 - 100 m, written with two decimals.
                    Assert.Equal("6.00", roof.mFeatureInfo.mAttrList.Single(a => a.mName == "HEIGHT").mVal);
                    Assert.Equal(1u, output.mExtractedLayers[1].GetLayerInfo().mNumAreas);
                }
            }
        }

        [Fact]
        public void PointsTakeImageColoursAndDensePatchesThinToOnePointPerCell()
        {
            byte[] pixels = { 255, 0, 0, 0, 0, 255, 0, 0 };      // red, then blue
            IntPtr data = Marshal.AllocCoTaskMem(pixels.Length);
            Marshal.Copy(pixels, 0, data, pixels.Length);
            // Two 10 m pixels cover X0..X0+20 in one row from Y0 to Y0+10. The rows are padded to
            // 8 bytes.
            var layout = new GM_RasterLayout_t { mTopLeft = new GM_Point_t { mX = X0, mY = Y0 + 10 }, mXPixelSize = 10, mYPixelSize = 10, mPixelWidth = 2, mPixelHeight = 1, mNumBands = 3, mBitsPerBand = 8, mBytesPerRow = 8 };
            using (GM_Layer_t image = GM_Layer_t.CreateCustomRasterLayer("two colours", mUtm, layout, data))
            using (GM_Layer_t cloud = Cloud("colour", 2, 5, 1, 8, 5, 1, 12, 5, 1, 18, 5, 1))
            {
                Marshal.FreeCoTaskMem(data);
                var setup = new GM_LidarColorizeSetup_t();
                Assert.Equal(GM_Error_t32.Error_None, GM_LidarUtil_t.LidarColorize(cloud, new GM_LayerList_t(image, true), 1, setup));
                Assert.Equal(4ul, setup.mNumModifiedPoints);
                // Points 1 and 2 sit at x = 8 and x = 12, on either side of the pixel boundary at
                // 10.
                cloud.GetLidarPoint(1, out GM_LidarPoint_t left, 0, null);
                cloud.GetLidarPoint(2, out GM_LidarPoint_t right, 0, null);
                // The 8-bit value 255 reads back scaled to the 16-bit 65535.
                Assert.Equal(new[] { 65535, 0, 0 }, new int[] { left.mRed, left.mGreen, left.mBlue });
                Assert.Equal(new[] { 0, 0, 65535 }, new int[] { right.mRed, right.mGreen, right.mBlue });
            }

            // Two 5 x 5 patches 0.2 m apart, 100 m from each other: cells of 5 x 0.2 m hold one patch each.
            var dense = (from patch in new[] { 0, 100.1 } from i in Enumerable.Range(0, 5) from j in Enumerable.Range(0, 5)
                         select new double[] { patch + i * 0.2, j * 0.2, 50 + i }).SelectMany(p => p).ToArray();
            using (GM_Layer_t cloud = Cloud("dense", dense))
            {
                var thin = new GM_LidarSpatialThinSetup_t("thinned") { mResMult = 5, mThinAlg = GM_SpatialThinAlg_t8.ThinAlg_Min };
                Assert.Equal(GM_Error_t32.Error_None, GM_LidarUtil_t.LidarThin(cloud, ref thin));
                // Each patch of 25 points thins to one, so 50 - 2 = 48 are deleted.
                Assert.Equal(48ul, thin.mDeletedCount);
                using (GM_Layer_t thinned = thin.mThinnedLayer)
                {
                    Assert.Equal(2ul, thinned.GetLayerInfo().mNumLidarPoints);
                    thinned.GetLidarPoint(0, out GM_LidarPoint_t lowest, 0, null);
                    // ThinAlg_Min keeps each cell's lowest point, which is at 50 m.
                    Assert.Equal(50f, lowest.mElevMeters);
                }
            }
        }

        [Fact]
        public void ChangedPointsAndSwathDifferencesAreFound()
        {
            // The before cloud is four corners of a 1 m square at 10 m. The after cloud adds a
            // centre point at 15 m, the only new point.
            double[] before = { 0, 0, 10, 1, 0, 10, 0, 1, 10, 1, 1, 10 };
            using (GM_Layer_t old = Cloud("before", before))
            using (GM_Layer_t now = Cloud("after", before.Concat(new double[] { 0.5, 0.5, 15 }).ToArray()))
            {
                var compare = new GM_LidarCompareSetup_t(GM_LidarCompareFlags_t32.LidarCompare_CreateNewLayers) { mMaxDistResMult = 2, mNewLayerDesc = "new" };
                Assert.Equal(GM_Error_t32.Error_None, GM_LidarUtil_t.LidarCompare(new GM_LayerList_t(old, true), 1, new GM_LayerList_t(now, true), 1, ref compare));
                using (compare.mNewComparePointsLayer)
                {
                    compare.mNewComparePointsLayer.GetLidarPoint(0, out GM_LidarPoint_t added, 0, null);
                    Assert.Equal(1ul, compare.mNewComparePointsLayer.GetLayerInfo().mNumLidarPoints);
                    Assert.Equal(15f, added.mElevMeters);
                }
            }

            // Two swaths over the same ground, the second (point source 2) half a metre higher.
            double[] ground = (from x in Enumerable.Range(0, 4) from y in Enumerable.Range(0, 4) select new double[] { x, y, 20 }).SelectMany(p => p).ToArray();
            using (GM_Layer_t first = Cloud("swath1", ground))
            using (GM_Layer_t second = Cloud("swath2", ground.Select((v, i) => i % 3 == 2 ? v + 0.5 : v).ToArray()))
            {
                GM_LidarQuery_t.CreateLidarQuery(new GM_LayerList_t(second, true), null, null, out GM_LidarQuery_t query, out ulong count);
                using (query)
                    query.UpdatePoints(GM_LidarFieldMask_t32.LidarField_SourceID, new GM_LidarPoint_t { mSourceId = 2 }, null);
                string bmp = mFiles.Path_("swaths.bmp");
                GM_Layer_t output = null;
                Assert.Equal(GM_Error_t32.Error_None, GM_LidarUtil_t.CreateSwathSeparationImage(bmp, null, ref output));
                using (output)
                {
                    Assert.NotNull(output);
                    Assert.True(output.GetLayerInfo().mHasRasterData);
                    // A .bpw world file is written alongside the bitmap.
                    Assert.True(File.Exists(bmp) && File.Exists(mFiles.Path_("swaths.bpw")));
                    using (var picture = new Bitmap(bmp))
                        Assert.NotEqual(Color.FromArgb(255, 0, 0, 0), picture.GetPixel(0, 0));
                }
            }
        }

        [Fact]
        public void PixelsBecomePointsPlacedByAControlPoint()
        {
            string folder = Path.Combine(mFiles.Folder, "photos");
            Directory.CreateDirectory(folder);
            // The image is 4 x 3 pixels, giving 12 points. The left two columns are red.
            using (var photo = new Bitmap(4, 3))
            {
                for (int x = 0; x < 4; x++)
                    for (int y = 0; y < 3; y++)
                        photo.SetPixel(x, y, x < 2 ? Color.Red : Color.Blue);
                photo.Save(Path.Combine(folder, "a.png"), ImageFormat.Png);
            }
            // Drops the UTM projection set in the constructor before running pixels-to-points.
            GM_Utility.RestoreDefaultSettings();
            var setup = new GM_P2PSetup_t();
            Assert.Equal(GM_Error_t32.Error_None, GM_PixelsToPoints_t.PixelsToPointsInitSetup(ref setup));
            // These initial values are checked before the mask is changed to match the PNG written
            // above.
            Assert.Equal("*.jpg", setup.mImageFilenameMask);
            Assert.Equal(GM_P2PFlags_t32.P2P_Default, setup.mFlags);

            var pixel = new GM_P2PImagePixel_t("a.png") { mPixelPos = new GM_Point_t { mX = 0, mY = 0 } };
            // Ties pixel (0, 0) of a.png to longitude -105, latitude 40 at 1600 m. The count below
            // must match the one control point given.
            setup.mControlPointList = new GM_P2PControlPoint_t("corner", pixel, 1) { mLatLonPos = new GM_Point3D_t { mX = -105, mY = 40, mElev = 1600 } };
            setup.mControlPointCount = 1;
            setup.mImageFolder = folder;
            setup.mImageFilenameMask = "*.png";
            setup.mCloudLayerDesc = "cloud";
            setup.mImageLayerDesc = "ortho";
            setup.mLogFileFolder = mFiles.Folder;
            Assert.Equal(GM_Error_t32.Error_None, GM_PixelsToPoints_t.PixelsToPoints(ref setup));
            using (GM_Layer_t cloud = setup.mCloudLayerHandle)
            using (GM_Layer_t ortho = setup.mImageLayerHandle)
            {
                Assert.Equal(12ul, cloud.GetLayerInfo().mNumLidarPoints);
                cloud.GetLidarPoint(0, out GM_LidarPoint_t corner, 0, null);
                Assert.Equal(-105.0, corner.mPos.mX, 9);
                Assert.Equal(40.0, corner.mPos.mY, 9);
                Assert.Equal(1600f, corner.mElevMeters);
                // Pixel (0, 0) is red, scaled to 16 bits.
                Assert.Equal(65535, corner.mRed);
                // The cloud file holds one line per point.
                Assert.Equal(12, File.ReadAllLines(setup.mCloudLayerFilename).Length);
                Assert.True(File.Exists(setup.mImageLayerFilename) && File.Exists(setup.mReportFilename));
                Assert.Equal("Scene(s) Aligned 100.00%", setup.mResultsStr);
            }
        }

        [Fact]
        public void NoPointsOrNoTypeChosenAreRefused()
        {
            using (GM_Layer_t empty = GM_Layer_t.CreateCustomVectorLayer("no points", mUtm))
            {
                var layers = new GM_LayerList_t(empty, true);
                // A vector layer with no lidar points counts as no lidar layer loaded.
                Assert.Equal(GM_Error_t32.Error_NoLidarLayersLoaded, GM_LidarClassify_t.LidarClassifyGround(layers, new GM_ClassifyGroundSetup_t(0)));
                GM_LidarQuery_t.CreateEmptyLidarQuery(out GM_LidarQuery_t nothing);
                using (nothing)
                    Assert.Equal(GM_Error_t32.Error_NoLidarLayersLoaded, GM_LidarClassify_t.LidarClassifyNoiseFromQuery(nothing, new GM_ClassifyNoiseSetup_t(GM_ClassifyNoiseFlags_t32.ClassifyNoise_Defaults)));
            }
            using (GM_Layer_t cloud = BoxOnGround())
            {
                var layers = new GM_LayerList_t(cloud, true);
                // A setup with no extract types, and an output with no layer list, is refused.
                Assert.Equal(GM_Error_t32.Error_InvalidParam, GM_LidarExtract_t.LidarExtractFeatures(layers, new GM_LidarExtractSetup_t(0), new GM_LidarExtractOutput_t()));
                Assert.Equal(GM_Error_t32.Error_InvalidParam, GM_LidarClassify_t.LidarClassifyBuildingVeg(layers));
                Assert.Equal(GM_Error_t32.Error_InvalidParam, GM_LidarClassify_t.LidarClassifyPolePower(layers, new GM_ClassifyPolePowerSetup_t(0)));
            }
        }
    }
}
