namespace GlobalMapper.Types
{
    // Map Rotation Types:
    //   Map can be rotated to display relative to true north, magnetic north, or with
    //   a top-of-map orientation that does not correspond to north or any other compass
    //   heading.
    //   In all cases the rotation angle is specified as degrees clockwise from the designated
    //   reference system
    public enum GM_RotationSense_t16 : ushort
    {
        RotateSense_TopOfMap = 0,
        RotateSense_TrueNorth = 0x1000,
        RotateSense_MagNorth = 0x2000,

        /// <summary>
        /// The top 4 bits hold the sense and the low 12 bits the angle; example: 0x1000 | 90 is 90
        /// degrees clockwise from true north.
        /// </summary>
        RotateSense_Mask = 0xf000,
        RotateAngle_Mask = 0x0FFF
    }
}
