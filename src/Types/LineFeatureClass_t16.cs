/*
 * Built-in line feature class codes, grouped into ranges bounded by LFC_MIN_* and LFC_MAX_*
 * aliases, with custom classes starting at LFC_FIRST_CUSTOM (512) and LFC_INVALID (0xffff) as a
 * sentinel. The bounds share values with real members, so a raw code can be tested with min <=
 * value && value <= max.
 */
using System;

namespace GlobalMapper.Types
{
    public enum LineFeatureClass_t16 : UInt16
    {
        // first set of feature class are automated by Global Mapper
        LFC_MIN_LINE = 0,

        // Roads
        LFC_NONE = 0,

        /// <summary>
        /// The road range runs from 1 to 12, but 9 and 11 are unnamed, so a code that passes the
        /// range test need not be a defined member.
        /// </summary>
        LFC_MIN_ROAD = 1,
        LFC_INTERSTATE = 1,
        LFC_MAJOR_HWY = 2,
        LFC_STATE_HWY = 3,
        LFC_ARTERIAL = 4,
        LFC_COLLECTOR = 5,
        LFC_RESIDENTIAL = 6,
        LFC_ALLEY = 7,
        LFC_RAMP = 8,

        LFC_UNPAVED = 10,

        LFC_COUNTY_ROUTE = 12,

        LFC_MAX_ROAD = 12,

        // Water Features
        LFC_STREAM = 15,
        /// <summary>
        /// Stream codes 15 to 17 have no MIN and MAX bounds, so no range test covers them.
        /// </summary>
        LFC_STREAM_INT = 16,
        LFC_STREAM_DRY = 17,

        // Railroad Features
        LFC_MIN_RAILROAD = 18,
        LFC_RAILROAD_CLASS1A = 18,
        LFC_RAILROAD_CLASS1B = 19,
        LFC_RAILROAD_OTHER = 20,
        LFC_MAX_RAILROAD = 20,


        LFC_SHORELINE = 21,
        LFC_TRAIL = 22,
        LFC_DATABASE = 23,

        LFC_GRID_LINE = 24,
        LFC_GRID_LINE_MINOR = 25,
        LFC_GRID_LINE_MAJOR = 26,

        LFC_LOCAL_FERRY = 27,

        LFC_MJR_PLTCL = 28,
        LFC_MNR_PLTCL = 29,
        LFC_INTRN_PLTCL = 30,

        LFC_CITY_BDRY = 31,
        LFC_INVISIBLE_BDRY = 32,

        LFC_POWERLINE = 33,
        LFC_PARK_BOUNDARY = 34,
        LFC_PIPELINE = 35,

        LFC_MIN_CONTOUR = 36,
        LFC_CONTOUR = 36,
        LFC_CONTOUR_MINOR = 37,
        LFC_CONTOUR_MAJOR = 38,
        LFC_CONTOUR_SUPP = 39,
        LFC_MAX_CONTOUR = 39,

        LFC_MIN_WATER = 40,
        LFC_RIVER_UNKNOWN = 40,
        LFC_RIVER_LT_20KM = 41,
        LFC_RIVER_50KM = 42,
        LFC_RIVER_100KM = 43,
        LFC_RIVER_250KM = 44,
        LFC_RIVER_GT_250KM = 45,
        LFC_MAX_WATER = 45,

        LFC_MIN_BATHY_CONTOUR = 46,
        LFC_BATHY_CONTOUR = 46,
        LFC_BATHY_MINOR = 47,
        LFC_BATHY_MAJOR = 48,
        LFC_BATHY_SUPP = 49,
        LFC_MAX_BATHY_CONTOUR = 49,

        LFC_UNKNOWN = 50,

        LFC_MEASUREMENT = 51,
        LFC_RUNWAY = 52,
        LFC_TRACKLOG = 53,
        LFC_MARINE_ROUTE = 54,
        LFC_DIGITIZER_LINE = 55,
        LFC_DELETED_LINE = 56,
        LFC_SELECTED_LINE = 57,
        LFC_COURSE_LINE = 58,
        LFC_RANGE_RING_RADIAL = 59,
        LFC_CROSS_SECTION = 60,
        LFC_BASE_S52 = 61,
        LFC_BREAKLINE = 62,
        LFC_FLIGHT_PATH = 63,

        /// <summary>
        /// LFC_MAX_LINE_AUTOMATION (64) is one past LFC_FLIGHT_PATH, while LFC_MAX_LINE (63) is
        /// that last code itself; compare with &lt; against the first and with &lt;= against the
        /// second.
        /// </summary>
        LFC_MAX_LINE_AUTOMATION = 64,
        LFC_MAX_LINE = 63,

        /// <summary>
        /// Codes 64 to 511 are undefined; 0xffff is the largest UInt16 value.
        /// </summary>
        LFC_FIRST_CUSTOM = 512,
        LFC_INVALID = 0xffff
    }
}
