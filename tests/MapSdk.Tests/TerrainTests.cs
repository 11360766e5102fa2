/*
 * Builds small float elevation grids in memory and checks terrain queries and products against
 * values worked out by hand. These cover elevations and colours, profiles, lines of sight, view
 * sheds, cut and fill, area statistics, contours, grid combining, equal-value areas, gridding from
 * points, density, watersheds and roughness. Grid turns a row-major float array into a layer of 10
 * m cells anchored at X0, Y0, and Plane fills such a grid with a slope rising eastwards. P turns
 * east/south offsets from that corner into map points. The constructor restores defaults and makes
 * the UTM projection current, and Dispose restores defaults again, so each test starts from the
 * same global state.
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
    /// <summary>
    /// Grids in UTM zone 13 (the current projection for these tests) with 10 m cells whose
    /// top-left corner is at (500000, 4000100).
    /// </summary>
    public class TerrainTests : IDisposable
    {
        /// <summary>
        /// Rows run south from Y0, so row r covers Y0 - 10r down to Y0 - 10(r + 1), and column c
        /// covers X0 + 10c to X0 + 10(c + 1).
        /// </summary>
        private const double X0 = 500000, Y0 = 4000100;
        private readonly GM_Projection_t mUtm;

        public TerrainTests()
        {
            GM_Utility.RestoreDefaultSettings();
            // The loaded projection serves both as each grid's projection and as the current one,
            // so every coordinate in these tests is in its metres.
            GM_Projection_t.LoadProjectionFromEPSGCode(32613, out mUtm);
            GM_Utility.SetProjectionEx(mUtm, null, null);
        }

        public void Dispose()
        {
            GM_Utility.RestoreDefaultSettings();
        }

        /// <summary>
        /// Cast on a two-dimensional array walks it row by row, so flat holds row 0 first and the
        /// array's first index becomes the grid's Y sample. Each float takes 4 bytes in the
        /// unmanaged buffer. aNoData marks cells without a value and is -9999 unless given.
        /// </summary>
        private GM_Layer_t Grid(float[,] aValues, float aNoData = -9999)
        {
            int rows = aValues.GetLength(0), cols = aValues.GetLength(1);
            float[] flat = aValues.Cast<float>().ToArray();
            IntPtr data = Marshal.AllocCoTaskMem(flat.Length * 4);
            Marshal.Copy(flat, 0, data, flat.Length);
            var layout = new GM_GridLayout_t { mTopLeft = new GM_Point_t { mX = X0, mY = Y0 }, mXSpacing = 10, mYSpacing = 10, mNumSamplesX = cols, mNumSamplesY = rows, mValType = GM_BandValType_t8.VAL_F32, mNoDataValue = aNoData };
            GM_Layer_t layer = GM_Layer_t.CreateCustomElevGridLayer("grid", mUtm, layout, data, null);
            Marshal.FreeCoTaskMem(data);
            return layer;
        }

        /// <summary>A plane rising 1 m per metre eastwards: each cell holds the x of its centre from X0.</summary>
        private GM_Layer_t Plane(int aCols = 10, int aRows = 10)
        {
            // values[r, c] = c * 10 + 5 is the distance east of X0 to the centre of column c (5,
            // 15, 25, ...), the same in every row.
            var values = new float[aRows, aCols];
            for (int r = 0; r < aRows; r++)
                for (int c = 0; c < aCols; c++)
                    values[r, c] = c * 10 + 5;
            return Grid(values);
        }

        private static GM_Point_t P(double aX, double aY)
        {
            // Offsets run east and south of the corner: P(15, 25) is the centre of column 1, row
            // 2.
            return new GM_Point_t { mX = X0 + aX, mY = Y0 - aY };
        }

        [Fact]
        public void ElevationsAndColoursAreReadFromTheGrid()
        {
            using (GM_Layer_t layer = Grid(new float[,] { { 0, 10, 20 }, { 30, 40, 50 }, { 60, 70, -9999 } }))
            {
                // X0 + 15, Y0 - 5 is the centre of row 0, column 1, so that cell's own value, 10,
                // comes back unblended.
                Assert.Equal(GM_Error_t32.Error_None, layer.GetLocationElevation(X0 + 15, Y0 - 5, out float elev));
                Assert.Equal(10f, elev);
                // Bilinear between the centres of the four top-left cells.
                Assert.Equal(GM_Error_t32.Error_None, layer.GetLocationElevation(X0 + 10, Y0 - 10, out elev));
                Assert.Equal(20f, elev);
                // The centre of the -9999 cell gives no data, as does a point 5 m west of the
                // grid.
                Assert.Equal(GM_Error_t32.Error_NoDataAtLocation, layer.GetLocationElevation(X0 + 25, Y0 - 25, out elev));
                Assert.Equal(GM_Error_t32.Error_NoDataAtLocation, layer.GetLocationElevation(X0 - 5, Y0 - 5, out elev));

                // The asserted 50 is values[1, 2], so the first index is the row and the second
                // the column. GetPixelBandValue(0, 1, 0) and the rectangle below follow the same
                // order.
                Assert.Equal(GM_Error_t32.Error_None, layer.GetPixelElevation(1, 2, out elev));
                Assert.Equal(50f, elev);
                // The last argument replaces no-data cells in the returned row, so the -9999 comes
                // back as -1.
                Assert.Equal(GM_Error_t32.Error_None, layer.GetPixelElevationRow(2, out float[] row, -1));
                Assert.Equal(new[] { 60f, 70f, -1f }, row);
                // Row 0 begins with the grid's lowest value, 0, which is drawn black.
                Assert.Equal(GM_Error_t32.Error_None, layer.GetPixelColorRow(0, out Color[] colors, Color.Red));
                Assert.Equal(Color.Black.ToArgb(), colors[0].ToArgb());
                Assert.Equal(GM_Error_t32.Error_None, layer.GetPixelColor(2, 1, out GM_Color_t white));
                Assert.Equal(255, white.mBlue);
                Assert.Equal(GM_Error_t32.Error_None, layer.GetLocationColor(X0 + 5, Y0 - 5, out GM_Color_t black));
                Assert.Equal(0, black.mRed);
                // The band value arrives as the raw bits of the 32-bit float held in an int, so
                // BitConverter reinterprets those bits to read 10.
                Assert.Equal(GM_Error_t32.Error_None, layer.GetPixelBandValue(0, 1, 0, out int bits));
                Assert.Equal(10f, BitConverter.ToSingle(BitConverter.GetBytes(bits), 0));

                // One float band for 2 x 1 pixels needs the 8 bytes allocated. The rectangle spans
                // pixel columns 1 to 3 of row 0, which hold 10 and 20.
                var layout = new GM_RasterLayout_t { mPixelWidth = 2, mPixelHeight = 1, mNumBands = 1, mValType = GM_BandValType_t8.VAL_F32 };
                IntPtr buf = Marshal.AllocCoTaskMem(8);
                Assert.Equal(GM_Error_t32.Error_None, GM_Layer_t.GetPixelDataInRect(layer, new GM_Rectangle_t { mMinX = 1, mMinY = 0, mMaxX = 3, mMaxY = 1 }, ref layout, buf));
                float[] got = new float[2];
                Marshal.Copy(buf, got, 0, 2);
                Marshal.FreeCoTaskMem(buf);
                Assert.Equal(new[] { 10f, 20f }, got);

                using (GM_Layer_t second = Grid(new float[,] { { 7, 7, 7 }, { 7, 7, 7 }, { 7, 7, 7 } }))
                using (var list = new GM_LayerList_t())
                {
                    list.Add(layer);
                    list.Add(second);
                    // The first layer with a value there answers.
                    Assert.Equal(GM_Error_t32.Error_None, list.GetLocationElevation(X0 + 25, Y0 - 25, out elev));
                    Assert.Equal(7f, elev);
                    Assert.Equal(GM_Error_t32.Error_None, list.GetLocationElevation(X0 + 5, Y0 - 5, out elev));
                    Assert.Equal(0f, elev);
                    list.Remove(layer);
                }
            }
            using (GM_Layer_t vectors = GM_Layer_t.CreateCustomVectorLayer("v", mUtm))
            {
                Assert.Equal(GM_Error_t32.Error_NotRasterLayer, vectors.GetPixelElevation(0, 0, out float elev));
            }
        }

        [Fact]
        public void ProfilesLinesOfSightViewShedsVolumesAndStatistics()
        {
            using (GM_Layer_t plane = Plane())
            {
                // Ten samples from the centre of column 0 to that of column 9, along the middle of
                // the grid, step 10 m and land on each cell centre: 5, 15, ..., 95.
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.GetPathProfile(plane, X0 + 5, Y0 - 50, X0 + 95, Y0 - 50, out float[] profile, 10, -1));
                Assert.Equal(Enumerable.Range(0, 10).Select(i => 5f + 10 * i), profile);

                double area = 0;
                var square = new[] { P(0, 0), P(40, 0), P(40, 40), P(0, 40) };
                // The square covers columns 0 to 3 of rows 0 to 3: 16 cells of 100 m2 each,
                // measured against a 20 m level.
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.CalcVolumeOfArea(plane, new GM_AreaVolumeParams_t { mPoints = square, mCutHeight = 20 }, out double cut, out double fill));
                // Columns of 5, 15 below 20 m and 25, 35 above: 4 cells of 100 m2 each a column.
                Assert.Equal(4 * 100 * (5 + 15), cut, 6);
                Assert.Equal(4 * 100 * (15 + 5), fill, 6);
                // CalcEnclosedArea works from the points alone: a 40 m square encloses 1600 m2.
                GM_Utility.CalcEnclosedArea(square, null, out area);
                Assert.Equal(1600.0, area, 6);

                // A 10 m corridor through the centres of row 4, with an absolute level of 50 m at
                // both ends. Columns 5 to 45 lie 45, 35, 25, 15 and 5 m below that level, and
                // columns 55 to 95 lie the same amounts above it. Each side therefore sums to 125
                // m times 100 m2.
                var line = new GM_LineVolumeParams_t { mPoints = new[] { P(5, 45), P(95, 45) }, mCutHeights = new[] { 50f, 50f }, mCutHeightsAbsolute = true, mCorridorWidth = 10 };
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.CalcVolumeAlongLine(plane, line, out cut, out fill));
                Assert.Equal(100 * (5 + 15 + 25 + 35 + 45), fill, 6);
                Assert.Equal(100 * (5 + 15 + 25 + 35 + 45), cut, 6);

                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.CalcAreaElevStats(new GM_LayerList_t(plane, true), out GM_AreaElevStats_t stats, square, 0, 0, null));
                // Sixteen cells valued 5 to 35 with mean 20. The plane rises 1 m per metre, so the
                // steepest slope is 45 degrees.
                Assert.Equal(16ul, stats.mNumSamples);
                Assert.Equal(5.0, stats.mMinElev);
                Assert.Equal(35.0, stats.mMaxElev);
                Assert.Equal(20.0, stats.mAvgElev);
                Assert.Equal(45.0, stats.mMaxSlope, 6);
                // A triangle wholly east of the 100 m wide grid holds no samples and is reported
                // as Error_NoDataAtLocation.
                Assert.Equal(GM_Error_t32.Error_NoDataAtLocation, GM_Utility.CalcAreaElevStats(new GM_LayerList_t(plane, true), out stats, new[] { P(200, 0), P(240, 0), P(240, 40) }, 0, 0, null));
            }

            // A ridge of 100 m down the middle column of a flat field blocks the view across it.
            var field = new float[5, 9];
            // Column 4 spans x 40 to 50, between the sight line's start at x 5 and its end at x
            // 85; every other cell stays 0.
            for (int r = 0; r < 5; r++)
                field[r, 4] = 100;
            using (GM_Layer_t ridge = Grid(field))
            {
                // Seventeen samples over the 80 m path fall every 5 m, so index 8 lands at x 45
                // inside the ridge. Eye and target stand 2 m above flat 0 m ground, so the 100 m
                // ridge leaves a clearance near -98. The line is first blocked at the ridge's west
                // edge, X0 + 40.
                var los = new GM_PathProfileLOSParams_t { mStartX = X0 + 5, mStartY = Y0 - 25, mEndX = X0 + 85, mEndY = Y0 - 25, mLOSFromHeight = 2, mLOSToHeight = 2, mListSize = 17, mDetailsStrMaxLen = 100 };
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.GetPathProfileLOS(ridge, ref los));
                Assert.True(los.mLOSMinClearance < -90);
                Assert.Equal(X0 + 40, los.mLOSFirstBlockedPos.mX, 6);
                Assert.StartsWith("Line of sight blocked", los.mDetailsStr);
                Assert.Equal(100f, los.mElevList[8]);
                // This path from x 5 to 35 stays west of the ridge. With earth curvature ignored,
                // the sight line keeps the full 2 m above the flat ground.
                los = new GM_PathProfileLOSParams_t { mStartX = X0 + 5, mStartY = Y0 - 25, mEndX = X0 + 35, mEndY = Y0 - 25, mLOSFromHeight = 2, mLOSToHeight = 2, mFlags = GM_PathProfileLOSFlags_t32.PathProfile_IgnoreEarthCurvature };
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.GetPathProfileLOSEx(new GM_LayerList_t(ridge, true), ref los));
                Assert.Equal(2f, los.mLOSMinClearance, 4);

                var shed = new GM_ViewShedParams_t { mCenterPoint = P(15, 25), mRadius = 200, mTransmitterHeight = 2, mReceiverHeight = 2, mColor = Color.Lime };
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.CalcViewShed(ridge, shed, out GM_Layer_t seen));
                using (seen)
                {
                    // Row 2 holds the observer at column 1. Column 0 and the ridge column 4 are
                    // lime (visible), while column 6 behind the ridge gets zero alpha.
                    Assert.Equal(GM_Error_t32.Error_None, seen.GetPixelColorRow(2, out Color[] row, Color.Empty));
                    Assert.Equal(Color.Lime.ToArgb(), row[0].ToArgb());
                    Assert.Equal(Color.Lime.ToArgb(), row[4].ToArgb());
                    Assert.Equal(0, row[6].A);
                    Assert.Equal(GM_RasterTypeFlags_t32.RasterType_ViewShed, seen.GetLayerInfo().mRasterTypeFlags);
                }
            }
            // A null layer and null parameters are rejected with Error_InvalidParam.
            Assert.Equal(GM_Error_t32.Error_InvalidParam, GM_Utility.CalcViewShed(null, null, out GM_Layer_t none));
        }

        [Fact]
        public void DerivedLayersHoldWhatTheirInputImplies()
        {
            using (GM_Layer_t plane = Plane(5, 3))
            {
                var parms = new GM_ContourParams_t { mContourInterval = 10, mDesc = "lines" };
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.GenerateContours(plane, parms, out GM_Layer_t contours));
                using (contours)
                {
                    // Levels 10, 20, 30, 40 between the five columns, two row pieces each.
                    GM_LayerInfo_t info = contours.GetLayerInfo();
                    Assert.Equal("lines", info.mDescription);
                    Assert.Equal(8u, info.mNumLines);
                    GM_LineFeature_t first = contours.GetLineFeature(0);
                    // The level-10 line runs where the plane equals 10, midway between the centres
                    // at 5 and 15, which is X0 + 10. Its ELEVATION attribute holds the level as
                    // text.
                    Assert.Equal(X0 + 10, first.mPointList[0].mX, 6);
                    Assert.Equal("10", first.mFeatureInfo.mAttrList.Single(a => a.mName == "ELEVATION").mVal);
                }

                // Adding the plane to itself doubles each cell: row 0, column 4 holds 45, so the
                // sum holds 90.
                var setup = new GM_GridCombineSetup_t { mLayer1 = plane, mLayer2 = plane, mCombineOp = GM_CombineOp_t8.CombineOp_Add };
                using (GM_Layer_t sum = GM_Layer_t.CombineTerrainLayers(setup, null))
                {
                    Assert.Equal(GM_Error_t32.Error_None, sum.GetPixelElevation(0, 4, out float v));
                    Assert.Equal(90f, v);
                }
                // mAddValue serves as the threshold, and a cell is kept only where the second
                // layer exceeds 30. Column 1's 15 becomes no data and column 3's 35 stays.
                setup.mCombineOp = GM_CombineOp_t8.CombineOp_KeepFirstIfSecondGTVal;
                setup.mAddValue = 30;
                using (GM_Layer_t kept = GM_Layer_t.CombineTerrainLayers(setup, null))
                {
                    Assert.Equal(GM_Error_t32.Error_NoDataAtLocation, kept.GetPixelElevation(0, 1, out float v));
                    Assert.Equal(GM_Error_t32.Error_None, kept.GetPixelElevation(0, 3, out v));
                    // Finding the overlap fills no gaps.
                    var overlap = new GM_GridCombineSetup_t { mLayer1 = plane, mLayer2 = kept, mFlags = GM_CombineOpFlags_t32.CombineOp_FindOverlap };
                    using (GM_Layer_t sum = GM_Layer_t.CombineTerrainLayers(overlap, null))
                        Assert.Equal(GM_Error_t32.Error_NoDataAtLocation, sum.GetPixelElevation(0, 1, out v));
                }

                var equal = new GM_EqualValueAreaSetup_t { mElevDist = 20, mValAttrName = "BAND" };
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.GenerateAreasFromEqualValues(plane, equal, out GM_Layer_t areas));
                using (areas)
                {
                    // Bins 0 (5, 15), 20 (25, 35) and 40 (45) in each of the three rows.
                    Assert.Equal(9u, areas.GetLayerInfo().mNumAreas);
                    Assert.Equal("20", areas.GetAreaFeature(1).mFeatureInfo.mAttrList[0].mVal);
                }
            }

            using (GM_Layer_t points = GM_Layer_t.CreateCustomVectorLayer("pts", mUtm))
            {
                // Four points at the corners of a 100 m square, with elevations 10, 20, 30 and 40
                // stored as ELEVATION attribute text.
                foreach (var (x, y, z) in new[] { (0.0, 0.0, 10f), (100.0, 0.0, 20f), (0.0, 100.0, 30f), (100.0, 100.0, 40f) })
                {
                    var p = new GM_PointFeature_t { mPos = P(x, y) };
                    p.mFeatureInfo.mAttrList = new[] { new GM_AttrValue_t { mName = "ELEVATION", mVal = z.ToString() } };
                    points.AddPointToVectorLayer(p, 0);
                }
                var gridSetup = new GM_GridGenSetup_t { mDesc = "idw", mXRes = 10, mYRes = 10 };
                // Gridding returns the elevation grid and a TIN; a TIN over four corner points has
                // two triangles.
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.GenerateElevationGrid(new GM_LayerList_t(points, true), gridSetup, out GM_Layer_t grid, out GM_Layer_t tin));
                using (grid)
                using (tin)
                {
                    // At a data point the grid keeps that point's value, 10. The middle point is
                    // equally far from all four, so it gets their mean, 25.
                    Assert.Equal(GM_Error_t32.Error_None, grid.GetLocationElevation(X0, Y0, out float corner));
                    Assert.Equal(10f, corner, 3);
                    Assert.Equal(GM_Error_t32.Error_None, grid.GetLocationElevation(X0 + 50, Y0 - 50, out float middle));
                    Assert.Equal(25f, middle, 3);
                    Assert.Equal(2u, tin.GetLayerInfo().mNumAreas);
                }

                var density = new GM_DensityGridParams_t { mKernelType = GM_DensityKernelType_t8.KernelType_Circle, mKernelRadius = 60, mXSpacing = 50, mYSpacing = 50 };
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.GenerateDensityGrid(points, density, out GM_Layer_t counts));
                using (counts)
                {
                    // The middle cell is 50 * sqrt(2) from all four points; a corner has only itself within 60 m.
                    Assert.Equal(GM_Error_t32.Error_None, counts.GetPixelElevation(1, 1, out float mid));
                    Assert.Equal(0f, mid);
                    Assert.Equal(GM_Error_t32.Error_None, counts.GetPixelElevation(0, 0, out float cornerCount));
                    Assert.Equal(1f, cornerCount);
                    Assert.Equal(GM_RasterTypeFlags_t32.RasterType_Density, counts.GetLayerInfo().mRasterTypeFlags);
                }
            }

            // A valley draining down its middle column.
            var valley = new float[5, 5];
            for (int r = 0; r < 5; r++)
                for (int c = 0; c < 5; c++)
                    valley[r, c] = Math.Abs(c - 2) * 10 + (4 - r);
            using (GM_Layer_t terrain = Grid(valley))
            {
                var ws = new GM_WatershedParams_t { mFlags = GM_WatershedFlags_32.Watershed_CreateAreas, mStreamThreshold = 5 };
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.GenerateWatershed(new GM_LayerList_t(terrain, true), ws, out GM_Layer_t streams, out GM_Layer_t basins, null));
                using (streams)
                using (basins)
                {
                    GM_LineFeature_t[] lines = Enumerable.Range(0, (int)streams.GetLayerInfo().mNumLines).Select(i => streams.GetLineFeature((uint)i)).ToArray();
                    Assert.NotEmpty(lines);
                    // Every stream starts on the centre line of column 2, X0 + 25, the valley
                    // floor.
                    Assert.All(lines, l => Assert.Equal(X0 + 25, l.mPointList[0].mX, 6));
                    Assert.Equal(5u, basins.GetLayerInfo().mNumAreas);
                }
            }

            using (GM_Layer_t cover = Grid(new float[,] { { 11, 41 }, { 82, 99 } }))
            {
                var rough = new GM_RoughnessGridParams_t { mTable = GM_RoughnessTable_t.Roughness_NLCD, mDesc = "z0" };
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.GenerateRoughnessGrid(cover, rough, out GM_Layer_t z0, null));
                using (z0)
                {
                    Assert.Equal(GM_Error_t32.Error_None, z0.GetPixelElevationRow(0, out float[] top, -1));
                    // Row 0's values 11 and 41 map through the NLCD table to 0.0002 and 1.0. The
                    // 99 at row 1, column 1 gets no value and reads as no data.
                    Assert.Equal(new[] { 0.0002f, 1.0f }, top);
                    Assert.Equal(GM_Error_t32.Error_NoDataAtLocation, z0.GetPixelElevation(1, 1, out float unknown));
                    Assert.Equal("z0", z0.GetLayerInfo().mDescription);
                }
                rough.mTable = GM_RoughnessTable_t.Roughness_VCF;
                // The VCF table is refused with Error_NotSupported.
                Assert.Equal(GM_Error_t32.Error_NotSupported, GM_Utility.GenerateRoughnessGrid(cover, rough, out GM_Layer_t none, null));
            }
        }
    }
}
