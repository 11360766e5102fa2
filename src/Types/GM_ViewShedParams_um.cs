using System;

namespace GlobalMapper.Types
{
    /// <summary>
    /// Unmanaged viewshed parameters. Field order and types make up the layout, so fields must not
    /// be reordered, added or retyped. umSize has to match the structure size.
    /// </summary>
    internal struct GM_ViewShedParams_um
    {
        public UInt32 umSize;               // Size of the structure for versioning
        public float umAngleEnd;          // Angle to end the viewshed calculation (only needed if inViewShedFlags has the ViewShedFlags_BigHelixSearch bit set)
        public float umAngleStart;        // Angle to start the viewshed calculation (only needed if inViewShedFlags has the ViewShedFlags_BigHelixSearch bit set)
        public Double umAtmosphericCorr;     // Only used if ViewShedFlags_AtmosphericCorrection is set - defaults to 1.333 (adjustment to compute returned wave amplitude at receiver assuming an atmosphere is causing 'bending' of the signal)
        public GM_Point_t umCenterPoint;    // Center point of the viewshed computation
        public UInt32 umColor;              // Color of the viewshed feature
        public string umDesc;               // Description of the viewshed feature
        public Double umRadius;             // Radius of the viewshed calculation in meters
        /// <summary>
        /// A pointer, not a value, so it may be zero when the receiver flag is unset.
        /// </summary>
        public IntPtr umReceiverAngle;      // Angle to use for the receiver (only needed if ViewShedFlags_ReceiverInViewshed is set)
        public float umReceiverHeight;    // Height of the receiver above the ground (only needed if ViewShedFlags_ReceiverInViewshed is set)
        /// <summary>
        /// The byte fields hold TRUE or FALSE as 1 or 0.
        /// </summary>
        public byte umReceiverHeightAbs;    // TRUE if umReceiverHeight is the elevation of the receiver's base, FALSE if it is the height above the terrain - replaces ViewShedFlags_ReceiverHeightAbsolute
        public byte umShowHiddenPoints;     // TRUE to show points not visible as red vector points
        public byte umShowProgress;         // TRUE to show the ViewShed progress dialog during the calculation
        public byte umGenCoveragePolys;     // TRUE to generate polygons which indicates the fresnel clearance
        public float umTransmitterHeight; // Height of the transmitter above the ground
        public byte umTransmitterHeightAbs; // TRUE if umTransmitterHeight is the elevation of the transmitter's base, FALSE if it is the height above the terrain - replaces ViewShedFlags_TransmitterHeightAbsolute
        public byte umUseEarthCurvature;    // TRUE causes elevations along each profile to be computed to compensate for the curvature of the earth, FALSE computes based on a flat world - replaces ViewShedFlags_EarthCurvature
        public byte umVectorElevsAbs;       // TRUE if vector feature Z values are absolute elevations, FALSE if they are heights above the terrain - replaces ViewShedFlags_VectorElevationsAbsolute
        public IntPtr umVectorLayerList;    // Optional list of vector layers to filter
        /// <summary>
        /// Must match the number of entries umVectorLayerList points to. It is 0 when no list is
        /// given.
        /// </summary>
        public uint umVectorLayerListCnt;   // Optional number of entries in the vector layer list
        public Double umXSpacing;            // Cell resolution in East/West direction                                                                                                              
        public Double umYSpacing;            // Cell resolution in North/South direction     
        /// <summary>
        /// A pointer to a rectangle. Zero means no filtering.
        /// </summary>
        public IntPtr umFilterRect;        // Used to filter profile points to WGS84 lat/lon coordinate rectangle
        public IntPtr umReceiverAngleEnd;  // Angle to point towards for the receiver (only used if ViewShedFlags_ReceiverInViewshed is set)
        /// <summary>
        /// Example: 2.4 gives a 2.4 GHz computation. -1 and 0 are special values, not frequencies.
        /// </summary>
        public Double umFresnelFreq;       // If >0, defines frequency in GHz to use for computation, -1 indicates to use frequency for the current projection, 0 if not specified
        public Double umFresnelPctClear;   // Percent Fresnel ellipse that should be clear for intervisibility, only used if ViewShedFlags_FullFresnelZone is set - defaults to 60
    }
}
