using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
    /// <summary>
    /// Settings for generating streams and drainage areas from elevation grids.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct GM_WatershedParams_t
    {
        /// <summary>
        /// Combination of GM_WatershedFlags_32 values.
        /// </summary>
        public GM_WatershedFlags_32 mFlags;
        /// <summary>
        /// Number of upstream cells that must drain through a cell before it is part of a stream.
        /// </summary>
        public uint mStreamThreshold;
    }
}
