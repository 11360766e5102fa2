/*
 * Gives named 16-bit unsigned layer levels around a default of 32768, with surface and marine
 * layers below it and linear, building and measurement layers above.
 */
using System;

namespace GlobalMapper.Types
{
    public enum ZLevel_t16 : UInt16
    {
        Z_LVL_MIN = 0,                          // Minimum Z-level
        Z_LVL_DFLT = 32768,						// Default Z-level
        Z_LVL_MAX = UInt16.MaxValue,		    // Maximum Z-level

        /// <summary>
        /// From 30720 up to contours at 32512, levels rise in steps of 256.
        /// </summary>
        Z_LVL_LAND = 30720,
		Z_LVL_URBAN_AREA = 30976,
		Z_LVL_PARK = 31232,
		Z_LVL_SURFACE_COVER = 31488,
		Z_LVL_WATER = 31744,
		Z_LVL_INTERTIDAL = 32000,
		Z_LVL_ISOBATH = 32256,

		Z_LVL_MISC_MARINE = 33024,

		// Building-specific z-levels
		Z_LVL_BLDG_GROUND = 33025,		            // Building ground
		Z_LVL_BLDG_FLOOR = 33026,                   // Building floor
		Z_LVL_BLDG_WALL = 33027,                    // Building wall
		Z_LVL_BLDG_ROOF = 33028,                    // Building roof

		Z_LVL_CONTOURS = 32512,
		/// <summary>
		/// Shares 33024 with Z_LVL_MISC_MARINE, so the two compare equal and either name may be
		/// returned for that value.
		/// </summary>
		Z_LVL_ROADS = 33024,
		Z_LVL_POWERLINES = 33040,
		Z_LVL_BOUNDARIES = 33280,
        Z_LVL_MEASUREMENT = 34048,
    }
}
