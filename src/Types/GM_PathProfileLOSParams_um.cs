using System;
using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
    /// <summary>
    /// Layout must match the native struct byte for byte; umSize is presumably set to the
    /// marshalled size so the library can check the version.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct GM_PathProfileLOSParams_um
    {
        public uint umSize;

        public GM_PathProfileLOSFlags_t32 umFlags;

        public double umStartX;    // Start Point for Profile in Grid Projection
        public double umStartY;
        public double umEndX;       // End Point of Profile in Grid Projection
        public double umEndY;

        /// <summary>
        /// Caller-owned buffer of umListSize floats that the native side fills with elevations.
        /// </summary>
        public IntPtr umElevList;      // list of floats
        public uint umListSize;        // # of entries in list
        public float umDfltElev;       // only used if can't read raster elevs
        /// <summary>
        /// Caller-owned char buffer; leave it zero to skip the details text, otherwise size it with
        /// umDetailsStrMaxLen.
        /// </summary>
        public IntPtr umDetailsStr;       // message describing LOS results if input char buffer is non-NULL
        public uint umDetailsStrMaxLen;// max length of str (including terminating NULL)

        public double umAtmosphericCorr;  // value of atmospheric correction factor to use for k, 0 indicates use same value as in current set of options
        public float umLOSFromHeight;   // stores the height of the antenna at the start of the transmission (above the first elevation sample)
        public float umLOSToHeight;     //    also (below) as specified by the given flags
        public float umLOSMinClearance; // minimum absolute clearance on line of sight between antennas
        public GM_Point_t umLOSMinClearancePos;  // position along LOS from start where umLOSMinClearance was encountered
        public double umFresnelFreq;      // frequency in MHz used for Fresnel zone calculation
        public double umFresnelPctClear;  // percent of the nearest Fresnel zone under direct line of sight that should have clearance over terrain
        public GM_Point_t umLOSFirstBlockedPos;  // position where LOS is first blocked
        public GM_Point_t umLOSLastBlockedPos;   // position where LOS is last blocked
    }
}
