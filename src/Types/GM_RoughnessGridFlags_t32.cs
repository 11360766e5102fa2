/*
 * Bit flags for roughness grid creation. The two options, 0x1 and 0x2, combine with OR.
 */
using System;

namespace GlobalMapper.Types
{
    // flags
    [Flags]
    public enum GM_RoughnessGridFlags_t32 : uint
    {
        RoughnessFlags_DisableProgress = 0x00000001,
        RoughnessFlags_DontFixInvalid  = 0x00000002
    }
}
