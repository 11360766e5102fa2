/*
 * Export options for GeoPackage, laid out sequentially for the engine; the flag is stored as one
 * byte and read or set as a bool.
 */
using System;
using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
    /// <summary>
    /// Options for a GeoPackage export.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct GM_ExportOptsGeoPackage_t
    {
        byte _AddStyleAttrs;

        public bool mAddStyleAttrs
        {
            get { return Convert.ToBoolean(_AddStyleAttrs); }
            set { _AddStyleAttrs = Convert.ToByte(value); }
        }
    }
}
