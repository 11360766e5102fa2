/*
 * Gives the sequential native layout for one online data source: a wide-string name, its source
 * type, and an attribute list passed as a pointer plus a count.
 */
using System;
using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct GM_OnlineSourceInfo_um
    {
        [MarshalAs(UnmanagedType.LPWStr)] public string umName;

        public GM_OnlineSourceType_t32 umType;

        /// <summary>
        /// This is a raw pointer, and the number of entries behind it is in umAttrListSize, so the
        /// two fields must be read and set together.
        /// </summary>
        public IntPtr umAttrList;

        public uint umAttrListSize;
    }
}
