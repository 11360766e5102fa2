using System;

namespace GlobalMapper.Types
{
    // these values, which describe the general type of data in a grid, are used to determine
    //   the kinds of operations that may be performed using that grid (Ex: a Grid output by the
    //   Viewshed generation tool is a viewshed type grid and only supports operations specific
    //   to analysis of viewshed grids
    [Flags]
    public enum GM_RasterTypeFlags_t32 : uint
    {
        RasterType_Image          = 0x00000001,
        RasterType_ElevGrid       = 0x00000002,
        RasterType_Density        = 0x00000004,
        RasterType_Roughness      = 0x00000008,
        RasterType_ViewShed       = 0x00000010,
        RasterType_LandCover      = 0x00000020,
        RasterType_PowerGrid      = 0x00000040,
        RasterType_Count          = 0x00000080,
        RasterType_Intensity      = 0x00000100,
        RasterType_NDVI           = 0x00000200,
        RasterType_NDWI           = 0x00000400,
        RasterType_Gravity        = 0x00000800,
        RasterType_Temp           = 0x00001000,
        RasterType_Velocity       = 0x00002000,
        RasterType_UnspecNonElev  = 0x00004000,
        RasterType_Class          = 0x00008000,
        RasterType_Curvature      = 0x00010000,
        RasterType_Slope          = 0x00020000,

        /// <summary>
        /// Combined masks; test them with a bitwise AND, because HasFlag needs every bit to be set.
        /// </summary>
        RasterType_NoWaterMask = RasterType_Density | RasterType_Roughness | RasterType_LandCover |
                          RasterType_PowerGrid | RasterType_Count | RasterType_Intensity |
                          RasterType_NDVI | RasterType_NDWI | RasterType_Temp | RasterType_Velocity |
                          RasterType_Class | RasterType_Curvature | RasterType_Slope,

        /// <summary>
        /// Grid types whose cell values are counts or codes, so blending neighbouring cells would
        /// make them meaningless.
        /// </summary>
        RasterType_NoInterpolateMask = RasterType_LandCover | RasterType_Count | RasterType_Class,
    }
}
