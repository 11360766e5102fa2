/*
 * Bit flags for the feature kinds a selection covers; All (0x07) is areas, lines and points, and
 * AllEx (0x1f) also adds meshes and lidar.
 */
namespace GlobalMapper.Types
{
    public enum GM_SelectFlags_t32 : uint
    {
        SelectFlags_Areas = 0x0001,
        SelectFlags_Lines = 0x0002,
        SelectFlags_Points = 0x0004,
        SelectFlags_Meshes = 0x0008,
        SelectFlags_Lidar = 0x0010,
        SelectFlags_All = 0x0007,                     
        SelectFlags_AllEx = 0x001f
    }
}
