/*
 * Checks the library's global drawing styles: feature class draw styles, custom line classes, and
 * custom symbols and brushes loaded from image files. The checks also show how those styles appear
 * when a sample layer is drawn. Each drawing check renders the layer into a 100 x 100 RGB buffer
 * over a fixed 40 x 40 map rectangle and reads single pixels back. These styles are set through
 * static calls, so the constructor and Dispose both restore default settings. That way no test
 * sees classes or symbols left by another.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using GlobalMapper;
using GlobalMapper.Types;
using Xunit;

namespace MapSdk.Tests
{
    public class StyleTests : IClassFixture<TestFiles>, IDisposable
    {
        /// <summary>
        /// Map extent drawn by Rgb: 40 map units over 100 pixels is 2.5 pixels a unit. Map y = 20
        /// lands on pixel row 50, and with rows counted from the top, map y = 1 lands on row 97.5.
        /// </summary>
        private static readonly GM_Rectangle_t World = new GM_Rectangle_t { mMinX = 0, mMinY = 0, mMaxX = 40, mMaxY = 40 };
        private readonly TestFiles mFiles;

        public StyleTests(TestFiles aFiles)
        {
            mFiles = aFiles;
            GM_Utility.RestoreDefaultSettings();
        }

        public void Dispose()
        {
            GM_Utility.RestoreDefaultSettings();
        }

        /// <summary>
        /// Draws the layer over World into a row-major buffer of three bytes a pixel and returns
        /// pixel (aX, aY). For example, pixel (50, 50) starts at byte (50 * 100 + 50) * 3 = 15150.
        /// Each call redraws, so it reflects any style change made since the last call.
        /// </summary>
        private static byte[] Rgb(GM_Layer_t aLayer, int aX, int aY)
        {
            using (var list = new GM_LayerList_t(aLayer, true))
            {
                list.DrawToMemory(0, World, GM_ColorFormat_t32.ColorFormat_24Bit_RGB, 100, 100, out byte[] rgb, 0);
                return rgb.Skip((aY * 100 + aX) * 3).Take(3).ToArray();
            }
        }

        [Fact]
        public void ClassStylesAndCustomClassesDrawTheirFeatures()
        {
            // A solid blue brush with no border pen, so a filled island reads as pure blue with no
            // outline pixels.
            var lake = new GM_AreaStyle_t { mBrushColor = Color.Blue, mBrushStyle = GM_BrushStyle_t16.BRUSH_SOLID, mBorderPenStyle = GM_PenStyle_t16.PEN_NULL };
            Assert.Equal(GM_Error_t32.Error_None, GM_AreaStyle_t.SetAreaFeatureClassDrawStyle(AreaFeatureClass_t16.AFC_ISLAND, lake));
            Assert.Equal(GM_Error_t32.Error_None, GM_AreaStyle_t.GetAreaFeatureClassDrawStyle(AreaFeatureClass_t16.AFC_ISLAND, out GM_AreaStyle_t read));
            Assert.Equal(Color.Blue.ToArgb(), read.mBrushColor.ToArgb());
            Assert.Equal(GM_Error_t32.Error_None, GM_AreaFeature_t.GetFeatureClassInfo(AreaFeatureClass_t16.AFC_SNOW_OR_GLACIER, out GM_FeatureClassInfo_t info));
            Assert.Equal("Snow Or Glacier", info.mDesc);
            Assert.True(info.mIsEnabled);

            var red = new GM_LineStyle_t { mPenColor = Color.Red, mPenWidth = 5 };
            // The first custom line class gets code 512. Adding the same name again fails with
            // Error_TypeAlreadyExists instead of making a second class.
            Assert.Equal(GM_Error_t32.Error_None, GM_LineStyle_t.AddCustomLineClass("Red Road", red, out LineFeatureClass_t16 code));
            Assert.Equal(512, (int)code);
            Assert.Equal(GM_Error_t32.Error_TypeAlreadyExists, GM_LineStyle_t.AddCustomLineClass("Red Road", red, out _));
            Assert.Equal(GM_Error_t32.Error_None, GM_LineFeature_t.GetFeatureClassInfo(code, out info));
            Assert.Equal("Red Road", info.mDesc);

            using (GM_Layer_t layer = FeatureTests.Sample())
            {
                var road = new GM_LineFeature_t { mPointList = new[] { new GM_Point_t { mX = 0, mY = 20 }, new GM_Point_t { mX = 40, mY = 20 } } };
                // The custom code becomes the feature's class. AddFeature_UseDefaultStyle makes
                // the road follow that class's style, which is why the later
                // SetLineFeatureClassDrawStyle changes its pixels.
                road.mFeatureInfo.mClass = (ushort)code;
                Assert.Equal(GM_Error_t32.Error_None, layer.AddLineToVectorLayer(road, GM_AddFeatureFlags_t8.AddFeature_UseDefaultStyle));
                // Both take their class's style: the island blue, the road the custom class's red.
                Assert.Equal(new byte[] { 255, 0, 0 }, Rgb(layer, 50, 50));
                Assert.Equal(new byte[] { 0, 0, 255 }, Rgb(layer, 55, 80));
                // A class style set later reaches the features that take their class's style.
                Assert.Equal(GM_Error_t32.Error_None, GM_LineStyle_t.SetLineFeatureClassDrawStyle(code, new GM_LineStyle_t { mPenColor = Color.Lime, mPenWidth = 5 }));
                Assert.Equal(new byte[] { 0, 255, 0 }, Rgb(layer, 50, 50));

                // A disabled class is neither drawn nor found.
                Assert.True(GM_Utility.SetFeatureClassEnabled((ushort)code, GM_FeatureClassType_t8.FeatureClass_Line, false));
                // Only the first disable returns true; repeating it with the same state returns
                // false.
                Assert.False(GM_Utility.SetFeatureClassEnabled((ushort)code, GM_FeatureClassType_t8.FeatureClass_Line, false));
                Assert.Equal(new byte[] { 255, 255, 255 }, Rgb(layer, 50, 50));
                // A triangle spanning x 35 to 39 and y 15 to 25, which the road along y = 20
                // crosses, so the search would find the road if its class were enabled.
                var box = new GM_AreaFeature_t { mPointList = new[] { new GM_Point_t { mX = 35, mY = 15 }, new GM_Point_t { mX = 39, mY = 15 }, new GM_Point_t { mX = 39, mY = 25 } } };
                GM_Utility.GetProjection(out GM_Projection_t geo);
                GM_FindFeatures.FindFeaturesInArea(new GM_LayerList_t(layer, true), GM_FindFlags_t32.FindFlags_FindLines, box, geo, out GM_FoundFeatureResults_t found, null);
                Assert.Equal(0ul, found.mFeatureCount);
                found.Dispose();
            }

            Assert.Equal(GM_Error_t32.Error_InvalidParam, GM_AreaStyle_t.GetAreaFeatureClassDrawStyle((AreaFeatureClass_t16)300, out read));
            Assert.Equal(GM_Error_t32.Error_None, GM_AreaStyle_t.SelectAreaStyle(out read));
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.SelectFont(out GM_FontDef_t font));
            Assert.Equal("Arial", font.mFaceName);
            // Two equal fonts are one key.
            GM_Utility.SelectFont(out GM_FontDef_t again);
            // Two separately selected default fonts compare equal and hash alike, so the second is
            // found in a set holding the first.
            Assert.Contains(again, new HashSet<GM_FontDef_t> { font });
        }

        [Fact]
        public void SymbolsAndBrushesComeFromImageFiles()
        {
            // Writes a 4 x 4 all-lime PNG into the fixture folder; lime (0, 255, 0) is what both
            // later pixel checks expect from the symbol and the brush tile.
            string png = mFiles.Path_("flag.png");
            using (var image = new Bitmap(4, 4))
            {
                using (Graphics g = Graphics.FromImage(image))
                    g.Clear(Color.Lime);
                image.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            }
            Assert.Equal(GM_Error_t32.Error_None, GM_PointStyle_t.AddCustomSymbol(png, "Flag"));
            Assert.Equal(new[] { "Dot", "Flag" }, GM_PointStyle_t.GetAvailableSymbolNames());
            // A file that does not exist fails with Error_LoadError.
            Assert.Equal(GM_Error_t32.Error_LoadError, GM_PointStyle_t.AddCustomSymbol(mFiles.Path_("none.png"), "None"));
            Assert.Equal(GM_Error_t32.Error_None, GM_AreaStyle_t.AddCustomBrushStyle(png, "Grass", out GM_BrushStyle_t16 brush));
            Assert.Equal(GM_BrushStyle_t16.BRUSH_FIRST_CUSTOM, brush);

            using (GM_Layer_t layer = FeatureTests.Sample())
            {
                layer.SetPointFeatureDrawStyle(0, new GM_PointStyle_t { mSymbolName = "Flag", mScale = 2 });
                layer.SetAreaFeatureDrawStyle(0, new GM_AreaStyle_t { mBrushStyle = brush, mBorderPenStyle = GM_PenStyle_t16.PEN_NULL });
                // The 4 x 4 symbol twice its size around (1, 1) at pixel (2.5, 97.5); the area tiled green.
                Assert.Equal(new byte[] { 0, 255, 0 }, Rgb(layer, 5, 95));
                Assert.Equal(new byte[] { 0, 255, 0 }, Rgb(layer, 55, 80));
            }

            Assert.Equal(GM_Error_t32.Error_None, GM_PointStyle_t.RemoveCustomSymbol("Flag"));
            // A removed name is gone, so removing it again gives Error_InvalidSymbolName, and the
            // built-in Dot is refused as not custom.
            Assert.Equal(GM_Error_t32.Error_InvalidSymbolName, GM_PointStyle_t.RemoveCustomSymbol("Flag"));
            Assert.Equal(GM_Error_t32.Error_SymbolNotCustom, GM_PointStyle_t.RemoveCustomSymbol("Dot"));
            Assert.Equal(GM_Error_t32.Error_None, GM_AreaStyle_t.RemoveCustomBrushStyle("Grass"));
            Assert.Equal(GM_Error_t32.Error_BrushError, GM_AreaStyle_t.RemoveCustomBrushStyle("Grass"));
        }
    }
}
