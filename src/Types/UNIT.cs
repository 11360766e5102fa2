/*
 * Linear and angular unit codes for projections, numbered 0 to 27 without gaps; PRJ_NUM_UNITS (28)
 * counts them, and PRJ_UNIT_UNKNOWN (-1) marks an unknown unit.
 */
namespace GlobalMapper.Types
{
    public enum UNIT : short
    {
        /// <summary>
        /// Radians (0), arc seconds (3), arc degrees (4) and grades (8) are angles; every other
        /// code is a length.
        /// </summary>
        PRJ_UNIT_RADIANS = 0,
        PRJ_UNIT_US_FEET = 1,
        PRJ_UNIT_METERS = 2,
        PRJ_UNIT_ARC_SECONDS = 3,
        PRJ_UNIT_ARC_DEGREES = 4,
        PRJ_UNIT_INTERNATIONAL_FEET = 5,
        PRJ_UNIT_NAUTICAL_MILES = 6,
        PRJ_UNIT_YARDS = 7,
        PRJ_UNIT_GRADES = 8,
        PRJ_UNIT_INDIAN_YARD = 9,
        PRJ_UNIT_CLARKE_FEET = 10,
        PRJ_UNIT_INCHES = 11,
        PRJ_UNIT_LINKS = 12,
        PRJ_UNIT_CLARKE_LINKS = 13,
        PRJ_UNIT_CAPE_FEET = 14,
        PRJ_UNIT_CENTIMETERS = 15,
        PRJ_UNIT_MILLIMETERS = 16,
        PRJ_UNIT_KILOMETERS = 17,
        PRJ_UNIT_CHAINS_BENOIT = 18,
        PRJ_UNIT_CHAINS_SEARS = 19,
        PRJ_UNIT_BRITISH_CHAIN_SEARS_1922_TRUNC = 20,
        PRJ_UNIT_CLARKE_YARD = 21,
        PRJ_UNIT_GERMAN_LEGAL_METER = 22,
        PRJ_UNIT_GOLD_COAST_FEET = 23,
        PRJ_UNIT_SEARS_YARD = 24,
        PRJ_UNIT_SEARS_FEET = 25,
        PRJ_UNIT_MILES = 26,
        PRJ_UNIT_INTERNATIONAL_INCHES = 27,

        PRJ_NUM_UNITS = 28,

        /// <summary>
        /// The signed short base type lets this value be -1, which lies outside 0 to 27, so the
        /// check 0 &lt;= u &amp;&amp; u &lt; PRJ_NUM_UNITS rejects it.
        /// </summary>
        PRJ_UNIT_UNKNOWN = -1
    }
}
