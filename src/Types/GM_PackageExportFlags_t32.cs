/*
 * Bit flags for package export. Each member is a separate power of two from 0x01 to 0x400000, and
 * they are ORed into one 32-bit value.
 */
using System;

namespace GlobalMapper.Types
{
    [Flags]
    public enum GM_PackageExportFlags_t32 : uint
    {
        ExportPackage_LatLongWGS84      = 0x01,
        ExportPackage_DoublePrecision   = 0x02,
        ExportPackage_DiscardAttributes = 0x04,
        ExportPackage_HideProgress      = 0x08,
        ExportPackage_KeepAllStyles     = 0x10,
        ExportPackage_UseNativeProj     = 0x20,
        ExportPackage_CombineVectorLayers = 0x40,
        ExportPackage_ExtraElevPrecision  = 0x80,
        ExportPackage_EmbedImages       = 0x100,
        /// <summary>
        /// The three No*Features bits (0x200, 0x400, 0x800) are independent, so excluding all three
        /// feature kinds means OR-ing them to 0xE00.
        /// </summary>
        ExportPackage_NoAreaFeatures    = 0x200,
        ExportPackage_NoLineFeatures    = 0x400,
        ExportPackage_NoPointFeatures   = 0x800,
        ExportPackage_MobileFormat      = 0x1000,
        ExportPackage_IncludeThumbnail  = 0x2000,
        ExportPackage_UseJP2            = 0x4000,
        /// <summary>
        /// AlwaysUseJP2 (0x8000) is its own bit, not a superset of UseJP2 (0x4000). Setting it does
        /// not set UseJP2, and a test for one bit never finds the other.
        /// </summary>
        ExportPackage_AlwaysUseJP2      = 0x8000,
        ExportPackage_SortLidar         = 0x10000,
        ExportPackage_ResampleExternally= 0x20000,
        ExportPackage_KeepHiddenFeatures= 0x40000,
        ExportPackage_IgnoreBounds      = 0x80000,
        ExportPackage_IncludeViewBounds = 0x100000,
        ExportPackage_EmbedImagesAll    = 0x200000,
        ExportPackage_EmbedAudio        = 0x400000
    }
}
