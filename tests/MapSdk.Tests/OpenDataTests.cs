/*
 * Tests opening data files as layers: delimited point text, a described ASCII text format, an
 * ASCII elevation grid, and rasters or vectors placed by ground control points. It also covers the
 * failures for missing or unsupported files and the file chooser. Each test writes its input
 * through the shared TestFiles fixture and reads back the layer's info (counts, extents, elevation
 * range) to check how the data was interpreted. Grid supplies a 3-by-2 grid shared by the grid and
 * rectification tests.
 */
using System;
using System.Linq;
using GlobalMapper;
using GlobalMapper.Types;
using Xunit;

namespace MapSdk.Tests
{
    public class OpenDataTests : IClassFixture<TestFiles>
    {
        private readonly TestFiles mFiles;

        public OpenDataTests(TestFiles aFiles)
        {
            mFiles = aFiles;
        }

        /// <summary>
        /// Three columns and two rows of 10-unit cells from corner (100, 200) span x 100 to 130 and
        /// y 200 to 220. The -9999 cell is no-data.
        /// </summary>
        private string Grid()
        {
            return mFiles.Write("grid.asc",
                "ncols 3\nnrows 2\nxllcorner 100\nyllcorner 200\ncellsize 10\nNODATA_value -9999\n" +
                "1 2 3\n4 -9999 6\n");
        }

        [Fact]
        public void LoadedPointsAreListedDescribedAndClosed()
        {
            // The first row holds column names, so only the three rows below it become points.
            string path = mFiles.Write("towns.csv", "x,y,name\n-105.5,40.25,Alpha\n-104.0,39.5,Beta\n-106.25,41.0,Gamma\n");
            GM_Layer_t layer = GM_Layer_t.LoadLayer(path);

            GM_LayerInfo_t info = layer.GetLayerInfo();
            Assert.Equal("towns.csv", info.mDescription);
            Assert.Equal(path, info.mFilename);
            Assert.Equal(3u, info.mNumPoints);
            Assert.Equal(0u, info.mNumLines + info.mNumAreas);
            Assert.True(info.mHasVectorData);
            Assert.False(info.mHasRasterData);
            // The native rectangle is the min and max of the point coordinates: x from -106.25 to
            // -104.0, y from 39.5 to 41.0.
            Assert.Equal(-106.25, info.mNativeRect.mMinX);
            Assert.Equal(-104.0, info.mNativeRect.mMaxX);
            Assert.Equal(39.5, info.mNativeRect.mMinY);
            Assert.Equal(41.0, info.mNativeRect.mMaxY);

            using (GM_LayerList_t loaded = GM_LayerList_t.GetLoadedLayerList())
            {
                // The path written above identifies this layer among all loaded layers.
                Assert.Contains(loaded.ToArray(), l => l.GetLayerInfo().mFilename == path);
            }
            // Disposing the loaded list closed the layer; closing it again through its own wrapper
            // is harmless and its info is gone.
            Assert.Null(layer.GetLayerInfo());
            // These two results depend on their order: the first Close reports the already-closed
            // layer as invalid, and the second returns no error.
            Assert.Equal(GM_Error_t32.Error_InvalidLayer, layer.Close());
            Assert.Equal(GM_Error_t32.Error_None, layer.Close());
        }

        [Fact]
        public void MissingOrUnknownFilesThrow()
        {
            // A missing file and an unrecognised extension fail with different error codes.
            var missing = Assert.Throws<GM_Exception>(() => GM_Layer_t.LoadLayer(mFiles.Path_("none.csv")));
            Assert.Equal(GM_Error_t32.Error_LoadError, missing.ErrorCode);
            string unknown = mFiles.Write("notes.doc", "1,2\n");
            var unsupported = Assert.Throws<GM_Exception>(() => GM_LayerList_t.LoadLayerList(unknown, 0));
            Assert.Equal(GM_Error_t32.Error_NotSupported, unsupported.ErrorCode);
            // The constructor keeps the failed load: a closed layer.
            using (var failed = new GM_Layer_t(mFiles.Path_("none.csv")))
            {
                // The constructor does not throw on a missing file. The failure shows only through
                // Closed.
                Assert.True(failed.Closed);
            }
        }

        [Fact]
        public void FormatInfoChoosesDelimiterHeaderOrderAndImportType()
        {
            // The blank row between the second and third records splits the four records into two
            // line features.
            string path = mFiles.Write("track.txt", "id;lat;lon;elev\n1;10;20;5\n2;11;22;6\n\n3;12;24;7\n4;13;26;8\n");
            // The id column is skipped, latitude is read before longitude, the fourth column is
            // kept as elevation, x is scaled by 2 and y is offset by 100.
            var format = new GM_AsciiFormatInfo_t
            {
                mCoordDelim = GM_AsciiCoordDelim_t8.AsciiDelim_Semicolon,
                mColumnHeadersInFirstRow = true,
                mColumnsToSkip = 1,
                mCoordOrder = GM_AsciiCoordOrder_t8.AsciiCoordOrder_YFirst,
                mIncludeElevCoords = true,
                mImportType = GM_AsciiImportType_t8.AsciiImport_Vector,
                mScaleX = 2.0,
                mOffsetY = 100.0,
            };
            using (GM_Layer_t layer = GM_Layer_t.LoadGenericAsciiTextLayer(path, 0, format, null))
            {
                GM_LayerInfo_t info = layer.GetLayerInfo();
                Assert.Equal(2u, info.mNumLines);
                Assert.Equal(0u, info.mNumPoints);
                // Longitudes 20 to 26 doubled give x from 40 to 52. Latitudes 10 to 13 plus 100
                // give y from 110 to 113.
                Assert.Equal(40.0, info.mNativeRect.mMinX);
                Assert.Equal(52.0, info.mNativeRect.mMaxX);
                Assert.Equal(110.0, info.mNativeRect.mMinY);
                Assert.Equal(113.0, info.mNativeRect.mMaxY);
                Assert.Equal(5f, info.mMinElevation);
                Assert.Equal(8f, info.mMaxElevation);
            }
            // Without the header flag the header row is no record, and with a comma delimiter no
            // line holds two coordinates: nothing loads.
            format.mColumnHeadersInFirstRow = false;
            format.mCoordDelim = GM_AsciiCoordDelim_t8.AsciiDelim_Comma;
            var ex = Assert.Throws<GM_Exception>(() => GM_Layer_t.LoadGenericAsciiTextLayer(path, 0, format, null));
            Assert.Equal(GM_Error_t32.Error_LoadError, ex.ErrorCode);
        }

        [Fact]
        public void AsciiGridLoadsAsAnElevationGrid()
        {
            using (GM_Layer_t layer = GM_Layer_t.LoadLayer(Grid()))
            {
                GM_LayerInfo_t info = layer.GetLayerInfo();
                Assert.True(info.mHasRasterData);
                Assert.Equal(3u, info.mPixelWidth);
                Assert.Equal(2u, info.mPixelHeight);
                Assert.Equal(10.0, info.mPixelSizeX);
                // The -9999 cell is left out of the elevation range, which runs from 1 to 6.
                Assert.Equal(1f, info.mMinElevation);
                Assert.Equal(6f, info.mMaxElevation);
                Assert.Equal(130.0, info.mNativeRect.mMaxX);
                Assert.Equal(220.0, info.mNativeRect.mMaxY);
            }
        }

        [Fact]
        public void ControlPointsPlaceARectifiedOrRepositionedLayer()
        {
            var proj = new GM_Projection_t();
            // Pixel (0,0) maps to (1000, 5000), and each pixel moves ground by +100 in x and -100
            // in y. The 3-by-2 grid therefore covers x 1000 to 1300 and y 4800 to 5000.
            var gcps = new[]
            {
                new GM_GroundControlPoint_t { PixelX = 0, PixelY = 0, GroundX = 1000, GroundY = 5000 },
                new GM_GroundControlPoint_t { PixelX = 3, PixelY = 0, GroundX = 1300, GroundY = 5000 },
                new GM_GroundControlPoint_t { PixelX = 0, PixelY = 2, GroundX = 1000, GroundY = 4800 },
            };
            // A missing file makes rectified loading throw before any fit is tried.
            Assert.Throws<GM_Exception>(() => GM_Layer_t.LoadRectifiedLayer(mFiles.Path_("none.asc"), 0, gcps, proj));
            using (GM_Layer_t layer = GM_Layer_t.LoadRectifiedLayer(Grid(), 0, gcps, proj))
            {
                GM_LayerInfo_t info = layer.GetLayerInfo();
                Assert.Equal(1000.0, info.mNativeRect.mMinX, 6);
                Assert.Equal(1300.0, info.mNativeRect.mMaxX, 6);
                Assert.Equal(4800.0, info.mNativeRect.mMinY, 6);
                Assert.Equal(5000.0, info.mNativeRect.mMaxY, 6);
                Assert.Equal(3, info.mControlPoints.Length);

                // Two points on one vertical line leave the fit undetermined.
                Assert.Equal(GM_Error_t32.Error_RectifyError, layer.RepositionLayer(gcps.Take(1).Concat(gcps.Skip(2)).ToArray(), proj));
                // A null projection is refused as a bad parameter even though the points
                // themselves would fit.
                Assert.Equal(GM_Error_t32.Error_InvalidParam, layer.RepositionLayer(gcps, null));
            }

            // Each fit places the coordinates a vector layer was loaded with, however often it is moved.
            using (GM_Layer_t points = GM_Layer_t.LoadLayer(mFiles.Write("moved.csv", "10,19.5\n13.5,23\n")))
            {
                // Loaded coordinates serve as the pixel side of each control point. The first fit
                // maps (10, 19.5)–(13.5, 23) onto (0, 0)–(7, 7).
                var move = new[]
                {
                    new GM_GroundControlPoint_t { PixelX = 10, PixelY = 19.5, GroundX = 0, GroundY = 0 },
                    new GM_GroundControlPoint_t { PixelX = 13.5, PixelY = 23, GroundX = 7, GroundY = 7 },
                };
                Assert.Equal(GM_Error_t32.Error_None, points.RepositionLayer(move, proj));
                // The second fit is a pure shift of +90 in x and +180.5 in y from the loaded
                // coordinates. The expected rectangle therefore holds only if the fit starts from
                // the loaded coordinates, not from the result of the first move.
                move[0].GroundX = 100; move[0].GroundY = 200; move[1].GroundX = 103.5; move[1].GroundY = 203.5;
                Assert.Equal(GM_Error_t32.Error_None, points.RepositionLayer(move, proj));
                GM_Rectangle_t moved = points.GetLayerInfo().mNativeRect;
                Assert.Equal(new[] { 100, 200, 103.5, 203.5 }, new[] { moved.mMinX, moved.mMinY, moved.mMaxX, moved.mMaxY }.Select(v => Math.Round(v, 6)));
            }
        }

        [Fact]
        public void SelectFileOffersTheFirstMatchingFile()
        {
            mFiles.Write("b.csv", "1,2\n");
            mFiles.Write("a.csv", "3,4\n");
            // b.csv is written first, yet a.csv is returned, so the choice does not follow the
            // order in which files were written.
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.SelectFile(out string chosen, "CSV (*.csv)|*.csv|", mFiles.Folder, IntPtr.Zero));
            Assert.Equal(mFiles.Path_("a.csv"), chosen);
            // No .shp file is written to the folder, so nothing matches and the call reports that
            // it was canceled.
            Assert.Equal(GM_Error_t32.Error_OperationCanceled, GM_Utility.SelectFile(out chosen, "Shapes|*.shp|", mFiles.Folder, IntPtr.Zero));
            Assert.Contains("*.asc", GM_Utility.GetFilterString());
        }
    }
}
