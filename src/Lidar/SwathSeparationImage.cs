/*
 * Holds the swath separation image options: a flag set and a sequential setup struct carrying
 * layer handles, optional bounds, filters, gridding choices and a shader name.
 */
using System.Runtime.InteropServices;

namespace GlobalMapper.Lidar
{
    public enum GM_SwathSeparationImageFlags_t32 : uint
    {
        SSI_UseLayerForFlightLine = 0x01,
        SSI_HideProgress = 0x02,
        SSI_SaveDebugLayers = 0x04,
        SSI_SaveWorldFile = 0x08,
        SSI_SavePRJFile = 0x10,
        SSI_LoadGeneratedImage = 0x20,
        /// <summary>
        /// The defaults are 0x08 | 0x10 | 0x20 = 0x38: world file, PRJ file and loading the
        /// generated image.
        /// </summary>
        SSI_DefaultFlags = (SSI_SaveWorldFile | SSI_SavePRJFile | SSI_LoadGeneratedImage)
    }

    /// <summary>
    /// Field order is the marshaled layout, so fields must not be reordered.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct GM_SwathSeparationImageSetup_um
    {
        public GM_SwathSeparationImageFlags_t32 umFlags;
        public System.IntPtr umPointCloudLayerList;        // layer handles
        public uint umPointCloudLayerListCount;
        public System.IntPtr umBounds;                     // GM_Rectangle_um*, NULL for the layers' bounds
        public GM_LidarClassFilter_t umClassFilter;
        public GM_LidarReturnMask_t32 umReturnMask;
        public Types.GM_GridAlg_t8 umGridAlg;
        public double umGridBinMult;
        public string umShaderName;
    }
}
