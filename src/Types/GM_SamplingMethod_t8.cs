/*
 * Byte-sized codes for raster sampling methods. Codes 0 to 2 are the interpolations, and codes 3
 * to 37 are box filters grouped by kind (average, maximum, minimum, median, blur), each group
 * numbered in ascending window size. The _FIRST and _LAST aliases bound each group, so a code can
 * be classified with a range test.
 */
namespace GlobalMapper.Types
{
    public enum GM_SamplingMethod_t8 : byte
    {
        SAMPLING_NEAREST_NEIGHBOR = 0,
        SAMPLING_BILINEAR_INTERPOLATION = 1,
        SAMPLING_BICUBIC_INTERPOLATION = 2,

        /// <summary>
        /// Each box group is contiguous and ordered by size, so the window edge is code minus the
        /// group's _FIRST code plus 2; for example SAMPLING_BOX_MAX_5X5 is 14 - 11 + 2 = 5.
        /// </summary>
        SAMPLING_BOX_AVG_2X2 = 3,
        SAMPLING_BOX_AVG_3X3 = 4,
        SAMPLING_BOX_AVG_4X4 = 5,
        SAMPLING_BOX_AVG_5X5 = 6,
        SAMPLING_BOX_AVG_6X6 = 7,
        SAMPLING_BOX_AVG_7X7 = 8,
        SAMPLING_BOX_AVG_8X8 = 9,
        SAMPLING_BOX_AVG_9X9 = 10,

        SAMPLING_BOX_MAX_2X2 = 11,
        SAMPLING_BOX_MAX_3X3 = 12,
        SAMPLING_BOX_MAX_4X4 = 13,
        SAMPLING_BOX_MAX_5X5 = 14,
        SAMPLING_BOX_MAX_6X6 = 15,
        SAMPLING_BOX_MAX_7X7 = 16,
        SAMPLING_BOX_MAX_8X8 = 17,
        SAMPLING_BOX_MAX_9X9 = 18,

        SAMPLING_BOX_MIN_2X2 = 19,
        SAMPLING_BOX_MIN_3X3 = 20,
        SAMPLING_BOX_MIN_4X4 = 21,
        SAMPLING_BOX_MIN_5X5 = 22,
        SAMPLING_BOX_MIN_6X6 = 23,
        SAMPLING_BOX_MIN_7X7 = 24,
        SAMPLING_BOX_MIN_8X8 = 25,
        SAMPLING_BOX_MIN_9X9 = 26,

        SAMPLING_BOX_MED_2X2 = 27,
        SAMPLING_BOX_MED_3X3 = 28,
        SAMPLING_BOX_MED_4X4 = 29,
        SAMPLING_BOX_MED_5X5 = 30,
        SAMPLING_BOX_MED_6X6 = 31,
        SAMPLING_BOX_MED_7X7 = 32,
        SAMPLING_BOX_MED_8X8 = 33,
        SAMPLING_BOX_MED_9X9 = 34,

        /// <summary>
        /// Blur sizes step by two, so the edge is (code - 35) * 2 + 3; SAMPLING_BOX_BLUR_7X7 gives
        /// (37 - 35) * 2 + 3 = 7.
        /// </summary>
        SAMPLING_BOX_BLUR_3X3 = 35,
        SAMPLING_BOX_BLUR_5X5 = 36,
        SAMPLING_BOX_BLUR_7X7 = 37,

        /// <summary>
        /// Counts the 38 distinct codes 0 to 37; every member below it is an alias or a size limit,
        /// not another method.
        /// </summary>
        NUM_SAMPLING_METHODS = 38,

        SAMPLING_BOX_AVG_FIRST  = SAMPLING_BOX_AVG_2X2,
        SAMPLING_BOX_AVG_LAST   = SAMPLING_BOX_AVG_9X9,
        SAMPLING_BOX_MAX_FIRST  = SAMPLING_BOX_MAX_2X2,
        SAMPLING_BOX_MAX_LAST   = SAMPLING_BOX_MAX_9X9,
        SAMPLING_BOX_MIN_FIRST  = SAMPLING_BOX_MIN_2X2,
        SAMPLING_BOX_MIN_LAST   = SAMPLING_BOX_MIN_9X9,
        SAMPLING_BOX_MED_FIRST  = SAMPLING_BOX_MED_2X2,
        SAMPLING_BOX_MED_LAST   = SAMPLING_BOX_MED_9X9,
        SAMPLING_BOX_BLUR_FIRST = SAMPLING_BOX_BLUR_3X3,
        SAMPLING_BOX_BLUR_LAST  = SAMPLING_BOX_BLUR_7X7,

        /// <summary>
        /// These limits reuse the values 9 and 7, which also belong to SAMPLING_BOX_AVG_8X8 and
        /// SAMPLING_BOX_AVG_6X6, so a switch or ToString can't tell them apart.
        /// </summary>
        SAMPLING_MAX_BOX_SIZE = 9,
        SAMPLING_MAX_BLUR_SIZE = 7
    }
}
