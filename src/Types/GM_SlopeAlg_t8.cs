/*
 * Slope algorithm codes 0 to 3, counted by SlopeAlg_NumTypes; SlopeAlg_Default aliases
 * SlopeAlg_Combined4, which is 0, the same as default(GM_SlopeAlg_t8).
 */
namespace GlobalMapper.Types
{
    public enum GM_SlopeAlg_t8 : byte
    {
        SlopeAlg_Combined4 = 0,
        SlopeAlg_Combined8 = 1,
        SlopeAlg_Max4 = 2,
        SlopeAlg_Max8 = 3,
        SlopeAlg_NumTypes = 4,

        SlopeAlg_Default = SlopeAlg_Combined4
    }
}
