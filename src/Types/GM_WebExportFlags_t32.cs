/*
 * Bit flags for tiled web export; every member except DEFAULT_WEB_EXPORT is a distinct single bit,
 * and options are combined with bitwise OR.
 */
namespace GlobalMapper.Types
{
    public enum GM_WebExportFlags_t32 : uint
    {
        /// <summary>
        /// This value is zero, meaning no flag is set; test for it by equality, not with HasFlag,
        /// because HasFlag with a zero flag returns true for any value.
        /// </summary>
        DEFAULT_WEB_EXPORT = 0x00000000,
        WebExport_NoTransparency = 0x00000001,
        WebExport_DisplayResults = 0x00000002,
        WebExport_HideProgress = 0x00000004,
        WebExport_AddScaleBar = 0x00000008,
        WebExport_AddMapTypeControl = 0x00000010,
        WebExport_AddOverviewMap = 0x00000020,
        WebExport_AutoGrid = 0x00000040,
        WebExport_SkipEmptyTiles = 0x00000080,
        WebExport_WWUseJavaFilenames = 0x00000100,
        WebExport_WWTransparentTiles = 0x00000200,
        WebExport_SkipExistingTiles = 0x00000400,
        WebExport_FillToTileBounds = 0x00000800,
        WebExport_NoHtmlFile = 0x00001000,
        WebExport_ForcePalettePNG = 0x00002000,
        WebExport_DontDeleteCancel = 0x00004000,
        WebExport_OnlyGetTileCount = 0x00008000,
        WebExport_SaveVectorData = 0x00010000,
        WebExport_GenWorldFiles = 0x00020000,
        WebExport_FullTilesOnly = 0x00040000,
        WebExport_ForceTransPNG = 0x00080000,
        WebExport_CreateRowFolders = 0x00100000,
        WebExport_ClampToDataRes = 0x00200000,
        WebExport_LatLonWGS84Tiles = 0x00400000,
        /// <summary>
        /// This is the highest bit, 0x00800000, so every defined flag fits in the low 24 bits of
        /// the uint.
        /// </summary>
        WebExport_AllowTileFillCrop = 0x00800000
    }
}
