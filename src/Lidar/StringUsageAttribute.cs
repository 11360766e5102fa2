using System;

namespace GlobalMapper.Lidar
{
    /// <summary>
    /// Says which way a string field of a setup structure carries its text.
    /// </summary>
    public enum StringUsage
    {
        /// <summary>
        /// The engine writes the string; the caller only reads it.
        /// </summary>
        OUTPUT
    }

    /// <summary>
    /// Marks a string field with its StringUsage. It only documents the field; marshalling
    /// does not read it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class StringUsageAttribute : Attribute
    {
        public StringUsage mUsage;

        public StringUsageAttribute(StringUsage aUsage)
        {
            mUsage = aUsage;
        }
    }
}
