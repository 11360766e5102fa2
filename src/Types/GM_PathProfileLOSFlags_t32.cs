/*
 * Bit flags for path-profile line-of-sight requests. LOS_DEFAULT is zero and means no bits are
 * set.
 */
using System;

namespace GlobalMapper.Types
{
    [Flags]
    public enum GM_PathProfileLOSFlags_t32 : uint
    {
        /// <summary>
        /// Because this value is zero, (flags &amp; LOS_DEFAULT) is always zero, so test for it
        /// with == rather than a bit test.
        /// </summary>
        LOS_DEFAULT                         = 0x00,
        PathProfile_LOSValid                = 0x01,
        PathProfile_LOSIgnoreEndpoints      = 0x02,
        PathProfile_LOSFromHeightAbsolute   = 0x04,
        PathProfile_LOSToHeightAbsolute     = 0x08,
        PathProfile_IgnoreEarthCurvature    = 0x10
    }
}
