using System;
using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
    /// <summary>
    /// Information about a map catalog. Blittable, so _Size reaches the engine through the out
    /// parameter.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct GM_MapCatalogInfo_t
    {
        /// <summary>
        /// Internal so callers cannot set it; code that passes the struct to the engine fills it
        /// with the struct size.
        /// </summary>
        internal uint _Size;
        public uint mNumMaps;
        public GM_MapCatalogDisplayType_t8 mDisplayType;
        /// <summary>
        /// Stored as a single byte to keep the struct blittable; the property below converts.
        /// </summary>
        byte _HideBounds;
        public double mDisplayValue;
        public double mDisplayValue2;

        public bool mHideBounds
        {
            get { return Convert.ToBoolean(_HideBounds); }
            set { _HideBounds = Convert.ToByte(value); }
        }
    }
}
