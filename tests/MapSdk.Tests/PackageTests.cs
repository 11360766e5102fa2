/*
 * Tests files that hold or point to other layers: a package that stores several layers, a map
 * catalog built from grid files, and layers made from named online tile sources. Each test creates
 * its inputs, builds the container through GM_Export or GM_Utility, then reopens or queries it to
 * check that layer order, features, display settings and extents survive. The constructor and
 * Dispose restore the global settings so that these tests start from the defaults and leave them
 * behind.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using GlobalMapper;
using GlobalMapper.Types;
using Xunit;

namespace MapSdk.Tests
{
    public class PackageTests : IClassFixture<TestFiles>, IDisposable
    {
        private readonly TestFiles mFiles;

        public PackageTests(TestFiles aFiles)
        {
            mFiles = aFiles;
            GM_Utility.RestoreDefaultSettings();
        }

        public void Dispose()
        {
            GM_Utility.RestoreDefaultSettings();
        }

        /// <summary>
        /// Writes a 2-by-2 grid with every cell equal to aValue and 10-unit cells starting at x =
        /// aX0, so the grid spans aX0 to aX0 + 20. The values passed here are whole numbers, so the
        /// culture-dependent interpolation writes no decimal separator.
        /// </summary>
        private string Grid(string aName, double aX0, float aValue)
        {
            return mFiles.Write(aName, $"ncols 2\nnrows 2\nxllcorner {aX0}\nyllcorner 0\ncellsize 10\n{aValue} {aValue}\n{aValue} {aValue}\n");
        }

        [Fact]
        public void APackageHoldsItsLayersThroughARoundTrip()
        {
            string gmp = mFiles.Path_("two.gmp");
            using (GM_Layer_t vectors = FeatureTests.Sample())
            using (GM_Layer_t grid = DrawTests.Grid())
            using (var list = new GM_LayerList_t())
            {
                list.Add(vectors);
                list.Add(grid);
                Assert.Equal(GM_Error_t32.Error_None, GM_Export.ExportPackage(gmp, list, null, 0, 0));
                // The layers are taken out of the list before it is disposed. Each layer is then
                // disposed only through its own using block.
                list.Remove(vectors);
                list.Remove(grid);
            }
            using (GM_Package_t package = GM_Package_t.LoadPackage(gmp, 0))
            {
                GM_Layer_t[] layers = package.Layers.ToArray();
                // The package keeps its layers in the order they were added.
                Assert.Equal(new[] { "sample", "grid" }, layers.Select(l => l.GetLayerInfo().mDescription));
                GM_LayerInfo_t info = layers[0].GetLayerInfo();
                Assert.Equal(new uint[] { 1, 1, 1 }, new[] { info.mNumPoints, info.mNumLines, info.mNumAreas });
                using (GM_AreaFeature_t area = layers[0].GetAreaFeature(0))
                    Assert.Equal(24.0, area.mHoleList[0].mPoints[0].mX);
                using (GM_PointFeature_t point = layers[0].GetPointFeature(0))
                    Assert.Equal("1 Main St", point.mFeatureInfo.mAttrList[1].mVal);
                using (GM_LineFeature_t line = layers[0].GetLineFeature(0))
                    Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), line.mLineStyle.mPenColor.ToArgb());
                // Every cell written into the package's grid layer reads back as 30.
                Assert.Equal(GM_Error_t32.Error_None, layers[1].GetPixelElevation(1, 1, out float elev));
                Assert.Equal(30f, elev);

                using (var bitmap = new Bitmap(40, 40))
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    IntPtr dc = g.GetHdc();
                    GM_Error_t32 err = package.Draw(dc, GM_DrawFlags_t32.DrawFlags_EraseBackground, new GM_Rectangle_t { mMinX = 0, mMinY = 0, mMaxX = 40, mMaxY = 40 }, 0, 0, 40, 40);
                    // The device context is released before the assertion, so a failed draw does
                    // not leave it held.
                    g.ReleaseHdc(dc);
                    Assert.Equal(GM_Error_t32.Error_None, err);
                }
            }
            var missing = Assert.Throws<GM_Exception>(() => GM_Package_t.LoadPackage(mFiles.Path_("none.gmp"), 0));
            Assert.Equal(GM_Error_t32.Error_LoadError, missing.ErrorCode);
            // A readable grid that is not a package fails differently from a missing file.
            var notPackage = Assert.Throws<GM_Exception>(() => GM_Package_t.LoadPackage(Grid("g.asc", 0, 1), 0));
            Assert.Equal(GM_Error_t32.Error_InvalidPackage, notPackage.ErrorCode);
        }

        [Fact]
        public void ACatalogFollowsItsMapsAndOpensAgainFromItsFile()
        {
            // Map a covers x 0 to 20 and map b covers x 100 to 120.
            string a = Grid("a.asc", 0, 1), b = Grid("b.asc", 100, 2);
            using (GM_Layer_t catalog = GM_Utility.MapCatalogCreate("maps", null))
            {
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.MapCatalogAddFile(catalog, a));
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.MapCatalogAddFile(catalog, b));
                // Adding a file already in the catalog and adding a missing file each give their
                // own error, and neither changes the two-map count.
                Assert.Equal(GM_Error_t32.Error_FileAlreadyInCatalog, GM_Utility.MapCatalogAddFile(catalog, a));
                Assert.Equal(GM_Error_t32.Error_MissingFile, GM_Utility.MapCatalogAddFile(catalog, mFiles.Path_("none.asc")));
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.MapCatalogGetInfo(catalog, out GM_MapCatalogInfo_t info));
                Assert.Equal(2u, info.mNumMaps);
                // With both maps enabled, the catalog extent reaches b's right edge at 120.
                Assert.Equal(120.0, catalog.GetLayerInfo().mNativeRect.mMaxX);
                Assert.Equal(b, GM_Utility.MapCatalogGetMapInfo(catalog, 1).mFilename);

                // This call moves map b from index 1 to index 0.
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.MapCatalogChangeMapOrder(catalog, 1, 0, 1, null));
                Assert.Equal(b, GM_Utility.MapCatalogGetMapInfo(catalog, 0).mFilename);
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.MapCatalogDisableMap(catalog, 0, true));
                // Disabling b, now at index 0, shrinks the extent to a alone, so the maximum x is
                // 20.
                Assert.Equal(20.0, catalog.GetLayerInfo().mNativeRect.mMaxX);
                // The last argument is read back below as mHideBounds.
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.MapCatalogSetDisplayInfo(catalog, GM_MapCatalogDisplayType_t8.MapCatalog_DisplayTypeScale, 50000, 0, true));

                string gmc = mFiles.Path_("maps.gmc");
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.MapCatalogSave(catalog, gmc));
                // Reloading the saved file keeps the order, the disabled flag and the display
                // settings.
                using (GM_Layer_t again = GM_Layer_t.LoadLayer(gmc))
                {
                    GM_Utility.MapCatalogGetInfo(again, out GM_MapCatalogInfo_t read);
                    Assert.Equal(2u, read.mNumMaps);
                    Assert.Equal(50000.0, read.mDisplayValue);
                    Assert.True(read.mHideBounds);
                    Assert.False(GM_Utility.MapCatalogGetMapInfo(again, 0).mEnabled);
                    Assert.Equal(a, GM_Utility.MapCatalogGetMapInfo(again, 1).mFilename);
                }

                // Only map a remains, at index 0, so index 1 is now invalid.
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.MapCatalogRemoveMap(catalog, 0));
                GM_Utility.MapCatalogGetInfo(catalog, out info);
                Assert.Equal(1u, info.mNumMaps);
                Assert.Equal(GM_Error_t32.Error_InvalidMapIndex, GM_Utility.MapCatalogRemoveMap(catalog, 1));
                // An out-of-range index returns info with no file name instead of failing.
                Assert.Null(GM_Utility.MapCatalogGetMapInfo(catalog, 5).mFilename);

                using (GM_Layer_t given = DrawTests.Grid())
                {
                    // An already-open layer can be added in place of a file, and its description
                    // appears in the map info.
                    Assert.Equal(GM_Error_t32.Error_None, GM_Utility.MapCatalogAddLayer(catalog, given));
                    Assert.Equal("grid", GM_Utility.MapCatalogGetMapInfo(catalog, 1).mDescription);
                }
            }
        }

        [Fact]
        public void OnlineSourcesMakeLayersAtAZoomLevel()
        {
            GM_OnlineSourceInfo_t[] sources = GM_Layer_t.GetAvailableOnlineSourceList();
            Assert.Contains(sources, s => s.mName == "Street Tiles");
            Assert.Equal(GM_Error_t32.Error_None, GM_Layer_t.GetOnlineSourceInfo("Street Tiles", out GM_OnlineSourceInfo_t info, null));
            Assert.Equal(GM_OnlineSourceType_t32.SourceType_OSM, info.mType);
            // An unknown source name is reported with a dedicated error code, both here and when
            // loading below.
            Assert.Equal(GM_Error_t32.Error_OnlineUnknownSource, GM_Layer_t.GetOnlineSourceInfo("Nowhere", out info, null));

            // 1.40625 degrees of longitude span 256 pixels at level 8 (360 / 2^8).
            var rect = new GM_Rectangle_t { mMinX = 0, mMinY = 0, mMaxX = 1.40625, mMaxY = 1.40625 };
            using (GM_Layer_t layer = GM_Layer_t.LoadOnlineLayer("Street Tiles", rect, ""))
            {
                GM_LayerInfo_t layerInfo = layer.GetLayerInfo();
                Assert.Equal("Street Tiles", layerInfo.mDescription);
                Assert.Equal(1.40625, layerInfo.mNativeRect.mMaxX);
                // The 256-pixel-wide view of the 1.40625-degree box matches zoom level 8 exactly.
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.GetOnlineLayerZoomScale(layer, rect, new GM_PixelRect_t { mLeft = 0, mRight = 255, mTop = 0, mBottom = 255 }, false, "", out uint zoom, null));
                Assert.Equal(8u, zoom);
                // Doubling the view to 512 pixels over the same box raises the zoom by one level,
                // to 9.
                Assert.Equal(GM_Error_t32.Error_None, GM_Layer_t.GetOnlineLayerZoomScale(layer, rect, new GM_Rectangle_t { mMinX = 0, mMaxX = 511, mMinY = 0, mMaxY = 511 }, false, "", out zoom));
                Assert.Equal(9u, zoom);
                // At level 8 there are 256 tiles across 360 degrees, each 1.40625 wide. Longitude
                // 0.7 gives (0.7 + 180) / 1.40625 ≈ 128.5, which falls in tile 128.
                Assert.Equal(GM_Error_t32.Error_None, GM_Layer_t.GetOnlineLayerLocationMetadata(layer, 0.7, 0.7, out string file));
                Assert.Contains("TILE_X=128", File.ReadAllLines(file));
                // The metadata is returned as a file path, and the test deletes that file after
                // reading it.
                File.Delete(file);
            }
            var ex = Assert.Throws<GM_Exception>(() => GM_Layer_t.LoadOnlineLayer("Nowhere", rect, ""));
            Assert.Equal(GM_Error_t32.Error_OnlineUnknownSource, ex.ErrorCode);
        }
    }
}
