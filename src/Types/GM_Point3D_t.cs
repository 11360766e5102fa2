using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
    // Structure to define a 3D project point
    [StructLayout(LayoutKind.Sequential)]
    public struct GM_Point3D_t
    {
        // point coordinate values
        public double mX;
        public double mY;

        /// <summary>
        /// Single precision, unlike the double X and Y, so the marshalled layout includes this size
        /// difference.
        /// </summary>
        public float mElev;     // distance in elevation units above the vertical datum
    }
}
