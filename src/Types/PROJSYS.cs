namespace GlobalMapper.Types
{
    /// <summary>
    /// Projection system codes. Base projections run from 0 to 65, and named setups start at 4096.
    /// </summary>
    public enum PROJSYS : short
    {
        PRJ_GEO = 0,
        PRJ_UTM = 1,
        PRJ_SPCS = 2,
        PRJ_ALBERS = 3,
        PRJ_LAMCC = 4,
        PRJ_MERCAT = 5,
        PRJ_PS = 6,
        PRJ_POLYC = 7,
        PRJ_EQUIDC_A = 8,
        PRJ_TM = 9,
        PRJ_STEREO = 10,
        PRJ_LAMAZ = 11,
        PRJ_AZMEQD = 12,
        PRJ_GNOMON = 13,
        PRJ_ORTHO = 14,
        PRJ_GVNSP = 15,
        PRJ_SNSOID = 16,
        PRJ_EQRECT = 17,
        PRJ_MILLER = 18,
        PRJ_VGRINT = 19,
        PRJ_HOM_A = 20,
        PRJ_ROBIN = 21,
        PRJ_SOM_A = 22,
        PRJ_ALASKA = 23,
        PRJ_GOOD = 24,
        PRJ_MOLL = 25,
        PRJ_IMOLL = 26,
        PRJ_HAMMER = 27,
        PRJ_WAGIV = 28,
        PRJ_WAGVII = 29,
        PRJ_OBLEQA = 30,
        PRJ_EQUIDC_B = 31,
        PRJ_HOM_B = 32,
        PRJ_SOM_B = 33,
        PRJ_NZMG = 34,
        PRJ_OB_STEREO = 35,
        PRJ_GALL = 36,
        PRJ_ECKERT_IV = 37,
        PRJ_AITOFF_WAGNER = 38,

        PRJ_BONNE = 39,

        PRJ_CASSINI_SOLDNER = 40,
        PRJ_MILOS = 41,
        PRJ_TIMES = 42,
        PRJ_BIPOLAR_CONIC_WEST = 43,
        PRJ_2PT_EQUIDISTANT = 44,
        PRJ_FIXED_SCREEN_POS = 45,
        PRJ_LAMBERT_CYL_EQ_AREA = 46,
        PRJ_KROVAK = 47,
        PRJ_LAMBERT_MARTA = 48,
        PRJ_LAMBERT_NOAA = 49,
        PRJ_MARTA_SATELLITE = 50,
        PRJ_WINKEL_I = 51,
        PRJ_POLYCONIC_INT_MAP = 52,
        PRJ_WINKEL_TRIPEL = 53,
        PRJ_LABORDE = 54,
        PRJ_TM_SOUTH_ORIENTATED = 55,
        PRJ_RSO = 56,
        PRJ_DOUBLE_STEREOGRAPHIC = 57,
        PRJ_INT_SINUSOIDAL = 58,
        PRJ_HOM_AZI_NAT_ORIG = 59,
        PRJ_MERCAT_NAVIONICS = 60,
        PRJ_MERCAT_LOWRANCE = 61,
        PRJ_NATURAL_EARTH = 62,
        PRJ_GEO_ITALIA = 63,
        PRJ_CASSINI_SOLDNER_ITALIA = 64,
        PRJ_EQUAL_EARTH = 65,

        /// <summary>
        /// Count of base systems, one past EQUAL_EARTH (65).
        /// </summary>
        PRJ_NUM_PROJ_SYS = 66,

        PRJ_FIRST_ALIAS_PRJ = 4096,

        // Global Mapper projection setups

        PRJ_WTM83_91= PRJ_FIRST_ALIAS_PRJ,
        PRJ_MICHIGAN_GEOREF, // Not used for projection selection - file only
        PRJ_SWEDISH_GRID,   // Not used for projection selection, just for reprojection, after 8.1.0 can be used for projection selection
        PRJ_BRITISH_GRID,   // Not used for projection selection, just for reprojection, after 8.1.0 can be used for projection selection
        PRJ_NZTM_2000,  // Not used for projection selection, just for reprojection, after 8.1.0 can be used for projection selection
        PRJ_LAMBERT_I,  // Not used for projection selection, just for reprojection
        PRJ_LAMBERT_II, // Not used for projection selection, just for reprojection
        PRJ_LAMBERT_III,    // Not used for projection selection, just for reprojection
        PRJ_LAMBERT_IV, // Not used for projection selection, just for reprojection
        PRJ_LAMBERT_II_WIDE,    // Not used for projection selection, just for reprojection, after 8.1.0 can be used for projection selection
        PRJ_LAMBERT_93, // Not used for projection selection, just for reprojection, after 8.1.0 can be used for projection selection
        PRJ_DUTCH_GRID, // Not used for projection selection, just for reprojection, after 8.1.0 can be used for projection selection
        PRJ_STEREO70,   // Not used for projection selection, just for reprojection
        PRJ_PLATE_CARREE,   // Not used for projection selection, just for reprojection
        PRJ_GAUSS_KRUEGER,  // Not used for projection selection, just for reprojection
        PRJ_GAUSS_KRUEGER_GERMANY,  // Not used for projection selection, just for reprojection, after 8.1.0 can be used for projection selection
        PRJ_GAUSS_KRUEGER_SLOVENIA, // Not used for projection selection, just for reprojection, after 8.1.0 can be used for projection selection
        PRJ_AUSTRIAN_GRID,
        PRJ_GAUSS_BOAGA,    // Not used for projection selection, just for reprojection, after 8.1.0 can be used for projection selection
        PRJ_GREEK_GRID, // Not used for projection selection, just for reprojection, after 8.1.0 can be used for projection selection
        PRJ_POLAND_1992_19, // Not used for projection selection, just for reprojection, after 8.1.0 can be used for projection selection
        PRJ_GAUSS_KRUEGER_ARGENTINA,    // Not used for projection selection, just for reprojection
        PRJ_SWISS_GRID, // Not used for projection selection, just for reprojection, after 8.1.0 can be used for projection selection
        PRJ_IRISH_GRID, // Not used for projection selection, just for reprojection, after 8.1.0 can be used for projection selection
        PRJ_QUEBEC_MTM, // Not used for projection selection, just for reprojection, after 8.1.0 can be used for projection selection
        PRJ_ISRAEL_GRID_OLD,    // Not used for projection selection, just for reprojection, after 8.1.0 can be used for projection selection
        PRJ_ISRAEL_GRID_NEW,    // Not used for projection selection, just for reprojection, after 8.1.0 can be used for projection selection
        PRJ_LAMBERT_I_CARTO,    // Not used for projection selection, just for reprojection, after 8.1.0 can be used for projection selection
        PRJ_LAMBERT_III_CARTO,  // Not used for projection selection, just for reprojection, after 8.1.0 can be used for projection selection
        PRJ_LAMBERT_IV_CARTO,   // Not used for projection selection, just for reprojection, after 8.1.0 can be used for projection selection
        PRJ_HUNGARIAN_EOV,  // Not used for projection selection, just for reprojection, after 8.1.0 can be used for projection selection
        PRJ_RSO_EAST_MALAYSIA,  // Not used for projection selection, just for reprojection, after 8.1.0 can be used for projection selection
        PRJ_RSO_WEST_MALAYSIA,  // Not used for projection selection, just for reprojection, after 8.1.0 can be used for projection selection
        PRJ_CASSINI_MALAYSIA,   // Not used for projection selection, just for reprojection, after 8.1.0 can be used for projection selection
        PRJ_KOREAN_GRID,    // Not used for projection selection, just for reprojection, after 8.1.0 can be used for projection selection
        PRJ_INDIA_GRID, // Not used for projection selection, just for reprojection, after 8.1.0 can be used for projection selection
        PRJ_BELGE_1972, // Not used for projection selection, just for reprojection
        PRJ_MGA,    // Not used for projection selection, just for reprojection
        PRJ_NEW_BRUNSWICK_STEREO,   // Not used for projection selection, just for reprojection
        PRJ_MSTM,   // Not used for projection selection, just for reprojection, after 10.0.0 can be used for projection selection
        PRJ_SYSTEM_1965,    // Not used for projection selection, just for reprojection, after 10.0.0 can be used for projection selection
        PRJ_WISCONSIN_COUNTY,   // Not used for projection selection, just for reprojection
        PRJ_PHILIPPINES_GRID,   // Not used for projection selection, just for reprojection, after 10.0.0 can be used for projection selection
        PRJ_JAPANESE_GRID,  // Not used for projection selection, just for reprojection, after 10.0.0 can be used for projection selection
        PRJ_ITALIAN_CADASTRAL,   // Not used for projection selection, just for reprojection, after 10.0.0 can be used for projection selection
        PRJ_UTM_ITALY,  // Not used for projection selection, just for reprojection, after 10.0.0 can be used for projection selection
        PRJ_SWEDISH_GRID_SWEREF99,  // Not used for projection selection, just for reprojection, after 10.0.0 can be used for projection selection
        PRJ_10TM,   // Not used for projection selection, just for reprojection, after 10.0.0 can be used for projection selection
        PRJ_CASSINI_ITALIA_BAS, // Not used for projection selection, just for reprojection, after 10.0.0 can be used for projection selection
        PRJ_CASSINI_ITALIA_PUG, // Not used for projection selection, just for reprojection, after 10.0.0 can be used for projection selection
        PRJ_MINNESOTA_COUNTY,   // Not used for projection selection, just for reprojection
        PRJ_UPS_NORTH,  // Not used for projection selection, just for reprojection, after 10.0.0 can be used for projection selection
        PRJ_UPS_SOUTH,  // Not used for projection selection, just for reprojection, after 10.0.0 can be used for projection selection
        PRJ_TRINIDAD_GRID,  // Not used for projection selection, just for reprojection, after 10.0.0 can be used for projection selection
        PRJ_3TM,   // Not used for projection selection, just for reprojection, after 10.0.0 can be used for projection selection
        PRJ_GAUSS_KRUEGER_CROATIA,  // Not used for projection selection, just for reprojection, after 10.0.0 can be used for projection selection
        PRJ_CROATIA_TM, // Not used for projection selection, just for reprojection, after 10.0.0 can be used for projection selection
        PRJ_CASSINI_ITALIA_CAM, // Not used for projection selection, just for reprojection, after 10.0.0 can be used for projection selection
        PRJ_CASSINI_ITALIA_VDA, // Not used for projection selection, just for reprojection, after 10.0.0 can be used for projection selection
        PRJ_NORWEGIAN_TM,   // Not used for projection selection, just for reprojection, after 10.0.0 can be used for projection selection
        PRJ_POLAND_2000,    // Not used for projection selection, just for reprojection, after 10.0.0 can be used for projection selection
        PRJ_SWISS_GRID_LV95,    // Not used for projection selection, just for reprojection, after 10.0.0 can be used for projection selection
        PRJ_CASSINI_ITALIA_VEN, // Not used for projection selection, just for reprojection, after 10.0.0 can be used for projection selection
        PRJ_AMG, // Not used for projection selection, just for reprojection
        PRJ_INDIANA_COUNTY, // Not used for projection selection, just for reprojection, after 10.0.0 can be used for projection selection
        PRJ_KANSAS_REGIONAL,// Not used for projection selection, just for reprojection, after 10.0.0 can be used for projection selection

        /// <summary>
        /// One past the last setup, used as an end marker.
        /// </summary>
        PRJ_LAST_ALIAS_PRJ,

        /// <summary>
        /// -1 marks an unknown system. It is only valid because the underlying type is a signed
        /// short.
        /// </summary>
        PRJ_UNKNOWN = -1
    }
}
