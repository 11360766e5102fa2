/*
 * Byte codes 0 to 3 for how overlapping values are blended; BLENDING_NUM_TYPES (4) counts them.
 */
namespace GlobalMapper.Types
{
    public enum GM_ShaderBlendingAlg_t8 : byte
    {
        BLENDING_ALG_AVERAGE = 0,
        BLENDING_ALG_MAXIMUM = 1,
        BLENDING_ALG_MINIMUM = 2,
        BLENDING_ALG_WEIGHTED_AVERAGE = 3,

        BLENDING_NUM_TYPES = 4
    }
}
