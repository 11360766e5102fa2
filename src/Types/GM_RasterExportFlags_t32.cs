/*
 * Bit flags for raster export. Bits 0x1 to 0x08000000 are independent options, while the top four
 * bits (mask 0xF0000000) hold one layer-selection value rather than separate flags.
 */
using System;

namespace GlobalMapper.Types
{
    [Flags]
    public enum GM_RasterExportFlags_t32 : uint
    {
        ExportFlags_GenWorldFile            = 0x00000001,
        ExportFlags_GenPRJFile             = 0x00000002,
        ExportFlags_GenTABFile             = 0x00000004,
        ExportFlags_Grayscale              = 0x00000008,
        ExportFlags_Palette                = 0x00000010,
        ExportFlags_HideProgress           = 0x00000020,
        ExportFlags_JPGinTIFF              = 0x00000040,
        ExportFlags_FillSmallGaps          = 0x00000080,
        ExportFlags_AllowLossy             = 0x00000100,
        ExportFlags_16BitSamples           = 0x00000200,
        ExportFlags_UseLZW                 = 0x00000400,
        ExportFlags_NoTransparent          = 0x00000800,
        ExportFlags_AddAlpha               = 0x00001000,
        ExportFlags_SeparateVectorLayers   = 0x00002000,
        ExportFlags_HidePartialLabels      = 0x00004000,
        ExportFlags_ExportSlopeValues      = 0x00008000,
        ExportFlags_ExportSlopeDirValues   = 0x00010000,
        ExportFlags_UseEsriHdrFormat       = 0x00020000,
        ExportFlags_BigEndian              = 0x00040000,
        ExportFlags_ForceSquareSamples     = 0x00080000,
        ExportFlags_NoCompression          = 0x00100000,
        ExportFlags_UseRGBIfTooManyColors  = 0x00200000,
        ExportFlags_SkipEmpty              = 0x00400000,
        ExportFlags_GenAuxXmlFile          = 0x00800000,
        ExportFlags_UseDeflate             = 0x01000000,
        ExportFlags_ExcludeVectorLayers    = 0x02000000,
        ExportFlags_IncludeMapLayout       = 0x04000000,
        ExportFlags_UseNearBlack           = 0x08000000,

        /// <summary>
        /// These five share the top four bits as values, not independent bits.
        /// BestRasterLayersHiRes (0x30000000) equals BestRasterLayers | LowResRasterLayers, and
        /// BestRasterChart (0x50000000) equals BestRasterLayers | HiResRasterLayers. A plain bit
        /// test would therefore match several of them; compare (flags &amp; ExportFlags_RasterMask)
        /// with == instead.
        /// </summary>
        ExportFlags_BestRasterLayers       = 0x10000000,
        ExportFlags_BestRasterLayersHiRes  = 0x30000000,
        ExportFlags_LowResRasterLayers     = 0x20000000,
        ExportFlags_HiResRasterLayers      = 0x40000000,
        ExportFlags_BestRasterChart        = 0x50000000,

        /// <summary>
        /// For example, 0x30000400 &amp; 0xF0000000 gives 0x30000000 (BestRasterLayersHiRes) and
        /// drops the UseLZW option bit 0x400.
        /// </summary>
        ExportFlags_RasterMask             = 0xF0000000 // layer display options mask
    }
}
