/*
 * Gives a point's native style: a wide-string symbol name, an embedded font, label switches,
 * rotation and scale.
 */
using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct GM_PointStyle_um
    {
        [MarshalAs(UnmanagedType.LPWStr)] public string umSymbolName;

        public GM_FontDef_um umFont;

        /// <summary>
        /// These are plain bytes rather than bool, so each takes one native byte instead of the
        /// four bytes a bool field marshals to by default.
        /// </summary>
        public byte umDrawLabel;

        public byte umDrawLabelAlways;

        public ushort umRotation;

        public float umScale;
    }
}
