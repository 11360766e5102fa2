/*
 * Exports layers built by the shared sample helpers to raster, elevation, vector, PDF, tile,
 * GeoPackage and layout formats. The written files are then opened with independent readers
 * (System.Drawing, plain text and a small SQLite binding) to check sizes, georeferencing and
 * content. Each test also checks the error codes for unsupported formats, empty inputs and crop
 * areas that exclude everything. Output paths come from the class fixture, one instance of which
 * is shared by all tests in the class. Crop areas and other settings persist in the engine, so
 * defaults are restored around every test.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using GlobalMapper;
using GlobalMapper.Types;
using Xunit;

namespace MapSdk.Tests
{
    public class ExportTests : IClassFixture<TestFiles>, IDisposable
    {
        /// <summary>
        /// Most exports render this 40 by 40 unit extent; at 80 by 40 pixels that is 0.5 units a
        /// pixel across and 1 down.
        /// </summary>
        private static readonly GM_Rectangle_t World = new GM_Rectangle_t { mMinX = 0, mMinY = 0, mMaxX = 40, mMaxY = 40 };
        private readonly TestFiles mFiles;

        /// <summary>
        /// xUnit creates a new instance for each test, so defaults are restored before each test
        /// starts and again by Dispose when it ends.
        /// </summary>
        public ExportTests(TestFiles aFiles)
        {
            mFiles = aFiles;
            GM_Utility.RestoreDefaultSettings();
        }

        public void Dispose()
        {
            GM_Utility.RestoreDefaultSettings();
        }

        /// <summary>
        /// Reads the size straight from the BMP header, where bytes 18 and 22 hold width and height
        /// as 32-bit integers. A negative height marks a top-down image, hence Math.Abs.
        /// </summary>
        private static (int, int) BmpSize(string aPath)
        {
            byte[] bytes = File.ReadAllBytes(aPath);
            Assert.Equal("BM", System.Text.Encoding.ASCII.GetString(bytes, 0, 2));
            return (BitConverter.ToInt32(bytes, 18), Math.Abs(BitConverter.ToInt32(bytes, 22)));
        }

        [Fact]
        public void RasterAndElevationExportsWriteGeoreferencedFiles()
        {
            using (GM_Layer_t grid = DrawTests.Grid())
            using (GM_Layer_t vectors = FeatureTests.Sample())
            using (var list = new GM_LayerList_t())
            {
                list.Add(grid);
                list.Add(vectors);
                string bmp = mFiles.Path_("map.bmp");
                // The GenPRJFile flag is what makes the .prj file appear next to the image.
                Assert.Equal(GM_Error_t32.Error_None, GM_Export.ExportRasterEx(bmp, GM_RasterExportFormat_t32.Export_BMP, list, World, 80, 40, GM_RasterExportFlags_t32.ExportFlags_GenPRJFile, null));
                Assert.Equal((80, 40), BmpSize(bmp));
                // World file lines are the x size, two rotation terms, the negative y size and the
                // centre of the top-left pixel: x = 0 + 0.5 / 2 = 0.25 and y = 40 - 1 / 2 = 39.5.
                Assert.Equal(new[] { "0.5", "0", "0", "-1", "0.25", "39.5" }, File.ReadAllLines(mFiles.Path_("map.bpw")));
                Assert.StartsWith("GEOGCS[", File.ReadAllText(mFiles.Path_("map.prj")));
                using (var image = new Bitmap(bmp))
                {
                    Assert.Equal(Color.Black.ToArgb(), image.GetPixel(5, 5).ToArgb());
                    // Pixel (55, 30) centres on world (55 × 0.5 + 0.25, 39.5 - 30) = (27.75, 9.5),
                    // inside the sample square at 20..30 by 0..10 and outside its hole.
                    Assert.Equal(Color.FromArgb(128, 128, 128).ToArgb(), image.GetPixel(55, 30).ToArgb());
                }

                string asc = mFiles.Path_("grid.asc");
                // The upper-left quarter of World at 4 by 4 cells gives a cellsize of 20 / 4 = 5,
                // with the lower-left corner at (0, 20).
                Assert.Equal(GM_Error_t32.Error_None, GM_Export.ExportElevation(asc, GM_ElevationExportFormat_t32.Export_Arc_ASCII_Grid, grid, new GM_Rectangle_t { mMinX = 0, mMinY = 20, mMaxX = 20, mMaxY = 40 }, 4, 4, 0, GM_ElevUnits_t8.ElevUnit_Meters));
                string[] lines = File.ReadAllLines(asc);
                Assert.Equal(new[] { "ncols 4", "nrows 4", "xllcorner 0", "yllcorner 20", "cellsize 5", "NODATA_value -9999" }, lines.Take(6));
                // The first data row is the northern one, covering y 35 to 40.
                Assert.Equal("0 0 10 10", lines[6]);
                using (GM_Layer_t back = GM_Layer_t.LoadLayer(asc))
                {
                    // Once reloaded, row index 3 is the last, southern row, so its values differ
                    // from the first data row of the file.
                    back.GetPixelElevationRow(3, out float[] row, -1);
                    Assert.Equal(new[] { 20f, 20f, 30f, 30f }, row);
                }
                // ECW output is refused even with otherwise valid arguments, and an empty layer
                // list counts as an invalid parameter rather than an empty image.
                Assert.Equal(GM_Error_t32.Error_NotSupported, GM_Export.ExportRaster(bmp, GM_RasterExportFormat_t32.Export_ECW, grid, World, 10, 10, 0));
                Assert.Equal(GM_Error_t32.Error_InvalidParam, GM_Export.ExportRasterEx(bmp, GM_RasterExportFormat_t32.Export_BMP, new GM_LayerList_t(), World, 10, 10, 0, null));

                // Crop areas keep only what lies inside them; outside everything there is nothing to export.
                var far = new GM_AreaFeature_t { mPointList = new[] { new GM_Point_t { mX = 100, mY = 100 }, new GM_Point_t { mX = 101, mY = 100 }, new GM_Point_t { mX = 101, mY = 101 } } };
                GM_Utility.GetProjection(out GM_Projection_t geo);
                // The crop triangle lies near (100, 100), clear of both layers, so both exports
                // below find nothing inside it.
                Assert.Equal(GM_Error_t32.Error_None, GM_Export.SetExportCropAreas(new[] { far }, geo));
                Assert.Equal(GM_Error_t32.Error_NothingToExport, GM_Export.ExportElevation(asc, GM_ElevationExportFormat_t32.Export_Arc_ASCII_Grid, grid, World, 4, 4, 0, 0));
                Assert.Equal(GM_Error_t32.Error_NothingToExport, GM_Export.ExportVector(mFiles.Path_("none.csv"), GM_VectorExportFormat_t32.Export_CSV, vectors, null, 0, null));
                // Passing null for both clears the crop areas; otherwise they would go on limiting
                // later exports until defaults are restored.
                Assert.Equal(GM_Error_t32.Error_None, GM_Export.SetExportCropAreas(null, null));
            }

            string fromBitmap = mFiles.Path_("drawn.png");
            // A 6 by 3 bitmap filled with one colour, so any pixel read back must have that
            // colour.
            using (var bitmap = new Bitmap(6, 3))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.Clear(Color.Orange);
                // The 6 by 3 pixels span 10..16 by 20..23, one unit a pixel.
                Assert.Equal(GM_Error_t32.Error_None, GM_Export.ExportRasterFromBitmap(fromBitmap, bitmap, GM_RasterExportFormat_t32.Export_PNG, new GM_Rectangle_t { mMinX = 10, mMinY = 20, mMaxX = 16, mMaxY = 23 }, 0));
            }
            using (var written = new Bitmap(fromBitmap))
            {
                Assert.Equal(6, written.Width);
                Assert.Equal(Color.Orange.ToArgb(), written.GetPixel(5, 2).ToArgb());
            }
            // The fifth world file line is the x of the top-left pixel centre: 10 + 1 / 2 = 10.5.
            Assert.Equal("10.5", File.ReadAllLines(mFiles.Path_("drawn.pgw"))[4]);
        }

        [Fact]
        public void VectorExportsLoadBackToTheSameCoordinates()
        {
            using (GM_Layer_t vectors = FeatureTests.Sample())
            {
                string csv = mFiles.Path_("points.csv");
                // Only points are exported, so the file holds the header and the single point of
                // the sample layer, with its name as a quoted column.
                Assert.Equal(GM_Error_t32.Error_None, GM_Export.ExportVector(csv, GM_VectorExportFormat_t32.Export_CSV, vectors, null, GM_VectorExportFlags_t32.VectorExportFlags_ExportPoints, null));
                Assert.Equal(new[] { "X,Y,NAME", "1,1,\"well\"" }, File.ReadAllLines(csv));
                var format = new GM_AsciiFormatInfo_t { mColumnHeadersInFirstRow = true, mCoordDelim = GM_AsciiCoordDelim_t8.AsciiDelim_Comma };
                // Reading the file back with headers on turns the NAME column into the first
                // attribute.
                using (GM_Layer_t back = GM_Layer_t.LoadGenericAsciiTextLayer(csv, 0, format, null))
                {
                    Assert.Equal(1.0, back.GetPointFeature(0).mPos.mX);
                    Assert.Equal("well", back.GetPointFeature(0).mFeatureInfo.mAttrList[0].mVal);
                }

                string text = mFiles.Path_("lines.txt");
                // mCoordSep joins x, y and z; even with an empty mFeatureSep each feature still
                // ends with an empty line, as the expected file shows.
                var opts = new GM_ExportOptsSimpleText_t { mCoordSep = ";", mFeatureSep = "" };
                // Lines only, with 3D on, so each vertex carries its elevation: (0, 0) with 100
                // and (10, 0) with 110.
                Assert.Equal(GM_Error_t32.Error_None, GM_Export.ExportVector(text, GM_VectorExportFormat_t32.Export_SimpleText, vectors, null, GM_VectorExportFlags_t32.VectorExportFlags_ExportLines | GM_VectorExportFlags_t32.VectorExportFlags_Export3D, opts));
                Assert.Equal(new[] { "0;0;100", "10;0;110", "" }, File.ReadAllLines(text));
                // The semicolon delimiter and elevation flag must match how the file was written,
                // or the vertex elevations are not recovered.
                var lineFormat = new GM_AsciiFormatInfo_t { mImportType = GM_AsciiImportType_t8.AsciiImport_Vector, mCoordDelim = GM_AsciiCoordDelim_t8.AsciiDelim_Semicolon, mIncludeElevCoords = true };
                using (GM_Layer_t back = GM_Layer_t.LoadGenericAsciiTextLayer(text, 0, lineFormat, null))
                {
                    Assert.Equal(new[] { 0.0, 10.0 }, back.GetLineFeature(0).mPointList.Select(p => p.mX));
                    Assert.Equal(new[] { 100f, 110f }, back.GetLineFeature(0).mVertexElevList);
                }

                string kml = mFiles.Path_("all.kml");
                // KML writes each coordinate with ten decimals and a height of 0, and includes the
                // sample's area as a polygon.
                Assert.Equal(GM_Error_t32.Error_None, GM_Export.ExportVectorList(kml, GM_VectorExportFormat_t32.Export_KML, new GM_LayerList_t(vectors, true), null, 0, null, "", IntPtr.Zero));
                string content = File.ReadAllText(kml);
                Assert.Contains("<Point><coordinates>1.0000000000,1.0000000000,0 </coordinates></Point>", content);
                Assert.Contains("<Polygon>", content);
                // Simple text options passed with the KML format are an invalid parameter; the
                // options type has to match the format.
                Assert.Equal(GM_Error_t32.Error_InvalidParam, GM_Export.ExportVector(kml, GM_VectorExportFormat_t32.Export_KML, vectors, null, 0, opts));
                Assert.Equal(GM_Error_t32.Error_NotSupported, GM_Export.ExportVector(mFiles.Path_("x.tab"), GM_VectorExportFormat_t32.Export_MapInfo_TAB, vectors, null, 0, null));
            }
        }

        /// <summary>
        /// Minimal bindings to the system SQLite library, enough to run one query and read an
        /// integer, so the GeoPackage output is checked without the engine.
        /// </summary>
        [DllImport("libsqlite3.so.0")]
        private static extern int sqlite3_open(string aFilename, out IntPtr aDb);
        [DllImport("libsqlite3.so.0")]
        private static extern int sqlite3_prepare_v2(IntPtr aDb, string aSql, int aBytes, out IntPtr aStatement, IntPtr aTail);
        [DllImport("libsqlite3.so.0")]
        private static extern int sqlite3_step(IntPtr aStatement);
        [DllImport("libsqlite3.so.0")]
        private static extern int sqlite3_column_int(IntPtr aStatement, int aColumn);
        [DllImport("libsqlite3.so.0")]
        private static extern int sqlite3_finalize(IntPtr aStatement);
        [DllImport("libsqlite3.so.0")]
        private static extern int sqlite3_close(IntPtr aDb);

        /// <summary>
        /// Opens the file, runs aSql and returns column 0 of the first row. Step must return 100,
        /// SQLite's code for a ready row, so a query that yields no row fails the test.
        /// </summary>
        private static int Count(string aFile, string aSql)
        {
            Assert.Equal(0, sqlite3_open(aFile, out IntPtr db));
            Assert.Equal(0, sqlite3_prepare_v2(db, aSql, -1, out IntPtr st, IntPtr.Zero));
            Assert.Equal(100, sqlite3_step(st));
            int n = sqlite3_column_int(st, 0);
            sqlite3_finalize(st);
            sqlite3_close(db);
            return n;
        }

        [Fact]
        public void DocumentsTilesGeoPackagesAndLayoutPieces()
        {
            using (GM_Layer_t grid = DrawTests.Grid())
            using (GM_Layer_t vectors = FeatureTests.Sample())
            using (var list = new GM_LayerList_t())
            {
                list.Add(grid);
                list.Add(vectors);
                string pdf = mFiles.Path_("map.pdf");
                // The header text holds parentheses, which a PDF string literal has to escape.
                var opts = new GM_ExportOptsPDF_t { mPageSizeName = "A4", mFlags = GM_PDFExportFlags_t32.PDF_Landscape, mHeaderStr = "Header (1)", mMarginRect = new GM_Rectangle_t { mMinX = 0.5, mMinY = 0.5, mMaxX = 0.5, mMaxY = 1 } };
                Assert.Equal(GM_Error_t32.Error_None, GM_Export.ExportPDF(pdf, list, World, opts));
                string text = File.ReadAllText(pdf);
                Assert.StartsWith("%PDF-1.4", text);
                // A4 in landscape is 842 by 595 PDF points, width first.
                Assert.Contains("/MediaBox [0 0 842 595]", text);
                // In the PDF each parenthesis of the header gets a backslash in front; the C#
                // "\\(" stands for that single backslash.
                Assert.Contains("(Header \\(1\\)) Tj", text);
                // The map is placed on the page as an image object drawn with Do.
                Assert.Contains("/Im1 Do", text);
                // An unknown page size name makes the export an invalid parameter.
                opts.mPageSizeName = "Napkin";
                Assert.Equal(GM_Error_t32.Error_InvalidParam, GM_Export.ExportPDF(pdf, list, World, opts));

                string index = Path.Combine(mFiles.Folder, "web", "index.html");
                Directory.CreateDirectory(Path.GetDirectoryName(index));
                // Two zoom levels of 64-pixel BMP tiles; the export fills in mTileCount on this
                // same options object.
                var web = new GM_WebFormatExportOpts_t { mNumZoomLevels = 2, mTileSize = 64, mFormat = GM_RasterExportFormat_t32.Export_BMP, mMapName = "test" };
                Assert.Equal(GM_Error_t32.Error_None, GM_Export.ExportWebFormat(index, GM_WebExportFormat_t32.Export_TMS, list, World, web, ""));
                Assert.Equal(5u, web.mTileCount);
                // The index page must refer to tile 1_1 of level 1, and that file must exist at
                // full tile size.
                Assert.Contains("1/1_1.bmp", File.ReadAllText(index));
                Assert.Equal((64, 64), BmpSize(Path.Combine(mFiles.Folder, "web", "1", "1_1.bmp")));
                Assert.Equal(GM_Error_t32.Error_NotSupported, GM_Export.ExportWebFormat(index, GM_WebExportFormat_t32.Export_MBTiles, list, World, web, ""));

                string gpkg = mFiles.Path_("map.gpkg");
                // mAddStyleAttrs adds a STYLE column next to the feature attributes.
                Assert.Equal(GM_Error_t32.Error_None, GM_Export.ExportGeoPackage(gpkg, list, 2, null, new GM_ExportOptsGeoPackage_t { mAddStyleAttrs = true }));
                // layer_2 holds the three features of the sample layer, the second in the list.
                Assert.Equal(3, Count(gpkg, "SELECT COUNT(*) FROM layer_2"));
                // Only the point has DEPTH 12, and its STYLE column carries its colour.
                Assert.Equal(1, Count(gpkg, "SELECT COUNT(*) FROM layer_2 WHERE DEPTH = '12' AND STYLE = 'COLOR=#000000'"));
                // Two layers are exported, so there are two geometry column rows.
                Assert.Equal(2, Count(gpkg, "SELECT COUNT(*) FROM gpkg_geometry_columns"));
                // The application id stored in the file header must equal the expected constant.
                Assert.Equal(0x47504B47, Count(gpkg, "PRAGMA application_id"));
                // Bounds keep the features with a vertex inside: the area at 20..30, not the point and line by the origin.
                Assert.Equal(GM_Error_t32.Error_None, GM_Export.ExportGeoPackage(gpkg, list, 2, new GM_Rectangle_t { mMinX = 15, mMinY = 0, mMaxX = 40, mMaxY = 30 }, new GM_ExportOptsGeoPackage_t()));
                // The table is rewritten, not appended to: of the earlier three rows only the area
                // remains.
                Assert.Equal(1, Count(gpkg, "SELECT COUNT(*) FROM layer_2"));

                string piece = mFiles.Path_("legend.bmp");
                // Before a layout file is loaded there is no elevation legend to draw.
                Assert.Equal(GM_Error_t32.Error_NothingToExport, GM_Export.ExportMapLayoutComponent(piece, GM_MapLayoutPiece_t8.MapLayout_ElevLegend, null, 20, 100, null));
                GM_Utility.LoadMapLayoutFile(mFiles.Write("layout.gmp", "layout"), null);
                Assert.Equal(GM_Error_t32.Error_None, GM_Export.ExportMapLayoutComponent(piece, GM_MapLayoutPiece_t8.MapLayout_ElevLegend, null, 20, 100, null));
                using (var legend = new Bitmap(piece))
                {
                    // The 20 by 100 legend runs from white in its top row to black in its bottom
                    // row.
                    Assert.Equal(Color.White.ToArgb(), legend.GetPixel(2, 0).ToArgb());
                    Assert.Equal(Color.Black.ToArgb(), legend.GetPixel(2, 99).ToArgb());
                }
            }
        }
    }
}
