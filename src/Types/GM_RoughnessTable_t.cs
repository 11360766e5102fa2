/*
 * Roughness lookup tables numbered from 0 to 7. Roughness_NumTypes is 8, the count, and with no
 * base type given the enum is a 4-byte int.
 */
namespace GlobalMapper.Types
{
    public enum GM_RoughnessTable_t
    {
        Roughness_CorineSummer = 0,
        Roughness_CorineWinter,

        Roughness_VCF,
        Roughness_NLCD,
        Roughness_GlobCoverESA2009,
        Roughness_GlobeLand30,
        Roughness_ESA_CCI,
        Roughness_GlobCoverESA2020,

        Roughness_NumTypes
    }
}
