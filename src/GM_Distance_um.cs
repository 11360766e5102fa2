using System.Runtime.InteropServices;
using GlobalMapper.Types;

namespace GlobalMapper
{
    /// <summary>
    /// Native pairing of a distance value with its units, in sequential layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct GM_Distance_um
    {
        public double umDistance; //!< the value of the distance
        public UNIT umUnits; //!< the units of the distance
    };
}
