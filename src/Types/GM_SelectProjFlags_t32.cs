/*
 * Bit flags for projection selection; only bit 0x0001 is defined.
 */
namespace GlobalMapper.Types
{
    public enum GM_SelectProjFlags_t32 : uint
    {
        SelectProj_NoInterplanetaryDatums = 0x0001
    };
}
