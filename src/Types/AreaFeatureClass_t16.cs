/*
 * Gives area feature classes numeric codes in a ushort. Some names are aliases sharing a value
 * with another member, marking the inclusive ends of the city, park and water groups. Codes are
 * not all declared in numeric order, and built-in codes stop at 104 while custom ones start at
 * 512.
 */
namespace GlobalMapper.Types
{
    public enum AreaFeatureClass_t16 : ushort
    {
        /// <summary>
        /// AFC_MIN and AFC_NONE are both 0, so a switch or name lookup on 0 cannot tell them apart.
        /// </summary>
        AFC_MIN = 0,
        AFC_NONE = 0,
        AFC_ISLAND = 1,
        AFC_RESERVATION = 2,
        AFC_SNOW_OR_GLACIER = 3,
        AFC_SALT = 4,
        AFC_SAND = 5,
        AFC_ROCK = 6,
        AFC_REEF = 7,
        AFC_MIN_CITY_MA = 10,
        AFC_CITY_LARGE = 10,
        AFC_CITY_SMALL = 11,
        AFC_CITY_UNKNOWN = 12,
        AFC_MAX_CITY_MA = 12,
        AFC_COVERAGE = 15,
        AFC_MAP_CATALOG_LAYER = 16,
        /// <summary>
        /// The park span 20..26 also holds the unnamed codes 21 and 24.
        /// </summary>
        AFC_MIN_PARK = 20,
        AFC_NTNL_PARK_MJR = 20,
        AFC_NTNL_PARK_OTHR = 22,
        AFC_STATE_PARK_MJR = 23,
        AFC_STATE_PARK_OTHR = 25,
        AFC_URBAN_PARK = 26,
        AFC_MAX_PARK = 26,
        AFC_WETLAND = 33,
        AFC_TUNDRA = 34,
        AFC_WOODS = 35,
        AFC_SCRUB = 36,
        AFC_ORCHARD = 37,
        AFC_CROPLAND = 38,
        AFC_SCATTERED_TREES = 39,
        /// <summary>
        /// The water span runs 40..76, from OCEAN through STILL_WATER_DRY, including unnamed gaps
        /// such as 41..59.
        /// </summary>
        AFC_MIN_WATER = 40,
        AFC_OCEAN = 40,
        AFC_STILL_WATER_MJR = 60,
        AFC_STILL_WATER_250MI = 61,
        AFC_STILL_WATER_100MI = 62,
        AFC_STILL_WATER_50MI = 63,
        AFC_STILL_WATER_10MI = 64,
        AFC_STILL_WATER_5MI = 65,
        AFC_STILL_WATER_1MI = 66,
        AFC_STILL_WATER_HALF = 67,
        AFC_STILL_WATER_LT_HALF = 68,
        AFC_STILL_WATER_UNK = 69,
        AFC_FLOW_WATER_MJR = 70,
        AFC_FLOW_WATER_RGNL = 71,
        AFC_FLOW_WATER_MNR = 72,
        AFC_FLOW_WATER_INT = 73,
        AFC_STILL_WATER_INT = 75,
        AFC_STILL_WATER_DRY = 76,
        AFC_MAX_WATER = 76,
        AFC_LAND_GRANT = 77,
        AFC_COUNTY = 78,
        AFC_STATE = 79,
        AFC_COUNTRY = 80,
        AFC_SURVEY_SECTION = 81,
        AFC_COUNTY_SUBDIVISION = 95,
        AFC_ISOBATH = 85,
        AFC_ANCHORAGE = 86,
        AFC_LAND = 87,
        AFC_INTERTIDAL_AREA = 88,
        AFC_MARINE_INFO_AREA = 89,
        AFC_MARINE_TRAFFIC_ZONE = 91,
        AFC_MISC_STRUCTURE = 82,
        AFC_MEASUREMENT = 83,
        AFC_ISOHEIGHT = 84,
        AFC_RANGE_RING = 92,
        AFC_VIEW_SHED_COVERAGE = 93,
        AFC_TIN_FACE = 94,
        AFC_ROUGHNESS = 96,
        AFC_BUILDING_ROOF = 100,
        AFC_BUILDING_WALL = 101,
        AFC_BUILDING_GROUND = 102,
        AFC_BUILDING_FLOOR = 103,
        AFC_BASE_S52 = 104,
        AFC_UNKNOWN = 90,
        /// <summary>
        /// AFC_MAX_BUILTIN aliases BASE_S52 at 104; codes 105..511 have no name here, and 0xFFFF is
        /// the largest ushort.
        /// </summary>
        AFC_MAX_BUILTIN = 104,
        AFC_FIRST_CUSTOM = 512,
        AFC_INVALID = 0xFFFF
    }
}
