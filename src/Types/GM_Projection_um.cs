/*
 * Gives a full projection's native layout: system, datum and unit, then an attribute count and
 * sixteen attribute slots stored inline.
 */
using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct GM_Projection_um
    {
        public PROJSYS umProjSys;

        public DATUM umDatum;

        public UNIT umUnit;

        /// <summary>
        /// umNumAttrs tells how many slots are in use. All sixteen fields are laid out inline, so
        /// the struct's marshaled size does not change with the count.
        /// </summary>
        public uint umNumAttrs;

        public GM_ProjAttrValue_t umAttr1;

        public GM_ProjAttrValue_t umAttr2;

        public GM_ProjAttrValue_t umAttr3;

        public GM_ProjAttrValue_t umAttr4;

        public GM_ProjAttrValue_t umAttr5;

        public GM_ProjAttrValue_t umAttr6;

        public GM_ProjAttrValue_t umAttr7;

        public GM_ProjAttrValue_t umAttr8;

        public GM_ProjAttrValue_t umAttr9;

        public GM_ProjAttrValue_t umAttr10;

        public GM_ProjAttrValue_t umAttr11;

        public GM_ProjAttrValue_t umAttr12;

        public GM_ProjAttrValue_t umAttr13;

        public GM_ProjAttrValue_t umAttr14;

        public GM_ProjAttrValue_t umAttr15;

        public GM_ProjAttrValue_t umAttr16;
    }
}
