/*
 * Gives the native layout for one projection system: its id and wide-string name, then datum,
 * unit, zone and attribute lists, each as a pointer and a count.
 */
using System;
using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct GM_ProjectionInfo_um
    {
        public PROJSYS umProjSys;

        [MarshalAs(UnmanagedType.LPWStr)] public string umProjSysName;

        /// <summary>
        /// Each IntPtr here pairs with the int count after it. These counts are signed, unlike the
        /// uint sizes in other structs.
        /// </summary>
        public IntPtr umDatumList;

        public int umDatumListSize;

        public IntPtr umUnitList;

        public int umUnitListSize;

        public IntPtr umZoneList;

        public int umZoneListSize;

        public IntPtr umAttrList;

        public int umAttrListSize;
    }
}
