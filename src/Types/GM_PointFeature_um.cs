/*
 * Gives a point feature's native layout: shared vector-feature info, then position, then point
 * style, each embedded by value in that order.
 */
using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct GM_PointFeature_um
    {
        public GM_VectorFeature_um umFeatureInfo;

        public GM_Point_t umPos;

        public GM_PointStyle_um umPointStyle;
    }
}
