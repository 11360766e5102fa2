/*
 * Bit flags for PDF export options. Each member is a separate single bit from 0x01 to 0x40, so
 * options combine with bitwise OR.
 */
using System;

namespace GlobalMapper.Types
{
    [Flags]
    public enum GM_PDFExportFlags_t32 : uint
    {
        PDF_FillPage                = 0x01,
        PDF_Landscape               = 0x02,
        PDF_UseFilenamesForLayers   = 0x04,
        PDF_BorderStyleValid        = 0x08,
        PDF_HideProgress            = 0x10,
        PDF_NoJPGCompression        = 0x20,
        PDF_DontIncludeMapLayout    = 0x40
    }
}
