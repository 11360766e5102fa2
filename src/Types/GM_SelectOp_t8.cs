/*
 * Selection operations numbered 0 to 3; SelectOp_NumTypes (4) counts them.
 */
namespace GlobalMapper.Types
{
    public enum GM_SelectOp_t8 : byte
    {
        SelectOp_New,
        SelectOp_Add,
        SelectOp_Remove,
        SelectOp_Toggle,
        SelectOp_NumTypes
    }
}
