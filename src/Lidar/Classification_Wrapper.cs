using System;
using GlobalMapper.Types;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace GlobalMapper.Lidar
{
        /// <summary>
        /// Stats type, returned from QueryStats member of LidarQuery.  Contains the returns-by type stats,
        /// point-class stats, overall stats, and the average and standard deviation of the point heights
        /// </summary>
        public class GM_LidarStats_t
        {
                /// <summary>
                /// Return info for all points
                /// </summary>
                public GM_LidarReturnInfo_t mAllPointsStats;
                /// <summary>
                /// Statistics for each of the six attribute slots, read in order from the native
                /// block right after the all-points record. The getter hands out the live array, so
                /// writes to its elements change what AllocStatsPtr(true) serializes.
                /// </summary>
                public GM_LidarAttrInfo_t[] mAttrStats
                {
                        get { return _AttrStats; }
                }
                /// <summary>
                /// Return info for each point classification type
                /// </summary>
                public GM_LidarReturnInfo_t[] mClassStats
                {
                        // One entry per point class value, 256 in all, indexed directly by the
                        // class byte. The getter hands out the live array, not a copy.
                        get { return _ClassStats; }
                }
                /// <summary>
                /// Return info for each return number type
                /// </summary>
                public GM_LidarReturnInfo_t[] mReturnStats
                {
                        // Nine entries indexed by return number. The getter hands out the live
                        // array, not a copy.
                        get { return _ReturnStats; }
                }
                /// <summary>
                /// Average of all point elevations in the query
                /// </summary>
                public double mAvgElev;
                /// <summary>
                /// Standard deviation of all point elevations in the query
                /// </summary>
                public double mStdDevElev;
                /// <summary>
                /// Average of all point intensities in the query
                /// </summary>
                public UInt16 mAvgIntensity;
                /// <summary>
                /// Standard deviation of all point intensities in the query
                /// </summary>
                public UInt16 mStdDevIntensity;

                /// <summary>
                /// These array lengths fix the native block layout. The constructor, both
                /// AllocStatsPtr overloads and the native side must agree on 6, 256 and 9, or every
                /// field after the changed array is read from the wrong offset.
                /// </summary>
                GM_LidarAttrInfo_t[] _AttrStats = new GM_LidarAttrInfo_t[6];
                GM_LidarReturnInfo_t[] _ClassStats = new GM_LidarReturnInfo_t[256];
                GM_LidarReturnInfo_t[] _ReturnStats = new GM_LidarReturnInfo_t[9];

                /// <summary>
                /// Unpacks a native stats block laid out as: all-points record, 6 attribute
                /// records, 256 class records, 9 return records, then two doubles and two UInt16
                /// values. The block is packed back to back, so each read advances by the marshaled
                /// size of what it just read. A non-null pointer is freed here, so the caller must
                /// not use or free it afterwards.
                /// </summary>
                internal GM_LidarStats_t(IntPtr aStatsPtr)
                {
                        // A null pointer yields an all-zero object. The arrays still exist with
                        // their default elements, so the getters never return null.
                        if (aStatsPtr != IntPtr.Zero)
                        {
                                IntPtr curPtr = aStatsPtr;
                                mAllPointsStats = (GM_LidarReturnInfo_t)Marshal.PtrToStructure(curPtr, typeof(GM_LidarReturnInfo_t));
                                // The offset advances by the marshaled size, not the managed size,
                                // because the native layout is what counts here.
                                curPtr = GM_Constants.PointerAdd(curPtr, Marshal.SizeOf(mAllPointsStats));
                                for (int i = 0; i < _AttrStats.Length; i++)
                                {
                                        _AttrStats[i] = (GM_LidarAttrInfo_t)Marshal.PtrToStructure(curPtr, typeof(GM_LidarAttrInfo_t));
                                        curPtr = GM_Constants.PointerAdd(curPtr, Marshal.SizeOf(typeof(GM_LidarAttrInfo_t)));
                                }
                                for (int i = 0; i < _ClassStats.Length; i++)
                                {
                                        _ClassStats[i] = (GM_LidarReturnInfo_t)Marshal.PtrToStructure(curPtr, typeof(GM_LidarReturnInfo_t));
                                        curPtr = GM_Constants.PointerAdd(curPtr, Marshal.SizeOf(typeof(GM_LidarReturnInfo_t)));
                                }
                                for (int i = 0; i < _ReturnStats.Length; i++)
                                {
                                        _ReturnStats[i] = (GM_LidarReturnInfo_t)Marshal.PtrToStructure(curPtr, typeof(GM_LidarReturnInfo_t));
                                        curPtr = GM_Constants.PointerAdd(curPtr, Marshal.SizeOf(typeof(GM_LidarReturnInfo_t)));
                                }
                                // The two elevation doubles come right after the 9 return records
                                // with no padding assumed. For example, after the all-points
                                // record plus 271 records, mAvgElev sits at that offset and
                                // mStdDevElev sits 8 bytes further on.
                                mAvgElev = (double)Marshal.PtrToStructure(curPtr, typeof(double));
                                curPtr = GM_Constants.PointerAdd(curPtr, Marshal.SizeOf(mAvgElev));
                                mStdDevElev = (double)Marshal.PtrToStructure(curPtr, typeof(double));
								curPtr = GM_Constants.PointerAdd(curPtr, Marshal.SizeOf(mStdDevElev));
                                // The intensity values are read as 2-byte UInt16, so
                                // mStdDevIntensity sits 2 bytes after mAvgIntensity.
                                mAvgIntensity = (UInt16)Marshal.PtrToStructure(curPtr, typeof(UInt16));
                                curPtr = GM_Constants.PointerAdd(curPtr, Marshal.SizeOf(mAvgIntensity));
                                mStdDevIntensity = (UInt16)Marshal.PtrToStructure(curPtr, typeof(UInt16));
                                // The block is freed only after the last field is read. It must
                                // have come from the COM task allocator, as AllocStatsPtr uses,
                                // for FreeCoTaskMem to be valid.
                                Marshal.FreeCoTaskMem(aStatsPtr);
                        }
                        else
                        {
                                mAllPointsStats = new GM_LidarReturnInfo_t();
                                mAvgElev = 0.0;
                                mStdDevElev = 0.0;
                                mAvgIntensity = 0;
                                mStdDevIntensity = 0;
                        }
                }
                /// <summary>
                /// Allocates a COM task memory block big enough for the full stats layout. When
                /// aWriteMembers is true it fills the block with this object's values in the same
                /// order the constructor reads them. The caller owns the returned memory. The
                /// constructor frees it when the pointer is passed back, otherwise FreeCoTaskMem
                /// must be called.
                /// </summary>
                internal IntPtr AllocStatsPtr(bool aWriteMembers)
                {
                        // Size equals the sum of every field's marshaled size, with the arrays
                        // counted by their current lengths. It must cover everything the write
                        // branch below stores.
                        int structSize = Marshal.SizeOf(typeof(GM_LidarReturnInfo_t)) +
                                                        Marshal.SizeOf(typeof(GM_LidarAttrInfo_t)) * _AttrStats.Length +
                                                        Marshal.SizeOf(typeof(GM_LidarReturnInfo_t)) * _ClassStats.Length +
                                                        Marshal.SizeOf(typeof(GM_LidarReturnInfo_t)) * _ReturnStats.Length +
                                                        Marshal.SizeOf(mAvgElev) + Marshal.SizeOf(mStdDevElev) +
                                                        Marshal.SizeOf(mAvgIntensity) + Marshal.SizeOf(mStdDevIntensity);
                        // When aWriteMembers is false the block is left uninitialized and is only
                        // fit to be filled by the callee.
                        IntPtr statsPtr = Marshal.AllocCoTaskMem(structSize);
                        if (aWriteMembers)
                        {
                                IntPtr curPtr = statsPtr;
                                // fDeleteOld is false because the target memory is fresh and holds
                                // no structure to release first.
                                Marshal.StructureToPtr(mAllPointsStats, curPtr, false);
                                curPtr = GM_Constants.PointerAdd(curPtr, Marshal.SizeOf(mAllPointsStats));
                                for (int i = 0; i < _AttrStats.Length; i++)
                                {
                                        Marshal.StructureToPtr(_AttrStats[i], curPtr, false);
                                        curPtr = GM_Constants.PointerAdd(curPtr, Marshal.SizeOf(typeof(GM_LidarAttrInfo_t)));
                                }
                                for (int i = 0; i < _ClassStats.Length; i++)
                                {
                                        Marshal.StructureToPtr(_ClassStats[i], curPtr, false);
                                        curPtr = GM_Constants.PointerAdd(curPtr, Marshal.SizeOf(typeof(GM_LidarReturnInfo_t)));
                                }
                                for (int i = 0; i < _ReturnStats.Length; i++)
                                {
                                        Marshal.StructureToPtr(_ReturnStats[i], curPtr, false);
                                        curPtr = GM_Constants.PointerAdd(curPtr, Marshal.SizeOf(typeof(GM_LidarReturnInfo_t)));
                                }
                                Marshal.StructureToPtr(mAvgElev, curPtr, false);
                                curPtr = GM_Constants.PointerAdd(curPtr, Marshal.SizeOf(mAvgElev));
                                Marshal.StructureToPtr(mStdDevElev, curPtr, false);
                                curPtr = GM_Constants.PointerAdd(curPtr, Marshal.SizeOf(mStdDevElev));
                                Marshal.StructureToPtr(mAvgIntensity, curPtr, false);
                                curPtr = GM_Constants.PointerAdd(curPtr, Marshal.SizeOf(mAvgIntensity));
                                Marshal.StructureToPtr(mStdDevIntensity, curPtr, false);
                        }
                        return statsPtr;
                }
                /// <summary>
                /// Static sizing for a block the native side fills. The counts 6, 256 and 9 are
                /// hard-coded and must match the array lengths above. The last two terms use
                /// UInt32, 4 bytes each, where the instance overload and the reader use UInt16.
                /// This block is therefore 4 bytes larger than the instance one, which is enough
                /// room for what the constructor reads.
                /// </summary>
                internal static IntPtr AllocStatsPtr()
                {
                        int structSize = Marshal.SizeOf(typeof(GM_LidarReturnInfo_t)) +
                                                        Marshal.SizeOf(typeof(GM_LidarAttrInfo_t)) * 6 +
                                                        Marshal.SizeOf(typeof(GM_LidarReturnInfo_t)) * 256 +
                                                        Marshal.SizeOf(typeof(GM_LidarReturnInfo_t)) * 9 +
                                                        Marshal.SizeOf(typeof(double)) + Marshal.SizeOf(typeof(double)) +
                                                        Marshal.SizeOf(typeof(UInt32)) + Marshal.SizeOf(typeof(UInt32));
                        return Marshal.AllocCoTaskMem(structSize);
                }
        };

        ///  <summary>
        /// Class for setting the filter to use when classifying building vegetation points (see GM_LidarClassifyBuildingVeg) 
        ///  or verifying that no points are within a certain classification (see GM_LidarVerifyNonGround).  
        /// Returns the GM_LidarClassifyVal_t values in bit mask format.  Each member of the class corresponds to a 32-bit
        /// block that contain one or more GM_LidarClassifyVal_t items.
        /// </summary> 
        [StructLayout(LayoutKind.Sequential)]
        public class GM_LidarClassFilter_t
        {
                /// <summary>
                /// Bitmask for classes 0 - 31 (Nothing - LidarClass_Overlap) of the GM_LidarClassifyVal enum  
                /// </summary>
                public UInt32 mBitMask0;
                /// <summary>
                /// Bitmask for classes 32 - 63 (LidarClass_Extended_FutureReserved - LidarClass_Park(LAS 1.5) ) of the GM_LidarClassifyVal enum  
                /// </summary>
                public UInt32 mBitMask1;
                /// <summary>
                /// Bitmask for classes 64 - 95 (LidarClass_Firewall_Pole(LAS 1.5)- LidarClass_Site_Parking_Lot(LAS 1.5)  ) of the GM_LidarClassifyVal enum  
                /// </summary>
                public UInt32 mBitMask2;
                /// <summary>
                /// Bitmask for classes 96 - 127 (LidarClass_Airplane - LidarClass_Main_Artery(LAS 1.5)  ) of the GM_LidarClassifyVal enum  
                /// </summary>
                public UInt32 mBitMask3;
                /// <summary>
                /// Bitmask for classes 128 - 159 (LidarClass_Minor_Artery_Divider(LAS 1.5)  - LidarClass_Street_Sign(LAS 1.5)  ) of the GM_LidarClassifyVal enum  
                /// </summary>
                public UInt32 mBitMask4;
                /// <summary>
                /// Bitmask for classes 160 - 191 (LidarClass_Street_Sign_Parking_Meter(LAS 1.5)  - LidarClass_Catch_Basin(LAS 1.5)) of the GM_LidarClassifyVal enum  
                /// </summary>
                public UInt32 mBitMask5;
                /// <summary>
                /// Bitmask for classes 192 - 223 (LidarClass_Manhole(LAS 1.5)  - Nothing) of the GM_LidarClassifyVal enum  
                /// </summary>
                public UInt32 mBitMask6;
                /// <summary>
                /// Bitmask for classes 224 - 255 (Nothing - Nothing) of the GM_LidarClassifyVal enum  
                /// </summary>
                public UInt32 mBitMask7;

                /// <summary>
                /// All eight masks start at zero, so a fresh filter selects no classes.
                /// </summary>
                public GM_LidarClassFilter_t()
                {
                        mBitMask0 = 0;
                        mBitMask1 = 0;
                        mBitMask2 = 0;
                        mBitMask3 = 0;
                        mBitMask4 = 0;
                        mBitMask5 = 0;
                        mBitMask6 = 0;
                        mBitMask7 = 0;
                }

                /// <summary>
                /// Copies the eight masks in order from the unmanaged form.
                /// </summary>
                internal GM_LidarClassFilter_t(GM_LidarClassFilter_um umFilter)
                {
                        mBitMask0 = umFilter.umBitMask0;
                        mBitMask1 = umFilter.umBitMask1;
                        mBitMask2 = umFilter.umBitMask2;
                        mBitMask3 = umFilter.umBitMask3;
                        mBitMask4 = umFilter.umBitMask4;
                        mBitMask5 = umFilter.umBitMask5;
                        mBitMask6 = umFilter.umBitMask6;
                        mBitMask7 = umFilter.umBitMask7;
                }

                /// <summary>
                /// Copies the eight masks in order into the unmanaged form. Mask N covers classes
                /// 32*N through 32*N+31. For example, class 70 is bit 6 of mBitMask2.
                /// </summary>
                internal GM_LidarClassFilter_um ToUMLidarClassFilter()
                {
                        return new GM_LidarClassFilter_um() { umBitMask0 = this.mBitMask0, umBitMask1 = this.mBitMask1, umBitMask2 = this.mBitMask2, umBitMask3 = this.mBitMask3, umBitMask4 = this.mBitMask4, umBitMask5 = this.mBitMask5, umBitMask6 = this.mBitMask6, umBitMask7 = this.mBitMask7 };
                }
        };

        /// <summary>
        /// Structure used to pass in the settings to use when classifying ground
        /// </summary>
        public struct GM_ClassifyGroundSetup_t
        {
                /// <summary>
                /// See GM_ClassifyGroundFlags_t
                /// </summary>
                public GM_ClassifyGroundFlags_t32 mFlags;
                /// <summary>
                /// Multiplier times the point spacing in X in order to determine the grid 
                /// cell size to use when creating the intial ground surface
                /// </summary>
                public double mResMult;
                /// <summary>
                /// Percent of change in the maximum residual for a single pass necessary to continue the loop. For example, if N is the percent value I specify in this parameter, then the loop will continue as long as (Max Residual in Last Loop) - N*(Max Residual in Last Loop) > (Max Residual Over all Loops), which is the same as (1-N)*(Max Residual in Last Loop) > (Max Residual Over all Loops). In practice, small values like .1 or .2 work well here (.1 is the default). This parameter may be used in combination with MaximumIterations to end the loop. Specify a smaller N to ensure that more iterations are completed (at the expense of more processing time), while specifying a higher N and a larger value for MaximumIterations will result in faster processing, but some ground points being ignored if the loop exits early.
                /// </summary>
                public double mConvergencePercent;
                /// <summary>
                /// Vertical distance between a ground point and the nearest point on the surface used to measure curvature in a grown spline
                /// </summary>
                public double mCurvature;
                /// <summary>
                /// Distance to the nearest ground point (in grid cells) used as the radius for the cubic spline filter kernel
                /// </summary>
                public int mBaseWindowSizePix;
                /// <summary>
                /// Maximum vertical distance between a grown surface point and surrounding ground points used to update the surface.  Narrow curving road surfaces may be eroded away by large(>0.5M for 1 pt/M2) values here
        ///
                /// </summary>
                public double mDeltaHeightMaxM;
                /// <summary>
                /// Minimum height of ground points above the ground at the specified grid cell. This parameter defines how close to the ground a point must be to remain ground.
                /// </summary>
                public double mDeltaHeightMinM;
                /// <summary>
                /// Maximum spline filter size in meters
                /// </summary>
                public double mMaxWindowSizeM;
                /// <summary>
                /// Maximum slope, in degrees, for the grown surface allowed when grid cells are linked. Larger values allow steeper hillsides but may also result in a dropped ground surface near roof edges and building walls if large laps exist.
                /// </summary>
                public double mSlopeDeg;

                /// <summary>
                /// Defaults for ground classification. Most fields get fixed values here, not
                /// zeros. Using default(GM_ClassifyGroundSetup_t) instead leaves every value at
                /// zero, for example a 0 resolution multiplier and 0 slope.
                /// </summary>
                public GM_ClassifyGroundSetup_t(GM_ClassifyGroundFlags_t32 aFlags = 0)
                {
                        this.mFlags = aFlags;
                        // With these defaults the initial ground grid cell is 3 times the X point
                        // spacing. For example, 0.5 spacing gives 1.5-unit cells.
                        mResMult = 3.0;
                        // 0.1 means the loop continues while 0.9 times the last pass's maximum
                        // residual still exceeds the overall maximum.
                        mConvergencePercent = .1;
                        mCurvature = .3;
                        mBaseWindowSizePix = 2;
                        mDeltaHeightMaxM = 50.0;
                        mDeltaHeightMinM = 1.5;
                        mMaxWindowSizeM = 100;
                        mSlopeDeg = 7.5;
                }
        };

        /// <summary>
        /// Structure used to pass in the settings to use when classifying noise
        /// </summary>
        public struct GM_ClassifyNoiseSetup_t
        {
                /// <summary>
                /// See  GM_ClassifyNoiseFlags_t. Must specify one or both of the high/low flags.
                /// </summary>
                public GM_ClassifyNoiseFlags_t32 mFlags;
                /// <summary>
                /// Multiplied with the average point spacing in X to determine how points are binned for the noise classification. The noise grid cells will be (Avg. Spacing in X)*(Grid Bin Multiplier) wide by (Avg. Spacing in Y)*(Grid Bin Multiplier) tall. A larger multiplier reduces memory usage by reducing the number of bins, but will require larger moving windows to classify noise.
                /// </summary>
                public double mMeanGridBinMult;
                /// <summary>
                /// Number of bins in N x N moving window used to determine the mean and standard deviation surfaces. So far a window size of 3 seems to work well, but can be increased up to 255 if the mean grid bin multiplier is reduced.
                /// </summary>
                public int mMovingWindowSize;
                /// <summary>
                /// Minimum number of standard deviations a point must be from the mean elevation to be classified as noise. Note that a grid cells with a standard deviation smaller than this value are not classified as noise.
                /// </summary>
                public double mMinNoiseStdDev;
                /// <summary>
                /// Minimum elevation above mean to classify a point as high noise (only used if I_Low_Noise_Only is NOT part of the flags). Points above this elevation will be classified as high noise, and points below it will be classified as low noise.
                /// </summary>
                public float mMinHighNoiseOffsetM;
                /// <summary>
                /// Elevation below which to qualify a point as possible low noise (only used if I_High_Noise_Only is NOT part of the flags). Points above this elevation will be classified as regular points.
                /// </summary>
                public float mMinLowNoiseOffsetM;
                /// <summary>
                /// Minimum valid elevation for a point (-999999 to specify no limit)
                /// </summary>
                public float mMinValidElevM;
                /// <summary>
                /// Maximum valid elevation for a point (-999999 to specify no limit)
                /// </summary>
                public float mMaxValidElevM;
                /// <summary>
                /// Minimum valid height for a point (relative the to minimum Z for the file)
                /// </summary>
                public float mMinValidHeightM;
                /// <summary>
                /// Maximum valid height for a point (relative the to minimum Z for the file)
                /// </summary>
                public float mMaxValidHeightM;

                /// <summary>
                /// Noise defaults. A caller-supplied aFlags of 0 sets neither the high nor the low
                /// flag, which the field documentation says is required, so one or both should be
                /// passed in.
                /// </summary>
                public GM_ClassifyNoiseSetup_t(GM_ClassifyNoiseFlags_t32 aFlags = 0)
                {
                        this.mFlags = aFlags;
                        // Bins are 128 times the average spacing per side. For example, 0.5
                        // spacing gives 64-unit bins, and the 5x5 window then spans 320 units.
                        mMeanGridBinMult = 128;
                        mMovingWindowSize = 5;
                        mMinNoiseStdDev = 3;
                        mMinHighNoiseOffsetM = 80.0f;
                        mMinLowNoiseOffsetM = 10.0f;
                        // Both elevation limits are set to the -999999 sentinel, which the field
                        // documentation says means no limit.
                        mMinValidElevM = -999999.0f;
                        mMaxValidElevM = -999999.0f;
                        // Height limits are relative to the file's minimum Z, so the default keeps
                        // points from 2 below that minimum up to 200 above it.
                        mMinValidHeightM = -2.0f;
                        mMaxValidHeightM = 200.0f;
                }

        };

        /// <summary>
        /// Structure used to pass in the settings to use when classifying building or veg points
        /// </summary>
        public struct GM_ClassifyBuildingVegSetup_t
        {
                /// <summary>
                /// Multiplied with the average point spacing in X to determine the size of the outlier grid cells. The noise grid cells will be (Avg. Spacing in X)*(Grid Bin Multiplier) wide by (Avg. Spacing in Y)*(Grid Bin Multiplier) tall, unless UseGridBinMeters in the the GM_ClassifyBuildingVegSetup structure is true, in which case the parameter is just the grid cell size in unit^2 Note that a larger multiplier smooths the outlier surface and reduces memory usage by reducing the number of bins, but might result in a less accurate identification of building and vegetation points.  A window 5 times the size of the grid bin size is used when creating the outlier grid. Grid cell sizes between 3-6 typically work well.
                /// </summary>
                public float mMeanGridBinMult;
                /// <summary>
                /// Determines whether the grid cell size should be in a multiple of the average point spacing in X, or specified in data units
                /// </summary>
                public GM_LidarResMult_t mGridBinSizeUnits;
                /// <summary>
                /// Minimum distance for a point to be from the nearest ground point to be classified as non-ground. Smaller values will often mean more buildings and taller grass areas will be identified as building or veg. points, but might also result in more ground points misidentified as building or veg. points.
        ///
                /// </summary>
                public float mMinHeightAboveGround;
                /// <summary>
                /// Maximum RMS vertical distance a point can be from a planar fit before it is no longer considered to be planar. Smaller values here typically result in some edge/wall points being left out of planar surfaces.
                /// </summary>
                public float mPlanarThresholdM;
                /// <summary>
                /// Maximum RMS vertical distance a point can be from a plane fit before it is no longer considered to be a planar surface. Smaller values here might result in some edge/wall point being left out of planar surfaces, resulting in cracks in the roof.
                /// </summary>
                public float mTreeThresholdM;
                /// <summary>
                /// Roofs with slopes of less than Min_Invalid_Roof_Angle degrees or more than Max_Invalid_Roof_Angle will have their underlying points classified as Vegetation instead of Building.
                /// </summary>
                public float mRoofInvalidMinAngle;
                /// <summary>
                /// Roofs with slopes of less than Min_Invalid_Roof_Angle degrees or more than Max_Invalid_Roof_Angle will have their underlying points classified as Vegetation instead of Building.
                /// </summary>
                public float mRoofInvalidMaxAngle;
                /// <summary>
                /// Maximum angular difference between a pair of 2m areas before the region between them is determined to be non-planar. Higher values here might result in some vegetation being classified as building, while lower values might result in building edges being left out of planar classification areas.
                /// </summary>
                public float mPlanarAngleMaxDiff;

                /// <summary>
                /// Default roof angles 65 to 78 give the slope band whose roofs are reassigned to
                /// vegetation. The min must stay below the max for the band to hold any slopes.
                /// </summary>
                public GM_ClassifyBuildingVegSetup_t(GM_LidarResMult_t aGridBinSizeUnits = GM_LidarResMult_t.LidarResMult_Spacings)
                {
                        // A multiplier of 4 is in spacing units here because the default
                        // aGridBinSizeUnits is Spacings. For example, 0.5 spacing gives 2-unit
                        // cells.
                        mMeanGridBinMult = 4;
                        mGridBinSizeUnits = aGridBinSizeUnits;
                        mMinHeightAboveGround = 2.0f;
                        mPlanarThresholdM = .08f;
                        mTreeThresholdM = .15f;
                        mRoofInvalidMinAngle = 65.0f;
                        mRoofInvalidMaxAngle = 78.0f;
                        mPlanarAngleMaxDiff = 5.0f;
                }
        };

        /// <summary>
        /// Structure used to pass in the settings to use when classifying non-ground points
        /// </summary>
        public struct GM_ClassifyNonGroundSetup_t {
                /// <summary>
                /// All of the types should be zero for just graph classification, for building/ vegetation-- Classify_BuildingPlanar, Classify_BuildingNonplanar, Classify_Vegetation
                /// </summary>
                public GM_LidarClassifyTypes_t32 mTypes;
                /// <summary>
                /// Whether to include class locked or withheld points in the classfication
                /// </summary>
                public GM_ClassifyNonGroundFlags_t32 mFlags;

                /// <summary>
                /// Building and vegetation options for when a combination of Building/ Vegetation types are requested
                /// </summary>
                public GM_ClassifyBuildingVegSetup_t mBuildingVegOpts;


                /// <summary>
                /// The parameterless default(...) used by the classify entry points leaves mTypes
                /// at zero and the nested building/veg options all zero. Only this constructor
                /// fills them.
                /// </summary>
                public GM_ClassifyNonGroundSetup_t(GM_ClassifyNonGroundFlags_t32 aFlags = 0)
                {
                        mFlags = aFlags;
                        mTypes = GM_LidarClassifyTypes_t32.Classify_NonGroundDialog;
                        mBuildingVegOpts = new GM_ClassifyBuildingVegSetup_t(GM_LidarResMult_t.LidarResMult_Spacings);
                }
        };

        /// <summary>
        /// Structure used to pass in settings to use when classifying powerlines
        /// </summary>
        public struct GM_ClassifyPowerlineSetup_t
        {
                /// <summary>
                /// If classifying powerlines these wire points will be in this class
                /// </summary>
                public GM_LidarClass_t8 mPowerlineClass;
                /// <summary>
                /// Size for the square grid bins used to index into powerlines and the width of the area to surround the line with when checking for vertical discontinuities
                /// </summary>
                public double mBinSizeM;
                /// <summary>
                /// Minimum height above the ground that a powerline must be in order to be classified as powerline
                /// </summary>
                public float mMinHeightAboveGround;
                /// <summary>
                /// Maximum height above the ground that a powerline must be in order to be classified as powerline
                /// </summary>
                public float mMaxHeightAboveGround;
                /// <summary>
                /// Maximum height above the ground a point must be in order to be considered ground when checking for a vertical discontinuity
                /// </summary>
                public float mMaxGroundPtHeight;
                /// <summary>
                /// Maximum vertical difference between two points per meter apart in XY, beyond which it will no longer be considered a powerline.  For example, a vert difference of 2 meters between two points that are 1 meter apart in XY will result in them being classified as powerline if this is greater than 2 (2m/1 meter = 2)
                /// </summary>
                public float mMaxVertDiffPerM;
                /// <summary>
                /// Minimum vertical difference between two points per meter apart in XY required to start a powerline.  For example, a vert difference of 2 meters between two points that are 1 meter apart in XY will result in them being classified as powerline if this is less than 2 (2m/1 meter = 2)
                /// </summary>
                public float mMinLineVertDiff;
                /// <summary>
                /// Maximum distance in meters for a powerline pt from a line extending between two points that has been identified as powerline
                /// </summary>
                public float mMaxDistFromLine;
                /// <summary>
                /// Minimum XY area that a powerline identified via adjacent point criteria must surround. Larger values will result in short powerline segments beyond line discontinuities (wrapping on insulators) to be left at their existing classification (usually powerline)
                /// </summary>
                public double mMinAreaSqM;

                /// <summary>
                /// The default class is the wire conductor class. The pole/power setup below
                /// overrides this with the never-classified class.
                /// </summary>
                public GM_ClassifyPowerlineSetup_t(GM_LidarClass_t8 aPowerlineClass = GM_LidarClass_t8.LidarClass_WireConductor)
                {
                        mPowerlineClass = aPowerlineClass;
                        mBinSizeM = 1.5;
                        mMinHeightAboveGround = 5.0f;
                        mMaxHeightAboveGround = 80.0f;
                        mMaxGroundPtHeight = 2.25f;
                        mMaxVertDiffPerM = .55f;
                        mMinLineVertDiff = .95f;
                        mMaxDistFromLine = .2f;
                        mMinAreaSqM = 40;
                }
        };

        /// <summary>
        /// Structure used to pass in settings to use when classifying pole-like objects
        /// </summary>
        public struct GM_ClassifyPoleLikeObjectSetup_t
        {

                /// <summary>
                /// These fields are private but still marshaled by value into the native setup.
                /// Their declaration order is part of the native layout and must not change.
                /// </summary>
                GM_LidarClass_t8 mPoleLikeObjectClass;

                double mBinSizeM;

                float mSmoothingDistance;

                int mSmoothingVal;

                int mMinSegmentCount;

                float mMinHeightAboveGround;

                float mMaxHeightAboveGround;

                float mMinHeightOfPole;

                float mMinDegreeOfPole;

                float mMaxXDisOfGroup;
                double mTruePointSpacing;

                bool mGroundBase;

                /// <summary>
                /// This constructor is the only way to set the private fields. default(...) leaves
                /// them all zero, including mGroundBase as false.
                /// </summary>
                public GM_ClassifyPoleLikeObjectSetup_t(GM_LidarClass_t8 aPoleLikeObjectClass = GM_LidarClass_t8.LidarClass_TransmissionTower)
                {
                        mPoleLikeObjectClass = aPoleLikeObjectClass;
                        mBinSizeM = .1;
                        mMinHeightAboveGround = 2.0f;
                        mMaxHeightAboveGround = 80.0f;
                        mSmoothingDistance = .05f;
                        mSmoothingVal = 0;
                        mMinSegmentCount = 200;
                        mMinHeightOfPole = 4;
                        mMinDegreeOfPole = 45;
                        mMaxXDisOfGroup = 4;
                        mTruePointSpacing = 0.0;
                        mGroundBase = true;
                }
        };

        /// <summary>
        /// Structure used to pass in settings to use when classifying PolePower
        /// </summary>
        public struct GM_ClassifyPolePowerSetup_t
        {
                public GM_LidarClassifyTypes_t32 mTypes;
                public GM_ClassifyNonGroundFlags_t32 mFlags;

                public GM_ClassifyPowerlineSetup_t mPowerlineOpts;
                public GM_ClassifyPoleLikeObjectSetup_t mPoleLikeObjectsOpts;
                public GM_ClassifyPolePowerSetup_t(GM_ClassifyNonGroundFlags_t32 aFlags = 0)
                {
                        mTypes = GM_LidarClassifyTypes_t32.Classify_None;
                        mFlags = aFlags;
                        // Both sub-setups are given the never-classified class instead of their
                        // own defaults. mTypes is Classify_None, so callers must set it to choose
                        // what gets classified.
                        mPowerlineOpts = new GM_ClassifyPowerlineSetup_t(GM_LidarClass_t8.LidarClass_NeverClassified);
                        mPoleLikeObjectsOpts = new GM_ClassifyPoleLikeObjectSetup_t(GM_LidarClass_t8.LidarClass_NeverClassified);

                }
        };

        /// <summary>
        /// Segmentation options nested in the graph setup. Its field order is part of the marshaled
        /// layout.
        /// </summary>
        public struct GM_SegmentationSetup_t
        {

                public float mMaxMahalanobisDistance;
                public int mMinClusterSize;
                /// <summary>
                /// A C# struct always has a parameterless constructor that zeroes every field. new
                /// GM_SegmentationSetup_t() uses that, not this one, so distance and cluster size
                /// both come out 0.
                /// </summary>
                public GM_SegmentationSetup_t(int aMinClusterSize = 10)
                {
                        mMaxMahalanobisDistance = 3.0f;
                        mMinClusterSize = aMinClusterSize;
                }

        };
        public struct GM_ClassifyGraphSetup_t {
                /// <summary>
                /// All of the types should be zero for just graph classification, for building/ vegetation-- Classify_BuildingPlanar, Classify_BuildingNonplanar, Classify_Vegetation
                /// </summary>
                public GM_LidarClassifyTypes_t32 mTypes;
                // The remaining parameters have the same meaning as in the building vegetation classification function.
                public GM_ClassifyNonGroundFlags_t32 mFlags;
                public GM_SegmentationSetup_t mSegmentationOpts;
                public GM_ClassifyBuildingVegSetup_t mBuildingVegOpts;

                public GM_ClassifyGraphSetup_t(GM_ClassifyNonGroundFlags_t32 aFlags = 0)
                {
                        mTypes = GM_LidarClassifyTypes_t32.Classify_None;
                        mFlags = aFlags;
                        mSegmentationOpts = new GM_SegmentationSetup_t(10);
                        mBuildingVegOpts = new GM_ClassifyBuildingVegSetup_t(GM_LidarResMult_t.LidarResMult_Spacings);
                }
        };

        /// <summary>
        /// Static entry points that pack layer or query handles into a pointer array and pass them
        /// with the settings to the native engine. Settings are passed by ref, so the native side
        /// reads them in place.
        /// </summary>
        public class GM_LidarClassify_t
        {
                /// <summary>
                /// A null aLayerList passes a null array with count 0 and leaves the handling to
                /// the native side. The default settings value is all zeros, not the values the
                /// setup constructor would give. aReserved is ignored; IntPtr.Zero is always sent.
                /// </summary>
                public static GM_Error_t32 LidarClassifyBuildingVeg(GM_LayerList_t aLayerList, GM_ClassifyNonGroundSetup_t aSettings = default(GM_ClassifyNonGroundSetup_t), IntPtr aReserved = new IntPtr())
                {
                        IntPtr layerArr = IntPtr.Zero;
                        UInt32 layerCount = 0;
                        if (aLayerList != null)
                        {
                                layerCount = (UInt32)aLayerList.Count;
                                // The array holds one pointer-sized handle per layer, written at i
                                // * IntPtr.Size. That is 8 bytes per layer in a 64-bit process and
                                // 4 in a 32-bit one.
                                layerArr = Marshal.AllocCoTaskMem(IntPtr.Size * aLayerList.Count);
                                for (int i = 0; i < aLayerList.Count; i++)
                                {
                                        IntPtr curLayerPtr = GM_Constants.PointerAdd(layerArr, i * IntPtr.Size);
                                        Marshal.StructureToPtr(aLayerList[i].Handle, curLayerPtr, false);
                                }
                        }
                        // The handle array allocated above is released once the native call has returned.
                        GM_Error_t32 err = GM_DLLImports.GM_LidarClassifyBuildingVeg(layerArr, layerCount, ref aSettings, IntPtr.Zero);
                        Marshal.FreeCoTaskMem(layerArr);
                        return err;
                }
                /// <summary>
                /// The query form sends a one-element handle array and no count. A null query
                /// returns Error_InvalidParam before any allocation.
                /// </summary>
                public static GM_Error_t32 LidarClassifyBuildingVegFromQuery(GM_LidarQuery_t aLidarQuery, GM_ClassifyNonGroundSetup_t aSettings = default(GM_ClassifyNonGroundSetup_t), IntPtr aReserved = new IntPtr())
                {
                        if (aLidarQuery == null)
                                return GM_Error_t32.Error_InvalidParam;

                        IntPtr queryPtrArr = Marshal.AllocCoTaskMem(IntPtr.Size);
                        Marshal.StructureToPtr(aLidarQuery.Handle, queryPtrArr, false);
                        GM_Error_t32 err = GM_DLLImports.GM_LidarClassifyBuildingVegFromQuery(queryPtrArr, ref aSettings, IntPtr.Zero);
                        Marshal.FreeCoTaskMem(queryPtrArr);
                        return err;
                }
                public static GM_Error_t32 LidarClassifyGraph(GM_LayerList_t aLayerList, GM_ClassifyGraphSetup_t aSettings = default(GM_ClassifyGraphSetup_t), IntPtr aReserved = new IntPtr())
                {
                        IntPtr layerArr = IntPtr.Zero;
                        UInt32 layerCount = 0;
                        if (aLayerList != null)
                        {
                                layerCount = (UInt32)aLayerList.Count;
                                layerArr = Marshal.AllocCoTaskMem(IntPtr.Size * aLayerList.Count);
                                for (int i = 0; i < aLayerList.Count; i++)
                                {
                                        IntPtr curLayerPtr = GM_Constants.PointerAdd(layerArr, i * IntPtr.Size);
                                        Marshal.StructureToPtr(aLayerList[i].Handle, curLayerPtr, false);
                                }
                        }
                        GM_Error_t32 err = GM_DLLImports.GM_LidarClassifyGraph(layerArr, layerCount, ref aSettings, IntPtr.Zero);
                        Marshal.FreeCoTaskMem(layerArr);
                        return err;
                }
                public static GM_Error_t32 LidarClassifyGraphFromQuery(GM_LidarQuery_t aLidarQuery, GM_ClassifyGraphSetup_t aSettings = default(GM_ClassifyGraphSetup_t), IntPtr aReserved = new IntPtr())
                {
                        if (aLidarQuery == null)
                                return GM_Error_t32.Error_InvalidParam;

                        IntPtr queryPtrArr = Marshal.AllocCoTaskMem(IntPtr.Size);
                        Marshal.StructureToPtr(aLidarQuery.Handle, queryPtrArr, false);
                        GM_Error_t32 err = GM_DLLImports.GM_LidarClassifyGraphFromQuery(queryPtrArr, ref aSettings, IntPtr.Zero);
                        Marshal.FreeCoTaskMem(queryPtrArr);
                        return err;
                }
                /// <summary>
                /// Ground classification has no default settings argument, so callers must supply a
                /// setup, normally built with the GM_ClassifyGroundSetup_t constructor.
                /// </summary>
                public static GM_Error_t32 LidarClassifyGround(GM_LayerList_t aLayerList, GM_ClassifyGroundSetup_t aSettings, IntPtr aReserved = new IntPtr())
                {
                        IntPtr layerArr = IntPtr.Zero;
                        UInt32 layerCount = 0;
                        if (aLayerList != null)
                        {
                                layerCount = (UInt32)aLayerList.Count;
                                layerArr = Marshal.AllocCoTaskMem(IntPtr.Size * aLayerList.Count);
                                for (int i = 0; i < aLayerList.Count; i++)
                                {
                                        IntPtr curLayerPtr = GM_Constants.PointerAdd(layerArr, i * IntPtr.Size);
                                        Marshal.StructureToPtr(aLayerList[i].Handle, curLayerPtr, false);
                                }
                        }
                        GM_Error_t32 err = GM_DLLImports.GM_LidarClassifyGround(layerArr, layerCount, ref aSettings, IntPtr.Zero);
                        Marshal.FreeCoTaskMem(layerArr);
                        return err;
                }
                public static GM_Error_t32 LidarClassifyGroundFromQuery(GM_LidarQuery_t aLidarQuery, GM_ClassifyGroundSetup_t aSettings, IntPtr aReserved = new IntPtr())
                {
                        if (aLidarQuery == null)
                                return GM_Error_t32.Error_InvalidParam;

                        IntPtr queryPtrArr = Marshal.AllocCoTaskMem(IntPtr.Size);
                        Marshal.StructureToPtr(aLidarQuery.Handle, queryPtrArr, false);
                        GM_Error_t32 err = GM_DLLImports.GM_LidarClassifyGroundFromQuery(queryPtrArr, ref aSettings, IntPtr.Zero);
                        Marshal.FreeCoTaskMem(queryPtrArr);
                        return err;
                }
                /// <summary>
                /// The default noise settings are all zero, including the flags, so neither the
                /// high nor the low noise flag is set.
                /// </summary>
                public static GM_Error_t32 LidarClassifyNoise(GM_LayerList_t aLayerList, GM_ClassifyNoiseSetup_t aSettings = default(GM_ClassifyNoiseSetup_t), IntPtr aReserved = new IntPtr())
                {
                        IntPtr layerArr = IntPtr.Zero;
                        UInt32 layerCount = 0;
                        if (aLayerList != null)
                        {
                                layerCount = (UInt32)aLayerList.Count;
                                layerArr = Marshal.AllocCoTaskMem(IntPtr.Size * aLayerList.Count);
                                for (int i = 0; i < aLayerList.Count; i++)
                                {
                                        IntPtr curLayerPtr = GM_Constants.PointerAdd(layerArr, i * IntPtr.Size);
                                        Marshal.StructureToPtr(aLayerList[i].Handle, curLayerPtr, false);
                                }
                        }
                        GM_Error_t32 err = GM_DLLImports.GM_LidarClassifyNoise(layerArr, layerCount, ref aSettings, IntPtr.Zero);
                        Marshal.FreeCoTaskMem(layerArr);
                        return err;
                }
                public static GM_Error_t32 LidarClassifyNoiseFromQuery(GM_LidarQuery_t aLidarQuery, GM_ClassifyNoiseSetup_t aSettings = default(GM_ClassifyNoiseSetup_t), IntPtr aReserved = new IntPtr())
                {
                        if (aLidarQuery == null)
                                return GM_Error_t32.Error_InvalidParam;

                        IntPtr queryPtrArr = Marshal.AllocCoTaskMem(IntPtr.Size);
                        Marshal.StructureToPtr(aLidarQuery.Handle, queryPtrArr, false);
                        GM_Error_t32 err = GM_DLLImports.GM_LidarClassifyNoiseFromQuery(queryPtrArr, ref aSettings, IntPtr.Zero);
                        Marshal.FreeCoTaskMem(queryPtrArr);
                        return err;
                }
                /// <summary>
                /// The default setup leaves mTypes zero and both nested option sets zeroed.
                /// </summary>
                public static GM_Error_t32 LidarClassifyPolePower(GM_LayerList_t aLayerList, GM_ClassifyPolePowerSetup_t aSettings = default(GM_ClassifyPolePowerSetup_t), IntPtr aReserved = new IntPtr())
                {
                        IntPtr layerArr = IntPtr.Zero;
                        UInt32 layerCount = 0;
                        if (aLayerList != null)
                        {
                                layerCount = (UInt32)aLayerList.Count;
                                layerArr = Marshal.AllocCoTaskMem(IntPtr.Size * aLayerList.Count);
                                for (int i = 0; i < aLayerList.Count; i++)
                                {
                                        IntPtr curLayerPtr = GM_Constants.PointerAdd(layerArr, i * IntPtr.Size);
                                        Marshal.StructureToPtr(aLayerList[i].Handle, curLayerPtr, false);
                                }
                        }
                        GM_Error_t32 err = GM_DLLImports.GM_LidarClassifyPolePower(layerArr, layerCount, ref aSettings, IntPtr.Zero);
                        Marshal.FreeCoTaskMem(layerArr);
                        return err;
                }
                public static GM_Error_t32 LidarClassifyPolePowerFromQuery(GM_LidarQuery_t aLidarQuery, GM_ClassifyPolePowerSetup_t aSettings = default(GM_ClassifyPolePowerSetup_t), IntPtr aReserved = new IntPtr())
                {
                        if (aLidarQuery == null)
                                return GM_Error_t32.Error_InvalidParam;

                        IntPtr queryPtrArr = Marshal.AllocCoTaskMem(IntPtr.Size);
                        Marshal.StructureToPtr(aLidarQuery.Handle, queryPtrArr, false);
                        GM_Error_t32 err = GM_DLLImports.GM_LidarClassifyPolePowerFromQuery(queryPtrArr, ref aSettings, IntPtr.Zero);
                        Marshal.FreeCoTaskMem(queryPtrArr);
                        return err;
                }
                public GM_LidarClassify_t()
                {
                }

        };
}
