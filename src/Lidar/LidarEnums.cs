using System;
using System.Runtime.InteropServices;

namespace GlobalMapper.Lidar
{
    /// <summary>
    /// Bit flags, combined with OR; the numeric values cross the interop boundary, so each must
    /// stay as it is.
    /// </summary>
    public enum GM_LidarCompareFlags_t32 : uint
    {
        LidarCompare_CheckOutsideBounds = 0x01,
        LidarCompare_CompareBothDirs =  0x02,
        LidarCompare_DelNewPoints = 0x4,
        LidarCompare_CreateNewLayers = 0x8,
        LidarCompare_CreateNewQueries = 0x10,
        LidarCompare_HideProgress = 0x20,
        /// <summary>
        /// Default is the same bit as CreateNewLayers (0x08), so passing Default means only that
        /// option is set.
        /// </summary>
        LidarCompare_Default = 0x08,
    }

    /// <summary>
    /// Stored in one byte; 254 and 255 sit outside the counted range, so they can never collide
    /// with a mode index.
    /// </summary>
    public enum GM_LidarDrawMode_t8 : byte
    {
        LidarDraw_ElevWColor = 0,
        LidarDraw_Elev,
        LidarDraw_Intensity,
        LidarDraw_Class,
        LidarDraw_Return,
        LidarDraw_HeightAboveGround,
        LidarDraw_PointSourceId,
        LidarDraw_PointIndex,
        LidarDraw_ReturnHeightDelta,
        LidarDraw_CIR,
        LidarDraw_NDVI,
        LidarDraw_NDWI,
        LidarDraw_Density,
        LidarDraw_Withheld,
        LidarDraw_ModelKeyPoint,
        LidarDraw_Overlap,
        LidarDraw_ScanAngle,
        LidarDraw_ByLayer,
        LidarDraw_SegmentId,
        LidarDraw_Generic,
        LidarDraw_GenericUncertainty,
        /// <summary>
        /// NumTypes counts the modes above it (21), so any new mode must go before it or the count
        /// and later values shift.
        /// </summary>
        LidarDraw_NumTypes,
        /// <summary>
        /// An alias of value 0, not a separate mode; a switch cannot list both names.
        /// </summary>
        LidarDraw_Default = LidarDraw_ElevWColor,
        LidarDraw_Multiple = 254,
        LidarDraw_UseGlobal = 255
    }

    public enum GM_LidarExtractFlags_t32 : uint {
        LidarExtract_CreateSideWalls = 0x01,
        LidarExtract_SaveDebugInfo = 0x02,
        LidarExtract_CreateSeparateRoofPieces = 0x04,
        LidarExtract_CreateTreePolygons = 0x08,
        LidarExtract_SmoothTreePolygons = 0x10,
        LidarExtract_BestFitPlaneForRoofPieces = 0x20,
        LidarExtract_CreateBuildingAsMesh = 0x40,
        LidarExtract_CreateFootprints = 0x80,
        LidarExtract_HideProgress = 0x100
    }

    /// <summary>
    /// Sequential indices from 0; NumLayers equals the layer count (7) and can be used to size
    /// per-layer arrays.
    /// </summary>
    public enum GM_LidarExtractLayer_t32 : uint {
        LidarExtractLayer_BuildingHulls = 0,
        LidarExtractLayer_BuildingFootprints,
        LidarExtractLayer_BuildingWalls,
        LidarExtractLayer_BuildingPlanes,
        LidarExtractLayer_Pole,
        LidarExtractLayer_Powerline,
        LidarExtractLayer_Tree,
        LidarExtract_NumLayers
    }
    
    public enum GM_LidarExtractType_t32 : uint
    {
        LidarExtract_None = 0x00000,
        LidarExtract_Buildings = 0x00001,
        LidarExtract_Trees = 0x00002,
        LidarExtract_Powerlines = 0x00004,
        LidarExtract_Poles = 0x00008
    }

    /// <summary>
    /// Single-bit field selectors; the mask members below are built from them and change if any bit
    /// moves.
    /// </summary>
    public enum GM_LidarFieldMask_t32 : uint
    {
        LidarField_Class = 0x00000001,
        LidarField_Color = 0x00000002,
        LidarField_XY = 0x00000004,
        LidarField_Z = 0x00000008,
        LidarField_Intensity = 0x00000010,
        LidarField_KeyPoint = 0x00000020,
        LidarField_Overlap = 0x00000040,
        LidarField_Synthetic = 0x00000080,
        LidarField_Withheld = 0x00000100,
        LidarField_Deleted = 0x00000200,
        LidarField_GroundHeight = 0x00000400,
        LidarField_ReturnHeight = 0x00000800,
        LidarField_NIR = 0x00001000,
        LidarField_ReturnNum = 0x00002000,
        LidarField_ReturnCount = 0x00004000,
        LidarField_ScanAngle = 0x00008000,
        LidarField_ScannerChannel = 0x00010000,
        LidarField_SourceID = 0x00020000,
        LidarField_UserData = 0x00040000,
        LidarField_EdgeFlightLine = 0x00080000,
        LidarField_SegmentID = 0x00100000,
        LidarField_ScanDirection       = 0x00200000,
        LidarField_Generic              = 0x00400000,
        LidarField_GenericUncertainty  = 0x00800000,

        /// <summary>
        /// All 32 bits set, including bits no field uses yet.
        /// </summary>
        LidarFieldMask_All = 0xFFFFFFFF,
        LidarFieldMask_NonStats = (LidarField_Color | LidarField_XY | LidarField_NIR | LidarField_SegmentID),
        /// <summary>
        /// Every bit not in NonStats, so fields added later fall into Stats unless they are also
        /// added to NonStats.
        /// </summary>
        LidarFieldMask_Stats = (LidarFieldMask_All & ~LidarFieldMask_NonStats)

    }
    
    public enum GM_LidarFilterFlags_t32 : uint {
        // the first value in each pair is whether the filter is valid
        // the second value is whether we're matching on the first value being true or false
        LidarFilterFlag_WithheldValid = 0x1,   
        LidarFilterFlag_Withheld = 0x2,          
        LidarFilterFlag_KeyPointValid = 0x4,    
        LidarFilterFlag_KeyPoint = 0x8,        
        LidarFilterFlag_OverlapValid = 0x10,      
        LidarFilterFlag_Overlap = 0x20,           
        LidarFilterFlag_SyntheticValid = 0x40,   
        LidarFilterFlag_Synthetic = 0x80,      
        LidarFilterFlag_DeletedValid = 0x100,    
        LidarFilterFlag_Deleted = 0x200,       
        LidarFilterFlag_ModifiedValid = 0x400,    
        LidarFilterFlag_Modified = 0x800,         
		LidarFilterFlag_EdgeofFlightLineValid = 0x1000,
		LidarFilterFlag_EdgeofFlightLine = 0x2000,
        LidarFilterFlag_ScanDirectionValid = 0x4000,
        LidarFilterFlag_ScanDirection = 0x8000,
        LidarFilterFlag_NoneValid = 0x10000,
        LidarFilterFlag_None = 0x20000
    }
	  
    /// <summary>
    /// Order gives the values 0 to 5; NumTypes (6) must stay last.
    /// </summary>
    internal enum GM_LidarFlagType_t8 : byte {
        LidarFlag_Synthetic,
        LidarFlag_KeyPoint,
        LidarFlag_Overlay,
        LidarFlag_Withheld,
        LidarFlag_EdgeOfFlightLine,
		LidarFlag_None,
        LidarFlag_NumTypes
	}

    public enum GM_LidarFlags_t32 : uint {
        LidarFlags_ColorValid = 0x01,
        LidarFlags_Withheld = 0x02,
        LidarFlags_Synthetic = 0x04,
        LidarFlags_KeyPoint = 0x08,
        LidarFlags_Overlap = 0x10,
        LidarFlags_ScanDir = 0x20,
        LidarFlags_EdgeOfFlightLine = 0x40
        
    }
    
    /// <summary>
    /// Field order and types set the unmanaged layout, so reordering, adding or retyping a field
    /// changes every offset after it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct GM_LidarPoint_t
    {
        // Handle that was GM_Layer_t - referring project / view specific drawing layer 
        public IntPtr mLayerHandle;    

        // unique number to determine layer LAZ file and where this point is in that LAZ file
        public ulong mPointIdx;        
        /// <summary>
        /// ColorValid in these flags decides whether the red, green and blue fields below hold
        /// data.
        /// </summary>
        public GM_LidarFlags_t32                mFlags;          // active flags
        
        public Types.GM_Point_t                 mPos;
        /// <summary>
        /// A single-precision float, so large values lose fine detail.
        /// </summary>
        public float                            mElevMeters;     // in meters relative to LAZ file origin - so may be large and not exactly elev in CRS

        [MarshalAs(UnmanagedType.U2)]
        public ushort mIntensity;
        public GM_LidarClass_t8 mClass;    // point classification - corresponds to LAS file standards

        public byte mRetNum;       // 1 is first LiDAR return, 2 is second, ...
        public byte mRetCount;     // total number of LiDAR returns for this pulse

        // user data field, possibly application specific
        public byte mUserData;

        // ID of the laser scanner used to obtain this point (0-31)
        public byte mScannerChannel;

        // scan angle in degrees. Negative values on the left side of the sweep, and positive values on the right. The center of the sweep (usually surface-nadir) is 0.0 degrees.
        public float mScanAngle;

        // GPS time in seconds. The unit of time is seconds, and the stamp is floating point (so decimal parts of seconds are used),
        // but the time itself could be either GPS Satellite Time (that is less or equal to current GPS Week Time) 
        // or Adjusted Standard GPS Time (that is offseted by a constant amount as described in LAS 1.4 r13).
        // Scan angle, scan direction, edge of scan, and scanner channel flags are used in conjunction with this timestamp to compute sensor position and orientation for every point in the LiDAR data set that was collected with a mobile LiDAR sensor. 
        // For airborne LiDAR sensors the GPS time may be used to correlate the acquisition of a LiDAR point with other acquired data types.
        public double mGpsTime;

        // File source or tile ID. Indicates the tile this point came from.
        [MarshalAs(UnmanagedType.U2)]
        public ushort                           mSourceId;

		// RGB Color
		[MarshalAs(UnmanagedType.U2)]
        public ushort                   mRed;		// only valid if color flag also sets color valid
		
		[MarshalAs(UnmanagedType.U2)]
        public ushort                   mGreen;		// only valid if color flag also sets color valid
		
		[MarshalAs(UnmanagedType.U2)]
        public ushort                   mBlue;		// only valid if color flag also sets color valid
		
		[MarshalAs(UnmanagedType.U2)]
        public ushort		            mNIR;

    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct GM_LidarQueryInfo_um {
		public ulong umNumPoints;
        /// <summary>
        /// Pointer to layerCount layer handles; the caller owns the array.
        /// </summary>
        public IntPtr umLayerList;                  // GM_Layer_t[]
        public uint umLayerCount;                   // number of entries in layers array
    };

    public enum GM_LidarResMult_t : int {
        LidarResMult_Spacings,
        LidarResMult_Meters,
        LidarResMult_Feet,
        LidarResMult_NumTypes
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct GM_LidarReturnInfo_t
    {
        public ulong mCount;
        public double mMinZ;
        public double mMaxZ;
        public ushort mMinI;
        public ushort mMaxI;
        public ulong mSyntheticCount;    // number of points flagged as artificial (e.g., stereo)
        public ulong mWithheldCount;     // number of withheld points (e.g., deemed erroneous)
        public ulong mKeyPointCount;     // number of unique model key-points (e.g., key points used in registration and vertical adjustment
        public ulong mOverlapCount;      // number of points that overlap between multiple scan paths
    }

    public enum GM_LidarReturnMask_t32 : uint
    {
        /// <summary>
        /// Bit positions are not in enum order (first is 0x02, last is 0x08), so combine with these
        /// named values, not with shifts.
        /// </summary>
        LIDAR_RETURN_MASK_FIRST = 0x00000002,
        LIDAR_RETURN_MASK_LAST = 0x00000008,
        LIDAR_RETURN_MASK_SINGLE = 0x00000010,
        LIDAR_RETURN_MASK_ALL_TYPES = 0xFFFFFFFF,
        /// <summary>
        /// Covers both last returns and the unknown bit 0x01.
        /// </summary>
        LIDAR_RETURN_MASK_LAST_UNKNOWN = 0x00000001 | 0x00000008,
        LIDAR_RETURN_MASK_NOT_FIRST = 0x00000004 | 0x00000040 | 0x00000080
    }

    internal enum GM_LidarReturnType_t8 : byte {
        LidarReturn_Unknown,
        LidarReturn_First,
        LidarReturn_Second,
        LidarReturn_Last,
        LidarReturn_Single,
        LidarReturn_FirstOfMany,
        LidarReturn_SecondOfMany,
        LidarReturn_ThirdOfMany,
        /// <summary>
        /// An alias with the same value as ThirdOfMany, so LastOfMany follows it as 8, not 9.
        /// </summary>
        LidarReturn_ThirdOrLaterOfMany = LidarReturn_ThirdOfMany,
        LidarReturn_LastOfMany,
        LidarReturn_NumTypes
    }

    internal enum GM_LidarReturnPulseId_t8 : byte {
        LidarPulseId_OnlyGpsTime,
        LidarPulseId_UserData,
        LidarPulseId_PointSourceID,
        LidarPulseId_ScannerChannel,
        LidarPulseId_PointSourceID_ScannerChannel,
        LidarPulseId_PointSourceID_UserData,
        LidarPulseId_NumTypes,
        /// <summary>
        /// Byte-sized; Default aliases 0 and is not counted in NumTypes.
        /// </summary>
        LidarPulseId_Default = LidarPulseId_OnlyGpsTime
    }
}
