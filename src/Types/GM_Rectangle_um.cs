/*
 * Gives an axis-aligned rectangle's native layout as min X, min Y, max X and max Y doubles, in
 * that order.
 */
using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct GM_Rectangle_um
    {
        public double umMinX;

        public double umMinY;

        public double umMaxX;

        public double umMaxY;
    }
}
