/*
 * Bit flags for raster memory layout, such as channel order, alpha presence, and row and column
 * order and direction, plus a few handling options. Each is a single bit.
 */
using System;

namespace GlobalMapper.Types
{
    [Flags]
    public enum GM_RasterLayoutFlags_t32 : uint
    {
        RasterLayout_BGROrder       = 0x00000001,
        RasterLayout_AlphaPresent   = 0x00000002,
        RasterLayout_CopyData       = 0x00000004,
        RasterLayout_ColMajorOrder  = 0x00000008,
        RasterLayout_ReverseRows    = 0x00000010,
        RasterLayout_ReverseCols    = 0x00000020,
        RasterLayout_HideProgress   = 0x00000040
    }
}
