using System;

namespace GlobalMapper.Types
{
    /// <summary>
    /// Indices of projection attributes. Each value selects one attribute slot, so the numbers must
    /// stay fixed.
    /// </summary>
    public enum PROJATTR : short
    {
        FIRST_STANDARD_PARALLEL = 0,
        SECOND_STANDARD_PARALLEL = 1,
        CENTRAL_LATITUDE = 2,
        CENTRAL_LONGITUDE = 3,
        FALSE_EASTING = 4,
        FALSE_NORTHING = 5,
        SPHERE_RADIUS = 6,
        ORIGIN_LATITUDE = 7,
        SEMI_MAJOR_AXIS = 8,
        SEMI_MINOR_AXIS = 9,
        CENTRAL_MERIDIAN = 10,

        // User-specified projection attributes - these can be changed using 
        // GM_export_set_param or are saved in projection files
        STANDARD_PARALLEL = 11,
        TRUE_SCALE_LATITUDE = 12,
        AZIMUTH_ANGLE = 13,
        AZIMUTH_POINT = 14,

        // Attributes not used in any current projections, but included
        // in the list of available attributes in the projection files
        LATITUDE1 = 15,
        LATITUDE2 = 16,
        LONGITUDE1 = 17,
        LONGITUDE2 = 18,
        PROJ_CENTER_SCALE_FACTOR = 19,
        LONGITUDE_POLE = 20,

        // ESRI projection attributes (see the documentation for ESRI projections
        // for more information on these and the projected coordinate
        // system the use)...
        CENTRAL_MERIDIAN_SCALE_FACTOR = 21,
        PERSPECTIVE_POINT_HEIGHT = 22,
        INCLINATION_ANGLE = 23,
        ASCENTION_LONGITUDE = 24,
        SAT_REV_PERIOD = 25,
        END_OF_PATH_FLAG = 26,
        LANDSAT_SAT_NUM = 27,
        OEA_SHAPE_PARM_M = 28,
        OEA_SHAPE_PARM_N = 29,
        OEA_OVAL_ROTATION_ANGLE = 30,

        // user-specified UTM zone - used in overriding zone selection
        // for the UTM projection, this is filled in automatically when
        // reading user-defined UTM projections using
        ZONE = 31,

        // Special projection attributes that are also defined in external projection files
        //  but are automatically set and can't be overridden for the projection that uses them
        PRJ_ATTR_STATE_PLANE_SCALE_FACTOR = 32,
        PRJ_ATTR_HORZ_OFFSET = 33,
        /// <summary>
        /// For table-based types the stored value is the table index plus 3. For example, table 2
        /// is stored as 5.
        /// </summary>
        PRJ_ATTR_HORZ_OFFSET_TYPE = 34, // Type of horizontal adjustment, see GM_VerticalUnits_t, for types with associated tables this holds the table index+3
        PRJ_ATTR_HORZ_OFFSET_VTYPE = 35, // Type for only meters or us feet - kept for backwards compatibility
        PRJ_ATTR_VERT_OFFSET = 36,  // Adjustment to apply to the vertical datum in meters
        PRJ_ATTR_VERT_OFFSET_TYPE = 37, // Type of vertical adjustment, see GM_VerticalUnits_t, for types with associated tables this holds the table index+3
        PRJ_ATTR_VERT_OFFSET_VTYPE = 38, // Type for only meters or us feet - kept for backwards compatibility
        PRJ_ATTR_SIZE_VALUE = 39, // When writing the projection to a projection file, use this value to compute the SIZE property value in meters
        /// <summary>
        /// 1 means US feet and 2 means meters.
        /// </summary>
        PRJ_ATTR_SIZE_VALUE_TYPE = 40, // When writing the projection to a projection file, use this value to denote the SIZE value units - 1=us feet, 2=meters
        PRJ_ATTR_ALWAYS_ON_TOP = 41, // Keep this projection definition at the top of the projection file when writing
        PRJ_ATTR_SHRINK_TO_FIT = 42, // Shrink parameters used when writing projection to a projection file to try to get a full projection definition under 1K bytes
        PRJ_ATTR_STATE_PLANE_EXTRA_FALSE_EASTING = 43,
        PRJ_ATTR_STATE_PLANE_EXTRA_FALSE_NORTHING = 44,
        PRJ_ATTR_STATE_PLANE_SCALE_CENTER_EASTING = 45,
        PRJ_ATTR_STATE_PLANE_SCALE_CENTER_NORTHING = 46,
        PRJ_ATTR_ROTATION_ANGLE = 47,
        /// <summary>
        /// The stored value is one less than the PrjAux Sphere number. For example, 2 (conformal)
        /// is written as 3.
        /// </summary>
        PRJ_ATTR_AUX_SPHERE_TYPE = 48, // When writing the projection to a projection file, use this value to denote the Auxilliary sphere type - 1=authalic (PrjAux Sphere = 2), 2=conformal (PrjAux Sphere = 3), 3=rectifying (PrjAux Sphere = 4)
        PRJ_ATTR_RECTIFIED_GRID_ANGLE = 49,

        /// <summary>
        /// Count of attribute slots, 0 to 49.
        /// </summary>
        NUM_PROJ_ATTR_TYPES = 50,
        /// <summary>
        /// A limit rather than an index; it is 16, the same value as LATITUDE2.
        /// </summary>
        MAX_ATTR_PER_PROJ = 16,

        // Alias
        PRJ_ATTR_SKEW_GRID_ANGLE = INCLINATION_ANGLE
    }
}
