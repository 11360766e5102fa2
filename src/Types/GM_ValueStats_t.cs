using System;

namespace GlobalMapper.Types
{
    /// <summary>
    /// Statistics over a set of values. mCount is the number of values counted.
    /// </summary>
    public struct GM_ValueStats_t
    {
        public UInt64 mCount;       // Count of values used for the stats
        /// <summary>
        /// The average is an unsigned integer, unlike the double min, max and deviation, so any
        /// fractional part is not held here.
        /// </summary>
        public UInt64 mAvg;         // Average value
        public double mMin;         // Minimum value
        public double mMax;         // Maximum value
        public double mStdDev;      // Standard deviation
    };
}
