/*
 * Gives a pixel rectangle's native layout as four signed ints in left, right, top, bottom order.
 * Sequential layout makes that order set the native offsets.
 */
using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct GM_PixelRect_um
    {
        public int umLeft;

        public int umRight;

        public int umTop;

        public int umBottom;
    }
}
