/*
 * Draws a small elevation grid and a sample vector layer into bitmaps and memory buffers and
 * checks the colours of chosen pixels, then tests custom shaders and the conversions between
 * ground and pixel coordinates. Grid builds its layer from floats copied into CoTaskMem. Pixel
 * maps a ground point over World to a pixel of a 100 by 100 picture. Tests that change display
 * settings call RestoreDefaultSettings first, and again in a finally block when they change more,
 * because those settings are global to the engine.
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
    public class DrawTests
    {
        /// <summary>
        /// A 40 by 40 view shared by the draw tests; the grid fills its top-left quarter.
        /// </summary>
        private static readonly GM_Rectangle_t World = new GM_Rectangle_t { mMinX = 0, mMinY = 0, mMaxX = 40, mMaxY = 40 };

        private static GM_Projection_t Geographic()
        {
            // Takes the engine's current projection, in which the grid layer is created.
            GM_Utility.GetProjection(out GM_Projection_t proj);
            return proj;
        }

        /// <summary>A 2 x 2 grid over 0..20 by 20..40: 0 and 10 in the top row, 20 and 30 below.</summary>
        internal static GM_Layer_t Grid()
        {
            float[] elevs = { 0, 10, 20, 30 };
            // 16 bytes hold the four 4-byte floats, matching VAL_F32; the block is freed as soon
            // as the layer has been created.
            IntPtr data = Marshal.AllocCoTaskMem(16);
            Marshal.Copy(elevs, 0, data, 4);
            // With the top-left corner at (0, 40), spacing 10 and 2 by 2 samples, layer pixel
            // (1.5, 0.5) is ground (15, 35).
            var layout = new GM_GridLayout_t { mTopLeft = new GM_Point_t { mX = 0, mY = 40 }, mXSpacing = 10, mYSpacing = 10, mNumSamplesX = 2, mNumSamplesY = 2, mValType = GM_BandValType_t8.VAL_F32, mNoDataValue = -9999 };
            GM_Layer_t layer = GM_Layer_t.CreateCustomElevGridLayer("grid", Geographic(), layout, data, null);
            Marshal.FreeCoTaskMem(data);
            return layer;
        }

        /// <summary>
        /// Scaling by 99/40 maps 0..40 onto pixels 0..99, so the far edge stays inside the picture;
        /// ground (5, 35) gives round(12.375), which is pixel (12, 12).
        /// </summary>
        private static Color Pixel(Bitmap aBitmap, double aGroundX, double aGroundY)
        {
            // 100 x 100 pixels over World: 2.5 pixels a unit, y downwards.
            return aBitmap.GetPixel((int)Math.Round(aGroundX * 99 / 40), (int)Math.Round((40 - aGroundY) * 99 / 40));
        }

        [Fact]
        public void LayersAreDrawnOntoAGraphics()
        {
            GM_Utility.RestoreDefaultSettings();
            using (GM_Layer_t grid = Grid())
            using (GM_Layer_t vectors = FeatureTests.Sample())
            using (var bitmap = new Bitmap(100, 100))
            using (var list = new GM_LayerList_t())
            {
                list.Add(grid);
                list.Add(vectors);
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.Magenta);
                    IntPtr dc = g.GetHdc();
                    // EraseBackground fills the parts no layer covers with the background colour,
                    // overwriting the magenta.
                    GM_Error_t32 err = list.Draw(dc, GM_DrawFlags_t32.DrawFlags_EraseBackground, World, 0, 0, 100, 100);
                    double scale = GM_Utility.GetLastDrawnScale(dc);
                    g.ReleaseHdc(dc);
                    Assert.Equal(GM_Error_t32.Error_None, err);
                    // The view's width on the ground over 100 pixels of 1/96 inch.
                    GM_Utility.CalcWorldRectSize(World, out double width, out double height);
                    // The ratio must agree to within a millionth.
                    Assert.InRange(scale / (width / (100 * 0.0254 / 96)), 0.999999, 1.000001);
                }
                // The picture is saved only for looking at by hand; nothing reads it back.
                bitmap.Save("/tmp/mapsdk-draw.png");
                // Grayscale over the grid's 0..30: the lowest cell black, the highest white.
                Assert.Equal(Color.Black.ToArgb(), Pixel(bitmap, 5, 35).ToArgb());
                // Point (15, 25) lies in the bottom-right cell, value 30, the highest, so it is
                // white.
                Assert.Equal(Color.White.ToArgb(), Pixel(bitmap, 15, 25).ToArgb());
                // The line in its pen colour, the area in the default grey, the background white.
                Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), Pixel(bitmap, 5, 0).ToArgb());
                // Point (22, 8) lies inside the sample area, drawn in the default grey.
                Assert.Equal(Color.FromArgb(128, 128, 128).ToArgb(), Pixel(bitmap, 22, 8).ToArgb());
                Assert.Equal(Color.White.ToArgb(), Pixel(bitmap, 35, 35).ToArgb());

                // Without EraseBackground a single layer leaves the rest of the picture alone.
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.Magenta);
                    IntPtr dc = g.GetHdc();
                    // The layer's own Draw with no flags leaves magenta wherever it draws nothing,
                    // such as over the grid's corner.
                    GM_Error_t32 err = vectors.Draw(dc, World, 0, 0, 100, 100);
                    g.ReleaseHdc(dc);
                    Assert.Equal(GM_Error_t32.Error_None, err);
                }
                Assert.Equal(Color.Magenta.ToArgb(), Pixel(bitmap, 5, 35).ToArgb());
                Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), Pixel(bitmap, 5, 0).ToArgb());
            }
            // An empty list has nothing to draw and is refused with Error_InvalidLayer.
            Assert.Equal(GM_Error_t32.Error_InvalidLayer, new GM_LayerList_t().Draw(IntPtr.Zero, 0, World, 0, 0, 10, 10));
        }

        [Fact]
        public void MemoryDrawsWriteEachColourFormat()
        {
            GM_Utility.RestoreDefaultSettings();
            // SetBackgroundColor returns the previous colour, white after a restore; the finally
            // block puts the defaults back.
            Color old = GM_Utility.SetBackgroundColor(Color.FromArgb(255, 1, 2, 3));
            Assert.Equal(Color.White.ToArgb(), old.ToArgb());
            try
            {
                using (GM_Layer_t vectors = FeatureTests.Sample())
                using (var list = new GM_LayerList_t(vectors, true))
                {
                    // The first bytes are the background (1, 2, 3). As ABGR, 0xFF030201 lies in
                    // memory as 1, 2, 3, 255. In 565, 1 >> 3, 2 >> 2 and 3 >> 3 are all 0, so both
                    // bytes are 0.
                    var expected = new[] {
                        (GM_ColorFormat_t32.ColorFormat_32Bit_ABGR, new byte[] { 1, 2, 3, 255 }),
                        (GM_ColorFormat_t32.ColorFormat_32Bit_ARGB, new byte[] { 3, 2, 1, 255 }),
                        (GM_ColorFormat_t32.ColorFormat_24Bit_BGR, new byte[] { 3, 2, 1 }),
                        (GM_ColorFormat_t32.ColorFormat_24Bit_RGB, new byte[] { 1, 2, 3 }),
                        (GM_ColorFormat_t32.ColorFormat_16Bit_565, new byte[] { 0, 0 }),
                    };
                    foreach (var (format, background) in expected)
                    {
                        // Stride 0 leaves the row layout to the engine; only the first pixel is
                        // compared.
                        list.DrawToMemory(0, World, format, 100, 100, out byte[] data, 0);
                        Assert.Equal(background, data.Take(background.Length));
                    }
                    // Rows keep the caller's stride of 400 bytes; pixel (55, 80) lies in the grey area.
                    list.DrawToMemory(0, World, GM_ColorFormat_t32.ColorFormat_24Bit_RGB, 100, 100, out byte[] rgb, 400);
                    Assert.Equal(40000, rgb.Length);
                    // Pixel (55, 80) is ground (55 * 40 / 99, 40 - 80 * 40 / 99), about (22.2,
                    // 7.7), inside the grey area.
                    int at = 80 * 400 + 55 * 3;
                    Assert.Equal(new byte[] { 128, 128, 128 }, rgb.Skip(at).Take(3));
                    // ColorFormat_NumFormats is past the last real format and is refused with
                    // Error_InvalidParam.
                    Assert.Equal(GM_Error_t32.Error_InvalidParam, GM_LayerList_t.DrawLayerListToMemory(list, 0, World, GM_ColorFormat_t32.ColorFormat_NumFormats, 10, 10, new IntPtr(1), 0));
                }
            }
            finally
            {
                GM_Utility.RestoreDefaultSettings();
            }
        }

        [Fact]
        public void ShadersColourTheGrid()
        {
            GM_Utility.RestoreDefaultSettings();
            // Two stops: elevation 0 is red and elevation 100 is blue, both packed ABGR.
            var shader = new GM_CustomShader_t
            {
                mShaderName = "Test Red Blue",
                mElevColorList = new[] { new GM_ElevColor_t { mElev = 0, mColor = 0xFF0000FF }, new GM_ElevColor_t { mElev = 100, mColor = 0xFFFF0000 } },
            };
            // Asking with true lists only custom shaders; asking with false also includes built-in
            // ones such as Grayscale.
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.AddCustomShader(shader, 0));
            Assert.Equal(new[] { "Test Red Blue" }, GM_Utility.GetElevationShaders(true).Select(s => s.mShaderName));
            Assert.Contains("Grayscale", GM_Utility.GetElevationShaders(false).Select(s => s.mShaderName));

            // The default shader is Grayscale; the new name must be read back after the set.
            GM_VerticalDisplayOptions_t options = GM_Utility.GetVerticalDisplayOptions();
            Assert.Equal("Grayscale", options.mShaderName);
            options.mShaderName = "Test Red Blue";
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.SetVerticalDisplayOptions(ref options));
            Assert.Equal("Test Red Blue", GM_Utility.GetVerticalDisplayOptions().mShaderName);
            GM_ShaderOptions_t shaderOptions = GM_Utility.GetShaderDisplayOptions();
            // The shader options are read and written back unchanged, and the write must succeed.
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.SetShaderDisplayOptions(ref shaderOptions));
            try
            {
                using (GM_Layer_t grid = Grid())
                using (var list = new GM_LayerList_t(grid, true))
                {
                    list.DrawToMemory(0, World, GM_ColorFormat_t32.ColorFormat_24Bit_RGB, 100, 100, out byte[] rgb, 0);
                    // The cell of 0 is red, the cell of 30 is 30% of the way to blue.
                    Assert.Equal(new byte[] { 255, 0, 0 }, rgb.Skip((10 * 100 + 10) * 3).Take(3));
                    // Pixel (10, 10) is ground (4, 36) in the cell of 0. Pixel (40, 40) is about
                    // ground (16.2, 23.8) in the cell of 30: red 255 * 0.7 rounds to 179 and blue
                    // 255 * 0.3 rounds to 77.
                    Assert.Equal(new byte[] { 179, 0, 77 }, rgb.Skip((40 * 100 + 40) * 3).Take(3));
                }
            }
            finally
            {
                // Removing in finally keeps a failed assertion from leaving the shader behind; a
                // second removal then reports Error_InvalidShaderName.
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.RemoveCustomShader("Test Red Blue"));
                GM_Utility.RestoreDefaultSettings();
            }
            Assert.Equal(GM_Error_t32.Error_InvalidShaderName, GM_Utility.RemoveCustomShader("Test Red Blue"));
            Assert.Empty(GM_Utility.GetElevationShaders(true));
        }

        [Fact]
        public void GroundAndPixelsConvertBothWays()
        {
            // A 200 by 100 ground span over 100 by 50 pixels gives 2 ground units a pixel. For
            // 2075, y = (2100 - 2075) / 2 = 12.5, which the integer form returns as 13 and the
            // double form keeps.
            var pixels = new GM_PixelRect_t { mLeft = 0, mRight = 100, mTop = 0, mBottom = 50 };
            var world = new GM_Rectangle_t { mMinX = 1000, mMinY = 2000, mMaxX = 1200, mMaxY = 2100 };
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.ConvertCoordGroundToPixel(1050, 2075, out int px, out int py, world, pixels));
            Assert.Equal((25, 13), (px, py));
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.ConvertCoordGroundToPixelDouble(1050, 2075, out double dx, out double dy, world, pixels));
            Assert.Equal(12.5, dy);
            // Integer pixel y 12 goes back to 2100 - 24, which is 2076, not 2075.
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.ConvertCoordPixelToGround(25, 12, out double gx, out double gy, world, pixels));
            Assert.Equal((1050.0, 2076.0), (gx, gy));
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.ConvertCoordPixelToGroundDouble(25, 12.5, out gx, out gy, world, pixels));
            Assert.Equal(2075.0, gy);

            // Turned a quarter clockwise about the centre (50, 25): the top-left corner goes top-right.
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.ConvertCoordGroundToPixelWithOrientationDouble(1000, 2100, out dx, out dy, world, pixels, 90));
            // Clockwise in screen coordinates takes an offset (dx, dy) to (-dy, dx). The corner's
            // offset from the centre, (-50, -25), becomes (25, -50), and adding (50, 25) gives
            // (75, -25).
            Assert.Equal(75.0, dx, 9);
            Assert.Equal(-25.0, dy, 9);
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.ConvertCoordPixelToGroundWithOrientationDouble(75, -25, out gx, out gy, world, pixels, 90));
            Assert.Equal(1000.0, gx, 9);
            Assert.Equal(2100.0, gy, 9);
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.ConvertCoordGroundToPixelWithOrientation(1000, 2100, out px, out py, world, pixels, 90));
            Assert.Equal((75, -25), (px, py));
            Assert.Equal(GM_Error_t32.Error_None, GM_Utility.ConvertCoordPixelToGroundWithOrientation(75, -25, out gx, out gy, world, pixels, 90));
            Assert.Equal(2100.0, gy, 9);
            // An all-zero rectangle has no extent and is refused with Error_InvalidParam.
            Assert.Equal(GM_Error_t32.Error_InvalidParam, GM_Utility.ConvertCoordGroundToPixel(0, 0, out px, out py, new GM_Rectangle_t(), pixels));

            using (GM_Layer_t grid = Grid())
            {
                // Layer pixels count from the grid's top-left at a spacing of 10: (15 - 0) / 10
                // and (40 - 25) / 10 both give 1.5.
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.ConvertCoordLayerGroundToPixel(grid, 15, 25, out dx, out dy));
                Assert.Equal((1.5, 1.5), (dx, dy));
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.ConvertCoordLayerPixelToGround(grid, 1.5, 0.5, out gx, out gy));
                Assert.Equal((15.0, 35.0), (gx, gy));
                // Pixel (2, 2) is the grid's far corner, ground (20, 20).
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.ConvertCoordLayerPixelToGround(grid, 2, 2, out gx, out gy));
                Assert.Equal((20.0, 20.0), (gx, gy));

                // With no bounds and rectangle the last draw's are used.
                using (var list = new GM_LayerList_t(grid, true))
                {
                    // This draw only records the view; a 101 by 51 picture over world, with the
                    // aspect ratio left alone, keeps 2 ground units a pixel.
                    list.DrawToMemory(GM_DrawFlags_t32.DrawFlags_DontMaintainAspectRatio, world, GM_ColorFormat_t32.ColorFormat_24Bit_RGB, 101, 51, out byte[] unused, 0);
                }
                // With null bounds and rectangle, pixel (25, 12.5) uses the last draw and gives
                // the same ground point as the explicit conversion above.
                Assert.Equal(GM_Error_t32.Error_None, GM_Utility.ConvertCoordPixelToGroundDouble(25, 12.5, out gx, out gy, null, null));
                Assert.Equal((1050.0, 2075.0), (gx, gy));
            }
        }
    }
}
