/*
 * Declares the 3D view-change callback signatures: one takes the native rectangle by reference,
 * the other the managed rectangle.
 */
using System;
using GlobalMapper.Types;

namespace GlobalMapper
{
    namespace GM3D
    {
        internal delegate void UM_3DChangeViewCallbackFunc(ref GM_Rectangle_um aNewViewBounds, IntPtr aUserData);
        public delegate void GM_Change3DViewCallbackFunc(GM_Rectangle_t aNewViewBounds, IntPtr aUserData);
    }
}
