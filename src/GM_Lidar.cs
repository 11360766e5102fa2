using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Drawing;

using GlobalMapper.Types;

namespace GlobalMapper
{
    namespace Lidar
    {
        /// <summary>
        /// Native layout of a class filter as eight 32-bit masks, 256 bits in all, one bit per
        /// possible GM_LidarClass_t8 value from 0 to 255. The field order must match the native
        /// struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        internal struct GM_LidarClassFilter_um
        {
            public UInt32 umBitMask0;
            public UInt32 umBitMask1;
            public UInt32 umBitMask2;
            public UInt32 umBitMask3;
            public UInt32 umBitMask4;
            public UInt32 umBitMask5;
            public UInt32 umBitMask6;
            public UInt32 umBitMask7;
        };
    
        /// <summary>
        /// Managed form of the native lidar query filter. Arrays stand in for the native pointer
        /// and count pairs, and byte flags become Booleans.
        /// </summary>
        public class GM_LidarQueryFilter_t
        {
            public GM_LidarClassFilter_t mClassFilter;
            public UInt32 mColorDist { get; set; }
            public Color[] mColorsToKeep { get; set; }
            public GM_LidarFilterFlags_t32 mFilterFlags { get; set; }
            public Single mElevMaxValidM { get; set; }
            public Single mElevMinValidM { get; set; }
            public Single mHeightMaxValidM { get; set; }
            public Single mHeightMinValidM { get; set; }
            public UInt16 mIntensityMin { get; set; }
            public UInt16 mIntensityMax { get; set; }
            public Boolean mKeepFirstRetIfNoDelta { get; set; }
            public Single mNdviMaxValid { get; set; }
            public Single mNdviMinValid { get; set; }
            public Boolean mNdviRangeValid { get; set; }
            public Single mNdwiMaxValid { get; set; }
            public Single mNdwiMinValid { get; set; }
            public Boolean mNdwiRangeValid { get; set; }
            public UInt32[] mPointSourceIdList { get; set; }
            public byte mReturnHeightMaxAngle { get; set; }
            public Single mReturnHeightMaxValidM { get; set; }
            public Single mReturnHeightMinValidM { get; set; }
            public UInt32 mReturnHeightMinKeepAllReturnCount { get; set; }
            public UInt32 mReturnMask { get; set; }
            public double mScanAngleMax { get; set; }
            public double mScanAngleMin { get; set; }
            public Boolean mScanAngleValid { get; set; }
            public float mDensityMax { get; set; }
            public float mDensityMin { get; set; }
            public Boolean mDensityRangeValid { get; set; }
            public Boolean mInvert { get; set; }
            public UInt32[] mSegmentIdList { get; set; }
            /// <summary>
            /// A plain field, unlike its neighbours. It is copied in from native memory, but
            /// ToUMFilter never reads it; the native count written there comes from
            /// mSegmentIdList.Length.
            /// </summary>
            public UInt32 mSegmentIdCount;

            public GM_LidarQueryFilter_t()
            {
                mClassFilter = new GM_LidarClassFilter_t();
                mColorDist = 0;
                mColorsToKeep = null;
                mFilterFlags = 0;
                mElevMaxValidM = 0;
                mElevMinValidM = 0;
                mHeightMaxValidM = 0;
                mHeightMinValidM = 0;
                mIntensityMin = 0;
                mIntensityMax = 0;
                mKeepFirstRetIfNoDelta = false;
                mNdviMaxValid = 0;
                mNdviMinValid = 0;
                mNdviRangeValid = false;
                mNdwiMaxValid = 0;
                mNdwiMinValid = 0;
                mNdwiRangeValid = false;
                mPointSourceIdList = null;
                mReturnHeightMaxAngle = 0;
                mReturnHeightMaxValidM = 0;
                mReturnHeightMinValidM = 0;
                mReturnHeightMinKeepAllReturnCount = 0;
                mReturnMask = 0;
                mScanAngleMax = 0;
                mScanAngleMin = 0;
                mScanAngleValid = false;
                mDensityMax = 0;
                mDensityMin = 0;
                // The density range starts out enabled, while the NDVI, NDWI and scan-angle ranges
                // start out disabled.
                mDensityRangeValid = true;
                mInvert = false;
                mSegmentIdList = null;
                mSegmentIdCount = 0;
            }

            /// <summary>
            /// Builds the managed filter from a native copy. It frees each CoTaskMem array it
            /// reads, so the same native struct must not be passed here twice.
            /// </summary>
            internal GM_LidarQueryFilter_t(GM_LidarQueryFilter_um umFilter)
            {
                mClassFilter = new GM_LidarClassFilter_t(umFilter.umClassFilter);
                mColorDist = umFilter.umColorDist;
                mFilterFlags = umFilter.umFilterFlags;
                mElevMaxValidM = umFilter.umElevMaxValidM;
                mElevMinValidM = umFilter.umElevMinValidM;
                mHeightMaxValidM = umFilter.umHeightMaxValidM;
                mHeightMinValidM = umFilter.umHeightMinValidM;
                mIntensityMin = umFilter.umIntensityMin;
                mIntensityMax = umFilter.umIntensityMax;
                mKeepFirstRetIfNoDelta = Convert.ToBoolean(umFilter.umKeepFirstRetIfNoDelta);
                mNdviMaxValid = umFilter.umNdviMaxValid;
                mNdviMinValid = umFilter.umNdviMinValid;
                mNdviRangeValid = Convert.ToBoolean(umFilter.umNdviRangeValid);
                mNdwiMaxValid = umFilter.umNdwiMaxValid;
                mNdwiMinValid = umFilter.umNdwiMinValid;
                mNdwiRangeValid = Convert.ToBoolean(umFilter.umNdwiRangeValid);
                mReturnHeightMaxAngle = umFilter.umReturnHeightMaxAngle;
                mReturnHeightMaxValidM = umFilter.umReturnHeightMaxValidM;
                mReturnHeightMinValidM = umFilter.umReturnHeightMinValidM;
                mReturnHeightMinKeepAllReturnCount = umFilter.umReturnHeightMinKeepAllReturnCount;
                mReturnMask = umFilter.umReturnMask;
                mScanAngleMax = umFilter.umScanAngleMax;
                mScanAngleMin = umFilter.umScanAngleMin;
                mScanAngleValid = Convert.ToBoolean(umFilter.umScanAngleValid);
                mDensityMax = umFilter.umDensityMax;
                mDensityMin = umFilter.umDensityMin;
                mDensityRangeValid = Convert.ToBoolean(umFilter.umDensityRangeValid);
                mInvert = Convert.ToBoolean(umFilter.umInvert);
                mSegmentIdCount = umFilter.umSegmentIdCount;

                mColorsToKeep = null;
                // A zero count or a null pointer leaves the array null, and the native buffer is
                // then not freed here.
                if (umFilter.umColorsToKeepCount != 0 && umFilter.umColorsToKeep != IntPtr.Zero)
                {
                    mColorsToKeep = new Color[umFilter.umColorsToKeepCount];
                    for (int i = 0; i < umFilter.umColorsToKeepCount; i++)
                    {
                        // Each entry takes 4 bytes, so entry 3 is read at offset 12.
                        Int32 abgr = Marshal.ReadInt32(umFilter.umColorsToKeep, i * Marshal.SizeOf(typeof(Int32)));
                        mColorsToKeep[i] = GM_Utility.AbgrToColor(abgr);
                    }
                    Marshal.FreeCoTaskMem(umFilter.umColorsToKeep);
                }

                mPointSourceIdList = null;
                if (umFilter.umPointSourceIdListCount != 0 && umFilter.umPointSourceIdList != IntPtr.Zero)
                {
                    mPointSourceIdList = new UInt32[umFilter.umPointSourceIdListCount];
                    for (int i = 0; i < umFilter.umPointSourceIdListCount; i++)
                    {
                        Int32 id = Marshal.ReadInt32(umFilter.umPointSourceIdList, i * Marshal.SizeOf(typeof(Int32)));
                        // Convert.ToUInt32 throws OverflowException on a negative Int32, so IDs of
                        // 0x80000000 or more cannot be read back this way.
                        mPointSourceIdList[i] = Convert.ToUInt32(id);
                    }
                    Marshal.FreeCoTaskMem(umFilter.umPointSourceIdList);
                }

                mSegmentIdList = null;
                if (umFilter.umSegmentIdCount != 0 && umFilter.umSegmentIdList != IntPtr.Zero)
                {
                    mSegmentIdList = new UInt32[umFilter.umSegmentIdCount];
                    for (int i = 0; i < umFilter.umSegmentIdCount; i++)
                    {
                        Int32 id = Marshal.ReadInt32(umFilter.umSegmentIdList, i * Marshal.SizeOf(typeof(Int32)));
                        mSegmentIdList[i] = Convert.ToUInt32(id);
                    }
                    Marshal.FreeCoTaskMem(umFilter.umSegmentIdList);
                }
            }

            /// <summary>
            /// Builds the native struct from this filter. The three arrays are copied into fresh
            /// CoTaskMem blocks, and the caller owns them until they are released, for example by
            /// passing the result to the constructor above.
            /// </summary>
            internal GM_LidarQueryFilter_um ToUMFilter()
            {
                GM_LidarQueryFilter_um umFilter = new GM_LidarQueryFilter_um();

                // The native side receives the struct size in umSize.
                umFilter.umSize = Convert.ToUInt32(Marshal.SizeOf(typeof(GM_LidarQueryFilter_um)));
                umFilter.umClassFilter = mClassFilter.ToUMLidarClassFilter();
                umFilter.umColorDist = mColorDist;
                umFilter.umFilterFlags = mFilterFlags;
                umFilter.umElevMaxValidM = mElevMaxValidM;
                umFilter.umElevMinValidM = mElevMinValidM;
                umFilter.umHeightMaxValidM = mHeightMaxValidM;
                umFilter.umHeightMinValidM = mHeightMinValidM;
                umFilter.umIntensityMin = mIntensityMin;
                umFilter.umIntensityMax = mIntensityMax;
                umFilter.umKeepFirstRetIfNoDelta = Convert.ToByte(mKeepFirstRetIfNoDelta);
                umFilter.umNdviMaxValid = mNdviMaxValid;
                umFilter.umNdviMinValid = mNdviMinValid;
                umFilter.umNdviRangeValid = Convert.ToByte(mNdviRangeValid);
                umFilter.umNdwiMaxValid = mNdwiMaxValid;
                umFilter.umNdwiMinValid = mNdwiMinValid;
                umFilter.umNdwiRangeValid = Convert.ToByte(mNdwiRangeValid);
                umFilter.umReturnHeightMaxAngle = mReturnHeightMaxAngle;
                umFilter.umReturnHeightMaxValidM = mReturnHeightMaxValidM;
                umFilter.umReturnHeightMinValidM = mReturnHeightMinValidM;
                umFilter.umReturnHeightMinKeepAllReturnCount = mReturnHeightMinKeepAllReturnCount;
                umFilter.umReturnMask = mReturnMask;
                umFilter.umScanAngleMax = mScanAngleMax;
                umFilter.umScanAngleMin = mScanAngleMin;
                umFilter.umScanAngleValid = Convert.ToByte(mScanAngleValid);
                umFilter.umDensityMax = mDensityMax;
                umFilter.umDensityMin = mDensityMin;
                umFilter.umDensityRangeValid = Convert.ToByte(mDensityRangeValid);
                umFilter.umInvert = Convert.ToByte(mInvert);
                umFilter.umColorsToKeep = IntPtr.Zero;
                umFilter.umColorsToKeepCount = 0;
                umFilter.umPointSourceIdList = IntPtr.Zero;
                umFilter.umPointSourceIdListCount = 0;
                umFilter.umSegmentIdList = IntPtr.Zero;
                umFilter.umSegmentIdCount = 0;

                // A null array is sent as a null pointer with a zero count. An empty array still
                // allocates a zero-length block.
                if (mColorsToKeep != null)
                {
                    umFilter.umColorsToKeep = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(UInt32)) * mColorsToKeep.Length);
                    for (int i = 0; i < mColorsToKeep.Length; i++)
                    {
                        Marshal.WriteInt32(umFilter.umColorsToKeep, i * Marshal.SizeOf(typeof(Int32)),
                            GM_Utility.ColorToAbgrInt32(mColorsToKeep[i], true));
                    }
                    umFilter.umColorsToKeepCount = Convert.ToUInt32(mColorsToKeep.Length);
                }

                if (mPointSourceIdList != null)
                {
                    umFilter.umPointSourceIdList = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(UInt32)) * mPointSourceIdList.Length);
                    for (int i = 0; i < mPointSourceIdList.Length; i++)
                    {
                        // Convert.ToInt32 throws OverflowException for IDs above Int32.MaxValue.
                        Marshal.WriteInt32(umFilter.umPointSourceIdList, i * Marshal.SizeOf(typeof(Int32)),
                            Convert.ToInt32(mPointSourceIdList[i]));
                    }
                    umFilter.umPointSourceIdListCount = Convert.ToUInt32(mPointSourceIdList.Length);
                }

                if (mSegmentIdList != null)
                {
                    umFilter.umSegmentIdList = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(UInt32)) * mSegmentIdList.Length);
                    for (int i = 0; i < mSegmentIdList.Length; i++)
                    {
                        Marshal.WriteInt32(umFilter.umSegmentIdList, i * Marshal.SizeOf(typeof(Int32)),
                            Convert.ToInt32(mSegmentIdList[i]));
                    }
                    umFilter.umSegmentIdCount = Convert.ToUInt32(mSegmentIdList.Length);
                }

                return umFilter;
            }

            /// <summary>
            /// Copies the class filter to native memory and asks the native side whether the class
            /// is enabled. The struct is copied back only when the answer is true.
            /// </summary>
            public Boolean IsClassEnabled(GM_LidarClass_t8 aClass)
            {
                IntPtr classFilterPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(mClassFilter));
                Marshal.StructureToPtr(mClassFilter, classFilterPtr, false);
                Boolean enabled = Convert.ToBoolean(GM_DLLImports.GM_LidarClassFilter_IsClassEnabled(classFilterPtr, aClass));
                if (enabled)
                {
                    mClassFilter = (GM_LidarClassFilter_t)Marshal.PtrToStructure(classFilterPtr, typeof(GM_LidarClassFilter_t));
                }
                Marshal.FreeCoTaskMem(classFilterPtr);
                return enabled;
            }

            /// <summary>
            /// The native side updates a copy of the class filter. The managed copy is replaced
            /// only when the call returns Error_None, so a failure leaves mClassFilter unchanged.
            /// </summary>
            public GM_Error_t32 SetClassEnabled(GM_LidarClass_t8 aClass, Boolean aEnable)
            {
                IntPtr classFilterPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(mClassFilter));
                Marshal.StructureToPtr(mClassFilter, classFilterPtr, false);
                GM_Error_t32 err = GM_DLLImports.GM_LidarClassFilter_SetClassEnabled(classFilterPtr, aClass, Convert.ToByte(aEnable));
                if (err == GM_Error_t32.Error_None)
                {
                    mClassFilter = (GM_LidarClassFilter_t)Marshal.PtrToStructure(classFilterPtr, typeof(GM_LidarClassFilter_t));
                }
                Marshal.FreeCoTaskMem(classFilterPtr);
                return err;
            }
        }

        /// <summary>
        /// Field order and widths must match the native struct exactly. Byte fields carry Booleans
        /// as 0 or 1, and each IntPtr is paired with its following count.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        internal struct GM_LidarQueryFilter_um
        {
            public UInt32 umSize;
            public GM_LidarClassFilter_um umClassFilter;
            public UInt32 umColorDist;
            public IntPtr umColorsToKeep;
            public UInt32 umColorsToKeepCount;
            public GM_LidarFilterFlags_t32 umFilterFlags;
            public Single umElevMaxValidM;
            public Single umElevMinValidM;
            public Single umHeightMaxValidM;
            public Single umHeightMinValidM;
            public UInt16 umIntensityMin;
            public UInt16 umIntensityMax;
            public byte umKeepFirstRetIfNoDelta;
            public Single umNdviMaxValid;
            public Single umNdviMinValid;
            public byte umNdviRangeValid;
            public Single umNdwiMaxValid;
            public Single umNdwiMinValid;
            public byte umNdwiRangeValid;
            public IntPtr umPointSourceIdList;
            public UInt32 umPointSourceIdListCount;
            public byte umReturnHeightMaxAngle;
            public Single umReturnHeightMaxValidM;
            public Single umReturnHeightMinValidM;
            public UInt32 umReturnHeightMinKeepAllReturnCount;
            public UInt32 umReturnMask;
            public double umScanAngleMax;
            public double umScanAngleMin;
            public byte umScanAngleValid;
            public float umDensityMax;
            public float umDensityMin;
            public byte umDensityRangeValid;
            public byte umInvert;
            public IntPtr umSegmentIdList;
            public UInt32 umSegmentIdCount;
        }

        /// <summary>
        /// Values 22 to 39 and 46 to 254 have no name, but they still fit in the byte and have
        /// their own bit in the class filter.
        /// </summary>
        public enum GM_LidarClass_t8 : byte
        {
            LidarClass_NeverClassified = 0,
            LidarClass_Unclassified,
            LidarClass_Ground,
            LidarClass_LowVeg,
            LidarClass_MedVeg,
            LidarClass_HighVeg,
            LidarClass_Building,
            LidarClass_LowPoint,
            LidarClass_ModelKeyPoint,
            LidarClass_Water,
            LidarClass_Railroad,
            LidarClass_Road,
            LidarClass_Overlap,
            LidarClass_WireGuard,
            LidarClass_WireConductor,
            LidarClass_TransmissionTower,
            LidarClass_WireStructureConnector,
            LidarClass_Bridge,
            LidarClass_HighNoise,
            LidarClass_OverheadStructure,
            LidarClass_IgnoredGround,
            LidarClass_Snow, 
            LidarClass_BathyPoint = 40,
            LidarClass_WaterSurface,
            LidarClass_DerivedWaterSurface,
            LidarClass_SubmergedObject,
            LidarClass_IhoS57Object,
            LidarClass_NoBottomFoundBathyPoint,
            LidarClass_MaxValid = 255,
        };

        /// <summary>
        /// These are bit flags, so groups can be combined with OR into a mask.
        /// </summary>
        public enum GM_LidarClassGroup_t16 : ushort
        {
            GM_LidarGroup_Surface = 1 << 0,
            GM_LidarGroup_OffSurface = 1 << 1,
            GM_LidarGroup_Noise = 1 << 2,
            GM_LidarGroup_Powerline = 1 << 3,
            GM_LidarGroup_Structure = 1 << 4,
            GM_LidarGroup_Vegetation = 1 << 5,
            GM_LidarGroup_Bathy = 1 << 6,
            GM_LidarGroup_Unclassified = 1 << 7,
        };

        /// <summary>
        /// umName is marshalled as an ANSI C string, and umColor holds the colour packed as ABGR.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        internal struct GM_LidarClassInfo_um
        {
            public GM_LidarClass_t8 umClass;
            public GM_LidarClassGroup_t16 umClassGroup;
            [MarshalAs(UnmanagedType.LPStr)]
            public string umName;
            public uint umColor; // ABGR
        }

        public class GM_LidarClassInfo_t
        {
            public GM_LidarClass_t8 mClass;
            public GM_LidarClassGroup_t16 mClassGroup;
            public string mName;
            public Color mColor;

            internal GM_LidarClassInfo_t(GM_LidarClassInfo_um umLidarClassInfo)
            {
                mClass = umLidarClassInfo.umClass;
                mClassGroup = umLidarClassInfo.umClassGroup;
                mName = umLidarClassInfo.umName;
                mColor = GM_Utility.AbgrToColor(umLidarClassInfo.umColor);
            }
            public GM_LidarClassInfo_t()
            {
                mClass = GM_LidarClass_t8.LidarClass_NeverClassified;
                mClassGroup = 0;
                mName = "";
                mColor = Color.FromArgb(0);
            }
            public GM_LidarClassInfo_t(GM_LidarClass_t8 aClass,
                GM_LidarClassGroup_t16 aClassGroup,
                string aName, Color aColor)
            {
                mClass = aClass;
                mClassGroup = aClassGroup;
                mName = aName;
                mColor = aColor;
            }

            internal GM_LidarClassInfo_um ToUMLidarClassInfo()
            {
                GM_LidarClassInfo_um umClass = new GM_LidarClassInfo_um();

                umClass.umClass = mClass;
                umClass.umClassGroup = mClassGroup;
                umClass.umName = mName;
                umClass.umColor = GM_Utility.ColorToAbgr(mColor, true);

                return umClass;
            }

            /// <summary>
            /// The native buffer allocated here is freed once the native call has returned.
            /// </summary>
            public static GM_Error_t32 SetLidarClassFilter(GM_LidarClassFilter_t aClassFilter)
            {
                GM_LidarClassFilter_um umClassFilter = aClassFilter.ToUMLidarClassFilter();
                IntPtr classFilterPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(umClassFilter));
                Marshal.StructureToPtr(umClassFilter, classFilterPtr, false);

                GM_Error_t32 err = GM_DLLImports.GM_SetLidarClassFilter(classFilterPtr);
                Marshal.FreeCoTaskMem(classFilterPtr);
                return err;
            }

            /// <summary>Get the lidar class filter</summary>
            /// <param name="aClassFilter">the class filter</param>
            public static GM_Error_t32 GetLidarClassFilter(GM_LidarClassFilter_t aClassFilter)
            {
                GM_LidarClassFilter_um umClassFilter = aClassFilter.ToUMLidarClassFilter();
                IntPtr classFilterPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(umClassFilter));
                Marshal.StructureToPtr(umClassFilter, classFilterPtr, false);

                GM_Error_t32 err = GM_DLLImports.GM_GetLidarClassFilter(classFilterPtr);
                Marshal.PtrToStructure(classFilterPtr, aClassFilter);
                Marshal.FreeCoTaskMem(classFilterPtr);
                return err;
            }

            /// <summary>Set the customized color, name, and classgroup for the specified
            /// lidar class</summary>
            /// <param name="aLidarClass">the lidar class to customize</param>
            /// <param name="aClassInfo">a pointer to the class information to set for the
            /// class, or NULL to just clear any customizations made previously</param>
            public static GM_Error_t32 SetLidarClassInfo(GM_LidarClass_t8 aLidarClass,
                GM_LidarClassInfo_t aClassInfo)
            {
                IntPtr classInfoPtr = IntPtr.Zero;
                // A null aClassInfo is passed as a null pointer. The doc comment above says this
                // clears any earlier customisation.
                if (aClassInfo != null)
                {
                    GM_LidarClassInfo_um umClassInfo = aClassInfo.ToUMLidarClassInfo();
                    classInfoPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_LidarClassInfo_um)));
                    Marshal.StructureToPtr(umClassInfo, classInfoPtr, false);
                }

                GM_Error_t32 err = GM_DLLImports.GM_SetLidarClassInfo(aLidarClass, classInfoPtr);

                if (aClassInfo != null)
                {
                    // The name's native copy goes with the block.
                    Marshal.DestroyStructure(classInfoPtr, typeof(GM_LidarClassInfo_um));
                    Marshal.FreeCoTaskMem(classInfoPtr);
                }

                return err;
            }

            /// <summary>Get the current color, name, and classgroup for the specified class</summary>
            /// <param name="aLidarClass">the lidar class to get information for</param>
            /// <param name="aClassInfo">a pointer to an object that will receive the class information</param>
            /// <param name="aGetDefault">true to get the default class information, false for the current class information</param>
            /// <returns>GM_Error_t32.Error_None if the operation was successful</returns>
            public static GM_Error_t32 GetLidarClassInfo(GM_LidarClass_t8 aLidarClass,
                out GM_LidarClassInfo_t aClassInfo, Boolean aGetDefault)
            {
                // The buffer is allocated before the call and freed whatever error the call
                // returns; it is converted only when the call filled it.
                IntPtr classInfoPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_LidarClassInfo_um)));
                GM_Error_t32 err = GM_DLLImports.GM_GetLidarClassInfo(aLidarClass, classInfoPtr, Convert.ToByte(aGetDefault));
                aClassInfo = null;
                if (classInfoPtr != IntPtr.Zero)
                {
                    if (err == GM_Error_t32.Error_None)
                    {
                        GM_LidarClassInfo_um umClassInfo = (GM_LidarClassInfo_um)Marshal.PtrToStructure(classInfoPtr, typeof(GM_LidarClassInfo_um));
                        aClassInfo = new GM_LidarClassInfo_t(umClassInfo);
                    }
                    Marshal.FreeCoTaskMem(classInfoPtr);
                }

                return err;
            }
        };

        public enum GM_LidarColorizeFields_t8 : byte
        {
            LidarColorize_RGB = 0,
            LidarColorize_RGBI,
            LidarColorize_Inten,
            LidarColorize_NumFields		/*!< Sentinel value used to know the number of valid enumeration values. */
        };

        public enum GM_LidarColorizeFlags_t8 : byte
        {
            LidarColorize_OverwriteExisting = 1,
            LidarColorize_Keep8BitValues = 0x2,
            LidarColorize_HideProgress = 0x4,
            LidarColorize_UseAdjustedColors = 0x8,
            LidarColorize_DefaultFlags = LidarColorize_OverwriteExisting
        }

        public enum GM_LidarColorizeIntensity_t8 : byte
        {
            LidarColorizeInten_Gray = 0,
            LidarColorizeInten_Red,
            LidarColorizeInten_Green,
            LidarColorizeInten_Blue,
            LidarColorizeInten_NumTypes,	/*!< Sentinel value used to know the number of valid enumeration values. */
            LidarColorizeInten_Default = LidarColorizeInten_Gray
        }

        public enum GM_LidarAttr_t8 : byte
        {
            LidarAttr_ReturnNo = 0,     //!< Return number
            LidarAttr_Intensity,        //!< Intensity
            LidarAttr_Class,            //!< Class
            LidarAttr_ScanAngle,        //!< Scan angle
            LidarAttr_UserData,         //!< Use-data
            LidarAttr_PointSource,      //!< Point source
            LidarAttr_NumTypes          //!< End-of-type indicator
        };

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct GM_LidarAttrInfo_t
        {
            public Int64 mMinVal;
            public Int64 mMaxVal;
        };

        public enum GM_LidarClassifyTypes_t32 : UInt32
        {
            Classify_None = 0,                                //!< No classification selected
            Classify_Ground = (1 << 0),                       //!< Classify points as ground
            Classify_Buildings = (1 << 1),                       //!< Classify points as buildings
            Classify_HighVeg = (1 << 2),                       //!< Classify points as high vegetation
            Classify_Powerline = (1 << 3),                       //!< Classify points as powerlines/utility towers
            Classify_HighNoise = (1 << 4),                       //!< Classify points as high noise (i.e. in the air above the scene)
            Classify_LowNoise = (1 << 5),                       //!< Classify points as low noise (i.e. outliers)
            Classify_Pole = (1 << 6),                       //!< Classify points as poles/traffic signs
            /// <summary>
            /// Noise is the combination of HighNoise and LowNoise, that is bits 4 and 5.
            /// </summary>
            Classify_Noise = (1 << 4) | (1 << 5),                       //!< Classify points as noise/outlier of any type
            /// <summary>
            /// NonGround is the combination of buildings, high vegetation, powerline and pole, that
            /// is bits 1, 2, 3 and 6.
            /// </summary>
            Classify_NonGround =
                (1 << 1) |                       //!< Classify points as buildings
                (1 << 2) |                       //!< Classify points as high vegetation
                (1 << 3) |                       //!< Classify points as powerlines/utility towers
                (1 << 6),                        //!< Classify points as poles/traffic signs
            Classify_NonGroundDialog =
                (1 << 1) |                       //!< Classify points as buildings
                (1 << 2),                       //!< Classify points as high vegetation
            Classify_PoleDialog =
                (1 << 3) |                      //!< Classify points as powerlines/utility towers
                (1 << 6)                        //!< Classify points as poles/traffic signs
        };

        public enum GM_ClassifyGroundFlags_t32 : UInt32
        {
            ClassifyGround_ResetGroundPoints = 1 << 0,	//!< If set, then any points that were previously classified as ground are reset to never classified
                                                        //!  before trying to classify points as ground.
            ClassifyGround_KeepNonGroundPoints = 1 << 1,//!< If set, then only points that are never classified are classified as ground.  Without this
                                                        //!  flag, previously classified points are also examined for ground classification and may be reclassified
                                                        //!  if the new classification is a different class.
            ClassifyGround_CreateDebugLayers = 1 << 2,  //!< For debugging only -- if set, then layers are created that show the results of each step of the classification process.
            ClassifyGround_RemoveNearNonGround = 1 << 3,//!< If set, then remove any points that are previously classified as ground/water that are within 2 meters of any other non ground classified points.
            ClassifyGround_HideProgress = 1 << 4        //!< If set, then progress of the classification will not be shown
        };
        
        public enum GM_ClassifyNoiseFlags_t32 : UInt32
        {
            ClassifyNoise_UnclassifiedOnly = 1 << 0,        //!< If set, then only points that are unclassified are classified as noise.  If not set, then all points, even previously classified points may be reclassified as noise.
            ClassifyNoise_NoHighNoise = 1 << 1,             //!< If set, then high noise points will not be classified.
            ClassifyNoise_NoLowNoise = 1 << 2,              //!< If set, then low noise points will not be classified.
            ClassifyNoise_CreateDebugLayers = 1 << 3,       //!< For debugging only -- if set, then point layers are created that contain the results of the noise removal process.
            ClassifyNoise_ChangeClass = 1 << 4,             //!< If set, then the points classified as noise will have their class changed to LidarClass_HighNoise or LidarClass_LowNoise.
            ClassifyNoise_MarkWithheld = 1 << 5,            //!< If set, then the points classified as noise will have their withheld flag set, which means they will be excluded from future use.
            ClassifyNoise_MarkDeleted = 1 << 6,             //!< If set, then the points classified as noise will have their delete flag set.
            ClassifyNoise_ResetNoisePoints = 1 << 7,        //!< If set, then points that are already classified as high or low noise (or withheld), will be reclassified (i.e. the class will be compared with the intended class).
            ClassifyNoise_CheckHeightRange = 1 << 8,        //!< If set, then the height of points within the datatset will be first examined and a confidence range will be computed.  Only points within that actually height confidence range will be classified as high/low noise.  This helps to avoid misclassifying flat landscapes as "noise" when rooftops and treetops are within the height confidence range.
            ClassifyNoise_HideProgress = 1 << 9,            //!< If set, then progress will not be shown for the noise removal process.

            ClassifyNoise_Defaults = ClassifyNoise_ChangeClass
        };
        public enum GM_ClassifyNonGroundFlags_t32 : UInt32
        {
            Classify_ResetPoints = (1 << 0),	//!< If set, then any points that were previously classified are reset to never classified
                                                        //!  before trying to classify points in each grid cell.
            Classify_CreateDebugLayers = (1 << 1),//!< For debugging only -- if set, then point layers are created that contain the results of the random sample consensus and the best section of the line having height errors less than 0.5meters.
            Classify_SinglePassBestFit = (1 << 2),  //!< If set, then the iterative RANSAC line fit is disabled and only a single step trying to find the optimal line to fit to the ground.  Otherwise the process will be performed 3 times.
            Classify_IgnoreNDVI = (1 << 3),         //!< If set, then points will not be omitted because of their NDVI color
            Classify_IgnoreNDWI = (1 << 4),         //!< If set, then points will not be omitted because of their NDWI color
            Classify_HideProgress = (1 << 5)        //!< If set, then progress of the classification will not be shown
        };

        public enum GM_GeoRegistrationOrderFlags_t8 : byte
        {
            GeoRegistration_GCPsBeforeSfM = (1 << 0),	//!< If set, ground control points are loaded *before* running the structure from motion process.
            GeoRegistration_NoExifIfGCPs = (1 << 1),    //!< If set, then exif information is not even loaded if ground control points are first successfully loaded.
            GeoRegistration_GCPsBeforeExif = (1 << 2),  //!< If set, then ground control points are applied before exif information, which means that exif information will not be imported or respected if the project is georegistered with ground control points.
            GeoRegistration_UseRobustReg = (1 << 3),    //!< If set, then then a robust method of finding the target GCP positions will be used, which requires that the input points be within approximately 20% of their true target positions in the output image.  By default, the points will be detected using a much more accurate technique that requires that they be within 2% of their expected position, but might fail if you misentered the dataset rotation in the ground control point file.
            GeoRegistration_DefaultFlags = 0
        };

        public enum GM_CameraModel_t8 : byte
        {
            CameraModel_Pinhole = 1,
            CameraModel_PinholeRadial1 = 2,
            CameraModel_PinholeRadial3 = 3,
            CameraModel_PinholeBrown2 = 4,
            CameraModel_PinholeSimpleFisheye = 5,
            /// <summary>
            /// Value 6 has no model of its own, and Default takes the same value as PinholeRadial3.
            /// </summary>
            CameraModel_FirstGap = 6,
            CameraModel_Spherical = 7,
            CameraModel_Default = 3,
            CameraModel_Unknown = 0
        };
    };

    namespace Lidar
    {
        public class GM_LidarFilter_t
        {
            /// <summary>
            /// The native side writes into the caller's filter.
            /// </summary>
            public static GM_Error_t32 LidarClassFilter_EnableGroups(GM_LidarClassFilter_t aClassFilter, GM_LidarClassGroup_t16 aGroupMask, Boolean aMatchAny)
            {
                return GM_DLLImports.GM_LidarClassFilter_EnableGroups(aClassFilter, aGroupMask, aMatchAny);
            }

            /// <summary>On return, all classes are disabled, or all are enabled, depending on aEnableAll.</summary>
            /// <param name="aClassFilter">the class filter to manipulate</param>
            /// <param name="aEnableAll">true to enable all classes by default, false to disable all classes by default</param>
            /// <returns>GM_Error_t32.Error_None if the operation was successful</returns>
            public static GM_Error_t32 LidarClassFilter_Init(GM_LidarClassFilter_t aClassFilter, Boolean aEnableAll)
            {
                return GM_DLLImports.GM_LidarClassFilter_Init(aClassFilter, aEnableAll);
            }

            public static Boolean LidarClassFilter_IsClassEnabled(GM_LidarClassFilter_t aClassFilter, GM_LidarClass_t8 aClass)
            {
                // The native buffer is freed straight after the query, and nothing is copied back.
                IntPtr classFilterPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(aClassFilter));
                Marshal.StructureToPtr(aClassFilter, classFilterPtr, false);
                byte enabled = GM_DLLImports.GM_LidarClassFilter_IsClassEnabled(classFilterPtr, aClass);
                Marshal.FreeCoTaskMem(classFilterPtr);
                return Convert.ToBoolean(enabled);
            }
            public static GM_Error_t32 LidarClassFilter_SetClassEnabled(GM_LidarClassFilter_t aClassFilter, GM_LidarClass_t8 aClass,
            Boolean aEnable)
            {
                IntPtr classFilterPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(aClassFilter));
                Marshal.StructureToPtr(aClassFilter, classFilterPtr, false);
                GM_Error_t32 err = GM_DLLImports.GM_LidarClassFilter_SetClassEnabled(classFilterPtr, aClass, Convert.ToByte(aEnable));
                if (err == GM_Error_t32.Error_None)
                {
                    Marshal.PtrToStructure(classFilterPtr, aClassFilter);
                }
                Marshal.FreeCoTaskMem(classFilterPtr);
                return err;
            }

        };
    };
}
