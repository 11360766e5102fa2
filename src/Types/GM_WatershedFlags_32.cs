/*
 * Bit flags for watershed generation, one bit each from 0x01 to 0x10, combined with bitwise OR.
 */
namespace GlobalMapper.Types
{
    public enum GM_WatershedFlags_32 : uint
    {
        Watershed_FillGaps = 0x0001,
        Watershed_CreateAreas = 0x0002,
        Watershed_KeepZeroAtZero = 0x0004,
        Watershed_SmoothStreams = 0x0008,
        Watershed_FindRidgeLines = 0x0010
    }
}
