using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
    /// <summary>
    /// One entry of a custom shader: an elevation and the colour drawn there.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct GM_ElevColor_t
    {
        /// <summary>
        /// Elevation in meters.
        /// </summary>
        public double mElev;
        /// <summary>
        /// Colour packed as ABGR (0xAABBGGRR).
        /// </summary>
        public uint mColor;
    }
}
