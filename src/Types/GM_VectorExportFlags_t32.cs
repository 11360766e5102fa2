/*
 * Bit flags for vector export, combined with bitwise OR; each named option from 0x0001 to 0x0400
 * is a single distinct bit.
 */
namespace GlobalMapper.Types
{
    public enum GM_VectorExportFlags_t32 : uint
    {
        VectorExportFlags_GenPRJFile = 0x0001,
        VectorExportFlags_HideProgress = 0x0002,
        VectorExportFlags_ExportAreas = 0x0004,
        VectorExportFlags_ExportLines = 0x0008,
        VectorExportFlags_ExportPoints = 0x0010,
        VectorExportFlags_ExportAttrs = 0x0020,
        VectorExportFlags_Export3D = 0x0040,
        VectorExportFlags_NoHeaderRow = 0x0080,
        VectorExportFlags_IncludeLatLonCols = 0x0100,
        VectorExportFlags_NoLatLonFormatting = 0x0200,
        VectorExportFlags_ExportMGRS = 0x0400,
        /// <summary>
        /// ExportAll (0x1c) is only ExportAreas | ExportLines | ExportPoints (0x04 | 0x08 | 0x10);
        /// it sets no other option, such as attributes or 3D.
        /// </summary>
        VectorExportFlags_ExportAll = 0x001c
    }
}
