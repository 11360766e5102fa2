/*
 * Internal layout for a vector feature: a name, a description, a class code, and an unmanaged
 * attribute list pointer whose entry count is umNumAttrs.
 */
using System;

namespace GlobalMapper.Types
{
    internal struct GM_VectorFeature_um
    {
        public string umName;
        public string umDesc;
        public UInt16 umClass;
        public IntPtr umAttrList;
        public UInt16 umNumAttrs;
    }
}
