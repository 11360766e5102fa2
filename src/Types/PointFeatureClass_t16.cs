/*
 * Built-in point feature class codes, grouped into city, political, marine and lidar ranges
 * bounded by PFC_MIN_* and PFC_MAX_* aliases, followed by single landmark and S52 codes up to
 * PFC_MAX_POINT. Custom classes start at PFC_FIRST_CUSTOM (512), and PFC_INVALID (0xffff) is the
 * sentinel. Each bound equals a member's value, so a range test on raw codes uses inclusive limits
 * on both sides.
 */
using System;

namespace GlobalMapper.Types
{
    public enum PointFeatureClass_t16 : UInt16
    {
        // First set of feature classes are true built-in
        PFC_MIN_POINT = 0,

        PFC_NONE = 0,

        /// <summary>
        /// The city range is 1 to 13 inclusive, but 2, 3, 6, 9 and 11 are unnamed; for example, a
        /// raw 9 passes the city range test yet matches no member.
        /// </summary>
        PFC_MIN_CITY = 1,
        PFC_CITY_10M = 1,
        PFC_CITY_1M = 4,
        PFC_CITY_500K = 5,
        PFC_CITY_100K = 7,
        PFC_CITY_50K = 8,
        PFC_CITY_10K = 10,
        PFC_CITY_LT10K = 12,
        PFC_CITY_UNKNOWN = 13,
        PFC_MAX_CITY = 13,

        /// <summary>
        /// PFC_TEXT and PFC_TREE lie outside every bounded range; codes 14 and 17 to 19 are
        /// unnamed.
        /// </summary>
        PFC_TEXT = 15,
        PFC_TREE = 16,

        /// <summary>
        /// The political range is 20 to 25, and 21 is unnamed.
        /// </summary>
        PFC_MIN_POLITICAL = 20,
        PFC_COUNTRY = 20,
        PFC_STATE = 22,
        PFC_COUNTY = 23,
        PFC_ISLAND = 24,

        PFC_LAND_GRANT = 25,
        PFC_MAX_POLITICAL = 25,

        /// <summary>
        /// PFC_MAX_MARINE is 38, but the last named marine code is 36, so 37 and 38 pass the marine
        /// range test without being members.
        /// </summary>
        PFC_MIN_MARINE = 30,
        PFC_ANCHORAGE = 30,
        PFC_BEACON = 31,
        PFC_BOTTOM_CONDITIONS = 32,
        PFC_BUOY = 33,
        PFC_DANGER = 34,
        PFC_LIGHTHOUSE = 35,
        PFC_SPOT_SOUNDING = 36,
        PFC_MAX_MARINE = 38,

        /// <summary>
        /// The lidar range 39 to 54 is contiguous, and each code in it is named.
        /// </summary>
        PFC_MIN_LIDAR = 39,
        PFC_LIDAR_RAILROAD = 39,    // not really point, but still classified into the point set
        PFC_LIDAR_UNCLASSIFIED = 40,
        PFC_LIDAR_BUILDING = 41,
        PFC_LIDAR_GROUND = 42,
        PFC_LIDAR_VEGETATION_LOW = 43,
        PFC_LIDAR_VEGETATION_MEDIUM = 44,
        PFC_LIDAR_VEGETATION_HIGH = 45,
        PFC_LIDAR_WATER = 46,
        PFC_LIDAR_POWER_LINES = 47,
        PFC_LIDAR_TOWERS_OR_POLES = 48,
        PFC_LIDAR_MODEL_KEY_POINT = 49,
        PFC_LIDAR_BRIDGE = 50,
        PFC_LIDAR_ROAD = 51,
        PFC_LIDAR_LOW_POINT_NOISE = 52,
        PFC_LIDAR_OVERLAP = 53,
        PFC_LIDAR_SUBMERGED = 54,
        PFC_MAX_LIDAR = 54,

        /// <summary>
        /// From here to PFC_TIDE, each code from 55 to 133 is named, with no gaps.
        /// </summary>
        PFC_RANGE_RING_CENTER = 55,

        PFC_STRIKE_AND_DIP = 56,

        PFC_PICTURE = 57,

        PFC_ADDRESS_LABEL = 58,

        PFC_WAYPOINT = 59,

        PFC_ARCH = 60,
        PFC_BRIDGE = 61,
        PFC_CLIFF = 62,
        PFC_WATERFALL = 63,
        PFC_GEYSER = 64,
        PFC_SUMMIT = 65,
        PFC_WRECK = 66,
        PFC_MARINA = 67,
        PFC_WELL = 68,
        PFC_TOWER = 69,
        PFC_ROCK = 70,
        PFC_BOAT_RAMP = 71,
        PFC_CAMPGROUND = 72,
        PFC_PARK = 73,
        PFC_PICNIC_AREA = 74,
        PFC_1ST_AID = 75,
        PFC_MILITARY = 76,
        PFC_LANDMARK = 77,
        PFC_RESTROOMS = 78,
        PFC_LODGING = 79,
        PFC_SHOPPING = 80,
        PFC_GOLF_COURSE = 81,
        PFC_LIBRARY = 82,
        PFC_HOSPITAL = 83,
        PFC_SWIMMING_AREA = 84,
        PFC_DAM = 85,
        PFC_MINE = 86,
        PFC_BUILDING = 87,
        PFC_BANK = 88,
        PFC_AIRPORT = 89,
        PFC_SCHOOL = 90,
        PFC_CHURCH = 91,
        PFC_POST_OFFICE = 92,
        PFC_CEMETERY = 93,
        PFC_RESTAURANT = 94,
        PFC_WEIGH_STATION = 95,
        PFC_AMUSEMENT = 96,
        PFC_STADIUM = 97,
        PFC_SPOT_ELEVATION = 98,
        PFC_STREAM_ORIGIN = 99,
        PFC_UNKNOWN = 100,

        // S52
        PFC_SEAWEED = 101,
        PFC_CONTROL_POINT = 102,
        PFC_CURRENT = 103,
        PFC_DISTANCE_MARK = 104,
        PFC_FOG_SIGNAL = 105,
        PFC_PILE = 106,
        PFC_RADAR_REFLECTOR = 107,
        PFC_RETRO_REFLECTOR = 108,
        PFC_SIGNAL_STATION = 109,
        PFC_TOP_MARK = 110,
        PFC_BERTH = 111,
        PFC_SHORELINECONSTRUCTION = 112,
        PFC_CARGO = 113,
        PFC_CRANE = 114,
        PFC_FISHINGFACILITY = 115,
        PFC_WATERTURBULENCE = 116,
        PFC_FORTIFIEDSTRUCTURE = 117,
        PFC_GATE = 118,
        PFC_HULK = 119,
        PFC_INCINERATIONAREA = 120,
        PFC_S52_LANDMARK = 121,
        PFC_LOCALMAGNETICANOMALY = 122,
        PFC_MAGNETICVARIATION = 123,
        PFC_MARINEFARM = 124,
        PFC_MOORING = 125,
        PFC_OFFSHOREPLATFORM = 126,
        PFC_PILOTBOARDING = 127,
        PFC_PRODUCTION = 128,
        PFC_RADIOCALLING = 129,
        PFC_SILO = 130,
        PFC_SLOPING = 131,
        PFC_TIDALSTREAM = 132,
        PFC_TIDE = 133,

        /// <summary>
        /// PFC_MAX_POINT shares the value 133 with PFC_TIDE, so it is an inclusive upper bound for
        /// built-in points.
        /// </summary>
        PFC_MAX_POINT = 133,

        /// <summary>
        /// Codes 134 to 511 are undefined; 0xffff is the largest UInt16 value.
        /// </summary>
        PFC_FIRST_CUSTOM = 512,
        PFC_INVALID = 0xffff
    };
}
