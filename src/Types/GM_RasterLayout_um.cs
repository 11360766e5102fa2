/*
 * Gives the native layout of a raster's memory description: flags, top-left position, pixel sizes,
 * pixel dimensions, band and bit counts, row length in bytes, palette, alpha band and value types.
 */
using System;
using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct GM_RasterLayout_um
    {
        public GM_RasterLayoutFlags_t32 umFlags;

        public GM_Point_t umTopLeft;

        public double umXPixelSize;

        public double umYPixelSize;

        public int umPixelWidth;

        public int umPixelHeight;

        public uint umNumBands;

        public uint umBitsPerBand;

        public uint umBytesPerRow;

        /// <summary>
        /// Pointer to the palette entries, whose count is in umPaletteSize.
        /// </summary>
        public IntPtr umPalette;

        public uint umPaletteSize;

        public uint umAlphaBandIdx;

        public GM_BandValType_t8 umValType;

        public GM_BandValType_t8 umAlphaValType;
    }
}
