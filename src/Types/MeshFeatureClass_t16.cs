/*
 * Mesh feature class codes: built-in codes up to MFC_MAX_BUILTIN (103), custom classes from 512,
 * and 0xffff as invalid.
 */
using System;

namespace GlobalMapper.Types
{
    public enum MeshFeatureClass_t16 : UInt16
    {
        MFC_MIN = 0,
        MFC_NONE = 0,

        MFC_MISC_STRUCTURE = 1,

        MFC_UNKNOWN = 90,

        MFC_MAX_BUILTIN = 103,

        MFC_FIRST_CUSTOM = 512,
        MFC_INVALID = 0xffff
    }
}
