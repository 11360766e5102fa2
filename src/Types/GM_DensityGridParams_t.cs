using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
    /// <summary>
    /// Settings for a grid of point density.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct GM_DensityGridParams_t
    {
        public GM_DensityGridFlags_t32 mFlags;
        public GM_DensityKernelType_t8 mKernelType;
        /// <summary>
        /// Radius around each cell within which points are counted, in ground units.
        /// </summary>
        public double mKernelRadius;
        public double mXSpacing;
        public double mYSpacing;
    }
}
