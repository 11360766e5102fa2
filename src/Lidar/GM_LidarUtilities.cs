using System;
using System.Runtime.InteropServices;
using GlobalMapper;
using GlobalMapper.Types;
using System.Diagnostics.CodeAnalysis;

namespace GlobalMapper.Lidar
{
    /// <summary>
    /// This structure contains parameters and variables used in the LiDAR thinning process.
    /// </summary>
    public struct GM_LidarSpatialThinSetup_t
    {
        /// <summary>
        /// A description for the output layer that will be the thinned version of mLayer.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string mLayerDesc;
        /// <summary>
        /// If mThinAlg is GM_SpatialThinAlg_t::ThinAlg_3D, this is the approximate percentile,
        /// in distance, of points included from the point at the spatial origin.
        /// This value can be from 0 to 100.
        /// </summary>
        public UInt32 mMedianPercentile;
        /// <summary>
        /// The number of points to keep in each grid cell, see also mResMult.
        /// </summary>
        public UInt32 mNthCount;
        /// <summary>
        /// If mThinAlg is GM_SpatialThinAlg_t8::ThinAlg_3D or GM_SpatialThinAlg_t8::ThinAlg_10Pct
        /// these structures specify the number of Nth (mResMult) or 10% (mNthCount) input points per grid cell of mResMult
        /// resolution based on the input Layers specified resolution.
        /// </summary>
        public double mResMult;
        /// <summary>
        /// When keeping Nth or 10% of points, areas outside horizontal distance to mResMult 
        /// known to contain points will be sampled at mElevResMult height above the local ground/surface level.
        /// </summary>
        public float mElevResMult;
        /// <summary>
        /// GM_SpatialThinAlg_t8::ThinAlg_Single, otherwise only 1st or Only returns are kept (if this flag is false).
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool mKeepAllReturns;
        /// <summary>
        /// Whether to create a new in memory version of the layer, or modify 
        /// mLayer directly.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool mCreateNewCloud;
        /// <summary>
        /// The thinning algorithm to use.
        /// </summary>
        public GM_SpatialThinAlg_t8 mThinAlg;
        /// <summary>
        /// Whether to show a progress dialog. Defaults to false.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool mHideProgress;

        /// <summary>
        /// When the command is complete, the output thinned point cloud layer handle 
        /// if mCreateNewCloud is true.
        /// </summary>
        public GM_Layer_t mThinnedLayer;
        /// <summary>
        /// When the command is complete, the mDeletedCount contains the number 
        /// of points deleted by the LiDAR thinning process.
        /// </summary>
        public UInt64 mDeletedCount;

        /// <summary>
        /// Main constructor for a GM_LidarSpatialThinSetup_t structure, 
        /// aLayerDesc.
        /// </summary>
        public GM_LidarSpatialThinSetup_t(string aLayerDesc = null) {
            // By default thinning writes to a new in-memory layer and leaves the source layer as
            // it is.
            mCreateNewCloud = true;
            mDeletedCount = 0;
            mElevResMult = 0;
            mKeepAllReturns = false;
            mLayerDesc = aLayerDesc;
            // 50 is the middle of the 0 to 100 percentile range and is only used by the 3D
            // thinning algorithm.
            mMedianPercentile = 50;
            // The grid cell is 3 times the input layer's resolution.
            mResMult = 3;
            mNthCount = 0;
            mThinAlg = GM_SpatialThinAlg_t8.ThinAlg_3D;
            mHideProgress = false;
            mThinnedLayer = null;
        }

        /// <summary>
        /// The thinned layer is an output, so no handle is sent in.
        /// </summary>
        internal GM_LidarSpatialThinSetup_um ToUMThinSetup()
        {
            GM_LidarSpatialThinSetup_um umSetup = new GM_LidarSpatialThinSetup_um();
            umSetup.umLayerDesc = mLayerDesc;
            umSetup.umMedianPercentile = mMedianPercentile;
            umSetup.umNthCount = mNthCount;
            umSetup.umResMult = mResMult;
            umSetup.umElevResMult = mElevResMult;
            umSetup.umKeepAllReturns = mKeepAllReturns;
            umSetup.umCreateNewCloud = mCreateNewCloud;
            umSetup.umThinAlg = mThinAlg;
            umSetup.umHideProgress = mHideProgress;
            return umSetup;
        }
    }

    /// <summary>
    /// Native form of GM_LidarSpatialThinSetup_t, with the thinned layer as a handle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct GM_LidarSpatialThinSetup_um
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string umLayerDesc;
        public UInt32 umMedianPercentile;
        public UInt32 umNthCount;
        public double umResMult;
        public float umElevResMult;
        [MarshalAs(UnmanagedType.U1)]
        public bool umKeepAllReturns;
        [MarshalAs(UnmanagedType.U1)]
        public bool umCreateNewCloud;
        public GM_SpatialThinAlg_t8 umThinAlg;
        [MarshalAs(UnmanagedType.U1)]
        public bool umHideProgress;
        public IntPtr umThinnedLayer;
        public UInt64 umDeletedCount;
    }

    /// <summary>
    /// This structure contains LiDAR comparison setup parameters.
    /// </summary>
    public struct GM_LidarCompareSetup_t
    {
        /// <summary>
        /// flags to affect lidar comparison.
        /// </summary>
        public GM_LidarCompareFlags_t32 mFlags;
        /// <summary>
        /// Specifies the bounding box within which points will be compared.  Separate from the individual layer's 
        /// bounding boxes. If NULL then the full region is used.
        /// </summary>
        public GM_Rectangle_t mBoundsGlobal;
        /// <summary>
        /// maximum distance between points to compare, as number of horizontal resolution steps away.
        /// </summary>
        public Single mMaxDistResMult;
        /// <summary>
        /// minimum number of new points that must fall within the specified distance from the layer to compare
        /// </summary>
        public UInt32 mMinNearbyNewCount;
        /// <summary>
        /// optional new description to set on new point cloud layers created for changes.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string mNewLayerDesc;
        /// <summary>
        /// optional GM_LidarQuery_t containing points to compare.  If not NULL this is used instead of layer.
        /// </summary>
        public GM_LidarQuery_t mQueryNewComparePoints;
        /// <summary>
        /// optional GM_LidarQuery_t containing points to compare agains.  If not NULL this is used instead of layer.
        /// </summary>
        public GM_LidarQuery_t mQueryNewCompareToPoints;
        /// <summary>
        /// contains the new point cloud layer for change detection points that could be compared to the other layer.
        /// Not set if mFlags does not contain GM_LidarCompareFlags_t::LidarCompare_CreateNewLayers.
        /// </summary>
        public GM_Layer_t mNewComparePointsLayer;
        /// <summary>
        /// contains the new point cloud layer for change detection points that could not be compared to the other layer.
        /// Not set if mFlags does not contain GM_LidarCompareFlags_t::LidarCompare_CreateNewLayers.
        /// </summary>
        public GM_Layer_t mNewCompareToPointsLayer;

        /// <summary>
        /// Main constructor for a GM_LidarCompareSetup_t structure, 
        /// aFlags.
        /// </summary>
        public GM_LidarCompareSetup_t(GM_LidarCompareFlags_t32 aFlags = GM_LidarCompareFlags_t32.LidarCompare_CreateNewLayers) {
            // Points are searched up to 5 horizontal resolution steps away, and one nearby new
            // point is enough for a match.
            mFlags = aFlags;
            mMaxDistResMult = 5.0f;
            mMinNearbyNewCount = 1;
            mNewLayerDesc = null;
            mQueryNewComparePoints = null;
            mQueryNewCompareToPoints = null;
            mNewComparePointsLayer = null;
            mNewCompareToPointsLayer = null;
            // A null bounds box means the whole region is compared.
            mBoundsGlobal = null;
        }

        /// <summary>
        /// The bounds go in a CoTaskMem block that FromUMCompareSetup frees; the new layers are
        /// outputs, so no handles are sent in.
        /// </summary>
        internal GM_LidarCompareSetup_um ToUMCompareSetup()
        {
            GM_LidarCompareSetup_um umSetup = new GM_LidarCompareSetup_um();
            umSetup.umFlags = mFlags;
            if (mBoundsGlobal != null)
            {
                umSetup.umBoundsGlobal = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(mBoundsGlobal.ToUMRectangle(), umSetup.umBoundsGlobal, false);
            }
            umSetup.umMaxDistResMult = mMaxDistResMult;
            umSetup.umMinNearbyNewCount = mMinNearbyNewCount;
            umSetup.umNewLayerDesc = mNewLayerDesc;
            umSetup.umQueryNewComparePoints = mQueryNewComparePoints != null ? mQueryNewComparePoints.Handle : IntPtr.Zero;
            umSetup.umQueryNewCompareToPoints = mQueryNewCompareToPoints != null ? mQueryNewCompareToPoints.Handle : IntPtr.Zero;
            return umSetup;
        }

        /// <summary>
        /// Takes the layers the native side made and frees the bounds block.
        /// </summary>
        internal void FromUMCompareSetup(GM_LidarCompareSetup_um umSetup)
        {
            Marshal.FreeCoTaskMem(umSetup.umBoundsGlobal);
            if (umSetup.umNewComparePointsLayer != IntPtr.Zero)
                mNewComparePointsLayer = new GM_Layer_t(umSetup.umNewComparePointsLayer, true);
            if (umSetup.umNewCompareToPointsLayer != IntPtr.Zero)
                mNewCompareToPointsLayer = new GM_Layer_t(umSetup.umNewCompareToPointsLayer, true);
        }
    }

    /// <summary>
    /// Native form of GM_LidarCompareSetup_t: the bounds by pointer (NULL for the full region),
    /// queries and layers by handle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct GM_LidarCompareSetup_um
    {
        public GM_LidarCompareFlags_t32 umFlags;
        public IntPtr umBoundsGlobal;
        public Single umMaxDistResMult;
        public UInt32 umMinNearbyNewCount;
        [MarshalAs(UnmanagedType.LPStr)]
        public string umNewLayerDesc;
        public IntPtr umQueryNewComparePoints;
        public IntPtr umQueryNewCompareToPoints;
        public IntPtr umNewComparePointsLayer;
        public IntPtr umNewCompareToPointsLayer;
    }

    /// <summary>
    /// This structure contains parameters and variables used in the 
    /// LiDAR colorization process.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class GM_LidarColorizeSetup_t
    {
        /// <summary>
        /// Specifies what LiDAR colorization fields to perform
        /// </summary>
        public GM_LidarColorizeFields_t8 mFields;
        /// <summary>
        /// Specifies what LiDAR colorization options to perform.
        /// </summary>
        public GM_LidarColorizeFlags_t8 mFlags;
        /// <summary>
        /// Specifies what LiDAR colorization intensity method to use.
        /// </summary>
        public GM_LidarColorizeIntensity_t8 mIntensityMethod;
        /// <summary>
        /// When the command is complete, the mNumModifiedPoints contains the number 
        /// of points modified by the LiDAR colorization process.
        /// </summary>
        public UInt64 mNumModifiedPoints;

        /// <summary>
        /// Main constructor for a GM_LidarColorizeSetup_t structure.
        /// </summary>
        public GM_LidarColorizeSetup_t(GM_LidarColorizeFields_t8 mFields = 
                                GM_LidarColorizeFields_t8.LidarColorize_RGB,
                                GM_LidarColorizeFlags_t8 mFlags = 
                                GM_LidarColorizeFlags_t8.LidarColorize_OverwriteExisting,
                                GM_LidarColorizeIntensity_t8 mIntensityMethod = 
                                GM_LidarColorizeIntensity_t8.LidarColorizeInten_Gray,
                                UInt64 mNumModifiedPoints=0) {
            this.mFields = mFields;
            this.mFlags = mFlags;
            this.mIntensityMethod = mIntensityMethod;
            this.mNumModifiedPoints = mNumModifiedPoints;
        }
    }

    /// <summary>
    /// This structure contains parameters and variables used in the 
    /// Swath Separation image generation process.
    /// </summary>
    public class GM_SwathSeparationImageSetup_t
    {
        /// <summary>
        /// Flags affecting the swath separation image generation.
        /// </summary>
        private GM_SwathSeparationImageFlags_t32 mFlags;
        /// <summary>
        /// The point cloud layers to use.
        /// </summary>
        private GM_LayerList_t mPointCloudLayerList;
        /// <summary>
        /// The number of layers in mPointCloudLayerList.
        /// </summary>
        private UInt32 mPointCloudLayerListCount;
        /// <summary>
        /// The bounds of the image to generate.
        /// </summary>
        private GM_Rectangle_t mBounds;
        /// <summary>
        /// The classes of points to use.
        /// </summary>
        private GM_LidarClassFilter_t mClassFilter;

        /// <summary>
        /// The returns of points to use.
        /// </summary>
        private GM_LidarReturnMask_t32 mReturnMask;
        /// <summary>
        /// The gridding algorithm to use.
        /// </summary>
        private GM_GridAlg_t8 mGridAlg;
        /// <summary>
        /// The grid bin size multiple.
        /// </summary>
        private double mGridBinMult;
        /// <summary>
        /// the GSL script to color the image.
        /// </summary>
        private string mShaderName;

        /// <summary>
        /// Main constructor for a GM_SwathSeparationImageSetup_t structure.
        /// </summary>
        public GM_SwathSeparationImageSetup_t()
        {
            // The default is last returns only, TIN gridding at twice the bin size, and an empty
            // shader name.
            mFlags = GM_SwathSeparationImageFlags_t32.SSI_DefaultFlags;
            mPointCloudLayerList = null;
            mPointCloudLayerListCount = 0;
            mBounds = null;
            mReturnMask = GM_LidarReturnMask_t32.LIDAR_RETURN_MASK_LAST;
            mGridAlg = GM_GridAlg_t8.GridAlg_TIN;
            mGridBinMult = 2.0;
            mShaderName = "";
    
            // The class filter starts with every class enabled, and then low-point and high-noise
            // points are excluded.
            mClassFilter = new GM_LidarClassFilter_t();
            GM_LidarFilter_t.LidarClassFilter_Init(mClassFilter, true);

            GM_LidarFilter_t.LidarClassFilter_SetClassEnabled(mClassFilter, 
                GM_LidarClass_t8.LidarClass_LowPoint, false);

            GM_LidarFilter_t.LidarClassFilter_SetClassEnabled(mClassFilter, 
                GM_LidarClass_t8.LidarClass_HighNoise, false);
        }
        /// <summary>
        /// This copies each field from the unmanaged form of the struct and assigns the references
        /// as they are, without copying the objects behind them.
        /// </summary>
        internal GM_SwathSeparationImageSetup_t(GM_SwathSeparationImageSetup_um umSwathSepImgSetup)
        {
            mFlags = umSwathSepImgSetup.umFlags;
            mPointCloudLayerList = null;
            for (int i = 0; umSwathSepImgSetup.umPointCloudLayerList != IntPtr.Zero && i < umSwathSepImgSetup.umPointCloudLayerListCount; i++)
            {
                mPointCloudLayerList = mPointCloudLayerList ?? new GM_LayerList_t();
                mPointCloudLayerList.Add(new GM_Layer_t(Marshal.ReadIntPtr(umSwathSepImgSetup.umPointCloudLayerList, i * IntPtr.Size), false));
            }
            mPointCloudLayerListCount = umSwathSepImgSetup.umPointCloudLayerListCount;
            mBounds = null;
            if (umSwathSepImgSetup.umBounds != IntPtr.Zero)
                mBounds = new GM_Rectangle_t((GM_Rectangle_um)Marshal.PtrToStructure(umSwathSepImgSetup.umBounds, typeof(GM_Rectangle_um)));
            mClassFilter = umSwathSepImgSetup.umClassFilter;
            mReturnMask = umSwathSepImgSetup.umReturnMask;
            mGridAlg = umSwathSepImgSetup.umGridAlg;
            mGridBinMult = umSwathSepImgSetup.umGridBinMult;
            mShaderName = umSwathSepImgSetup.umShaderName;
        }

        /// <summary>
        /// This is the reverse of the internal constructor and must map the same set of fields.
        /// The layer handles and the bounds go in CoTaskMem blocks that the caller frees.
        /// </summary>
        internal GM_SwathSeparationImageSetup_um ToUMSwathSeparationImageSetup()
        {
            GM_SwathSeparationImageSetup_um umSwathSepImgSetup = new GM_SwathSeparationImageSetup_um();

            umSwathSepImgSetup.umFlags = this.mFlags;
            if (this.mPointCloudLayerList != null)
            {
                umSwathSepImgSetup.umPointCloudLayerList = Marshal.AllocCoTaskMem(IntPtr.Size * this.mPointCloudLayerList.Count);
                for (int i = 0; i < this.mPointCloudLayerList.Count; i++)
                    Marshal.WriteIntPtr(umSwathSepImgSetup.umPointCloudLayerList, i * IntPtr.Size, this.mPointCloudLayerList[i].Handle);
            }
            umSwathSepImgSetup.umPointCloudLayerListCount = this.mPointCloudLayerListCount;
            if (this.mBounds != null)
            {
                umSwathSepImgSetup.umBounds = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(this.mBounds.ToUMRectangle(), umSwathSepImgSetup.umBounds, false);
            }
            umSwathSepImgSetup.umClassFilter = this.mClassFilter;
            umSwathSepImgSetup.umReturnMask = this.mReturnMask;
            umSwathSepImgSetup.umGridAlg = this.mGridAlg;
            umSwathSepImgSetup.umGridBinMult = this.mGridBinMult;
            umSwathSepImgSetup.umShaderName = this.mShaderName;

            return umSwathSepImgSetup;
        }

    }

    /// <summary>
    /// This class supports LIDAR feature extraction.
    /// </summary>
    public class GM_LidarUtil_t
    {
        /// <summary>
        /// Creates a new image layer that describes the amount of mixing between different coherent data 
        /// collections, known as swathes.  This can be used to view collects with different flight lines, 
        /// times, sensors, sensor settings, etc and to determine if a merged terrain can be generated.
        /// </summary>
        /// <param name="aOutputImageFilename">The path and filename of the image to generate</param>
        /// <param name="aSetup">The settings for this command.  If NULL then the default settings for settings are used.</param>
        /// <param name="aOutputLayer">The output image layer when the command completes.  
        /// The caller must call GMAP_WaitForCurrentCommand before accessing this structure.</param>
        /// <param name="aReserved">Reserved for future use</param>
        /// <returns>GM_Error_t32 (if not Error_None then an error occurred).</returns>
        public static GM_Error_t32 CreateSwathSeparationImage(String aOutputImageFilename,
                                                              GM_SwathSeparationImageSetup_t aSetup,
                                                              ref GM_Layer_t aOutputLayer,
                                                              IntPtr aReserved = default (IntPtr))
        {
            // A null setup is replaced with the defaults, so aSetup is never null after this
            // point.
            if (aSetup == null)
            {
                aSetup = new GM_SwathSeparationImageSetup_t();
            }
            GM_SwathSeparationImageSetup_um umSetup = aSetup.ToUMSwathSeparationImageSetup();
            IntPtr setupPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_SwathSeparationImageSetup_um)));
            Marshal.StructureToPtr(umSetup, setupPtr, false);

            IntPtr outputLayerPtr = Marshal.AllocCoTaskMem(IntPtr.Size);
            // A null output layer goes in as a zero handle.
            Marshal.StructureToPtr(aOutputLayer != null ? aOutputLayer.Handle : IntPtr.Zero,outputLayerPtr,false);

            // The native side writes the new image layer's handle into the block.
            GM_Error_t32 retVal = GM_DLLImports.GM_CreateSwathSeparationImage(aOutputImageFilename, setupPtr, ref outputLayerPtr, IntPtr.Zero);
            IntPtr outputHandle = Marshal.ReadIntPtr(outputLayerPtr);
            if (outputHandle != IntPtr.Zero && (aOutputLayer == null || outputHandle != aOutputLayer.Handle))
                aOutputLayer = new GM_Layer_t(outputHandle, true);
            Marshal.FreeCoTaskMem(umSetup.umPointCloudLayerList);
            Marshal.FreeCoTaskMem(umSetup.umBounds);
            Marshal.FreeCoTaskMem(setupPtr);
            Marshal.FreeCoTaskMem(outputLayerPtr);
            return retVal;
        }

        /// <summary>
        /// Performs LiDAR colorization based on the setup provided.
        /// </summary>
        /// <param name="aLidarLayer">Contains the LiDAR point cloud layer handle.  If the handle is set to NULL then no layer is used.</param>
        /// <param name="aImageLayers">A GM_LayerList_t containing the image layers created after the function completes.  
        ///                            Order will be resolution of overall data set first, all remaining layers resolution next, 
        ///                            and all images at last resolution last.</param> 
        /// <param name="aNumImageLayers">The number of handles in aImageLayers.</param>
        /// <param name="aSetup">Specifies the LiDAR colorization setup parameters.</param>
        /// <param name="aReserved">Not used, must be set to NULL.</param>
        /// <returns>GM_Error_t32 (if not Error_None then an error occurred).</returns>
        public static GM_Error_t32 LidarColorize(GM_Layer_t aLidarLayer,
                                                 GM_LayerList_t aImageLayers,
                                                 UInt32 aNumImageLayers,
                                                 GM_LidarColorizeSetup_t aSetup,
                                                 IntPtr aReserved = default (IntPtr))
        {
            // A null lidar layer is rejected before any unmanaged memory is allocated.
            if (aLidarLayer == null) {
                return GM_Error_t32.Error_InvalidParam;
            }

            IntPtr lidarLayerPtr = Marshal.AllocCoTaskMem(IntPtr.Size);
            Marshal.StructureToPtr(aLidarLayer.Handle,lidarLayerPtr,false);

            IntPtr imageLayersPtr = IntPtr.Zero;
            // This null check runs after the lidar layer block has been allocated, so that block
            // is freed when the method returns here.
            if (aImageLayers == null) {
                Marshal.FreeCoTaskMem(lidarLayerPtr);
                return GM_Error_t32.Error_InvalidParam;
            }
            // aNumImageLayers is passed to the native side separately from aImageLayers.Count, so
            // the two must agree or the native side will read the wrong number of handles.
            imageLayersPtr = Marshal.AllocCoTaskMem(IntPtr.Size * aImageLayers.Count);
            for (int i=0;i<aImageLayers.Count;++i) {
                IntPtr ptrIter = GM_Constants.PointerAdd(imageLayersPtr,i*IntPtr.Size);
                Marshal.StructureToPtr(aImageLayers[i].Handle,ptrIter,false);
            }
            GM_Error_t32 retVal = GM_DLLImports.GM_LidarColorize(lidarLayerPtr,
                                        imageLayersPtr,aNumImageLayers,aSetup,IntPtr.Zero);
            Marshal.FreeCoTaskMem(lidarLayerPtr);
            Marshal.FreeCoTaskMem(imageLayersPtr);
            return retVal;
        }

        /// <summary>
        /// Performs LiDAR colorization on a Lidar query.
        /// </summary>
        /// <param name="aLidarQuery">A Lidar query containing all the points to colorize</param>
        /// <param name="aImageLayers">A GM_LayerList_t containing the image layers created after the function completes.  
        ///                            Order will be resolution of overall data set first, all remaining layers resolution next,
        ///                            and all images at last resolution last.</param> 
        /// <param name="aNumImageLayers">The number of handles in aImageLayers.</param>
        /// <param name="aSetup">Specifies the LiDAR colorization setup parameters.</param>
        /// <param name="aReserved">Not used, must be set to NULL.</param>
        /// <returns>GM_Error_t32 (if not Error_None then an error occurred).</returns>
        public static GM_Error_t32 LidarColorizeQuery(GM_LidarQuery_t aLidarQuery,
                                                 GM_LayerList_t aImageLayers,
                                                 UInt32 aNumImageLayers,
                                                 GM_LidarColorizeSetup_t aSetup,
                                                 IntPtr aReserved = default (IntPtr))
        {
            // The query must exist; when it is null, no memory is allocated and no native call is
            // made.
            if (aLidarQuery == null) {
                return GM_Error_t32.Error_InvalidParam;
            }

            IntPtr lidarQueryPtr = Marshal.AllocCoTaskMem(IntPtr.Size);
            Marshal.StructureToPtr(aLidarQuery.Handle,lidarQueryPtr,false);

            IntPtr imageLayersPtr = IntPtr.Zero;
            if (aImageLayers == null) {
                Marshal.FreeCoTaskMem(lidarQueryPtr);
                return GM_Error_t32.Error_InvalidParam;
            }
            // As in LidarColorize, the count passed in must match the length of this array.
            imageLayersPtr = Marshal.AllocCoTaskMem(IntPtr.Size * aImageLayers.Count);
            for (int i=0;i<aImageLayers.Count;++i) {
                IntPtr ptrIter = GM_Constants.PointerAdd(imageLayersPtr,i*IntPtr.Size);
                Marshal.StructureToPtr(aImageLayers[i].Handle,ptrIter,false);
            }
            GM_Error_t32 retVal = GM_DLLImports.GM_LidarColorizeQuery(lidarQueryPtr,
                                        imageLayersPtr,aNumImageLayers,aSetup,IntPtr.Zero);
            Marshal.FreeCoTaskMem(lidarQueryPtr);
            Marshal.FreeCoTaskMem(imageLayersPtr);
            return retVal;
        }

        /// <summary>
        /// Performs a LiDAR comparison on sets of point cloud layers based on the specified parameters.
        /// </summary>
        /// <param name="aLayersToCompareTo">An array of Layers. Each new point of the secondary layers will be compared to 
        /// all points in this layer.</param>
        /// <param name="aNumLayersToCompareTo">The length of aLayersToCompareTo.</param>
        /// <param name="aLayersToCompare">An array of Layers. Each new point of these layers will be compared to 
        /// all points in the aLayersToCompareTo layer..</param>
        /// <param name="aNumLayersToCompare">The length of aLayersToCompare.</param>
        /// <param name="aSetup">The specifications for the lidar comparison.</param>
        /// <param name="aReserved">Not used, must be set to NULL.</param>
        /// <returns>GM_Error_t32 (if not Error_None then an error occurred).</returns>
        public static GM_Error_t32 LidarCompare(GM_LayerList_t aLayersToCompareTo,
                                                  UInt32 aNumLayersToCompareTo,
                                                  GM_LayerList_t aLayersToCompare,
                                                  UInt32 aNumLayersToCompare,
                                                  ref GM_LidarCompareSetup_t aSetup,
                                                  IntPtr aReserved = default (IntPtr))
        {
            // Neither list is checked for null, so a null list throws on .Count; the count
            // arguments are passed as given rather than taken from the lists.
            IntPtr layersToCompareToPtr = Marshal.AllocCoTaskMem(IntPtr.Size*aLayersToCompareTo.Count);
            for (int i=0;i<aLayersToCompareTo.Count;++i) {
                IntPtr ptrIter = GM_Constants.PointerAdd(layersToCompareToPtr,i*IntPtr.Size);
                Marshal.StructureToPtr(aLayersToCompareTo[i].Handle,ptrIter,false);
            }

            IntPtr layersToComparePtr = Marshal.AllocCoTaskMem(IntPtr.Size*aLayersToCompare.Count);
            for (int i=0;i<aLayersToCompare.Count;++i) {
                IntPtr ptrIter = GM_Constants.PointerAdd(layersToComparePtr,i*IntPtr.Size);
                Marshal.StructureToPtr(aLayersToCompare[i].Handle,ptrIter,false);
            }

            GM_LidarCompareSetup_um umSetup = aSetup.ToUMCompareSetup();
            GM_Error_t32 retVal = GM_DLLImports.GM_LidarCompare(layersToCompareToPtr,
                aNumLayersToCompareTo,layersToComparePtr,aNumLayersToCompare,
                ref umSetup,IntPtr.Zero);
            aSetup.FromUMCompareSetup(umSetup);
            Marshal.FreeCoTaskMem(layersToCompareToPtr);
            Marshal.FreeCoTaskMem(layersToComparePtr);

            return retVal;
        }

        /// <summary>
        /// Performs a LiDAR comparison on 2 sets of point clouds, specified in queries, based on 
        /// the specified parameters.
        /// </summary>
        /// <param name="aQueryCompareTo">Will be the query containing points other points will be compared to.</param>
        /// <param name="aQueryCompare">Will be the query containing points to be compared to the other query points.
        /// Any new points will be created in layers that are the same as the layers of the original set, only with 
        /// new points.</param>
        /// <param name="aSetup">The specifications for the lidar comparison.</param>
        /// <param name="aReserved">Not used, must be set to NULL.</param>
        /// <returns>GM_Error_t32 (if not Error_None then an error occurred).</returns>
        public static GM_Error_t32 LidarCompareQuery(GM_LidarQuery_t aQueryCompareTo,
                                                    GM_LidarQuery_t aQueryCompare,
                                                    ref GM_LidarCompareSetup_t aSetup,
                                                    IntPtr aReserved = default (IntPtr))
        {
            // Both queries must be non-null; a null aQueryCompare is found only after the first
            // block has been allocated, which is then freed.
            if (aQueryCompareTo == null) {
                return GM_Error_t32.Error_InvalidParam;
            }
            IntPtr queryCompareToPtr = Marshal.AllocCoTaskMem(IntPtr.Size);
            Marshal.StructureToPtr(aQueryCompareTo.Handle,queryCompareToPtr,false);

            if (aQueryCompare == null) {
                Marshal.FreeCoTaskMem(queryCompareToPtr);
                return GM_Error_t32.Error_InvalidParam;
            }
            IntPtr queryComparePtr = Marshal.AllocCoTaskMem(IntPtr.Size);
            Marshal.StructureToPtr(aQueryCompare.Handle,queryComparePtr,false);

            GM_LidarCompareSetup_um umSetup = aSetup.ToUMCompareSetup();
            GM_Error_t32 retVal = GM_DLLImports.GM_LidarCompareQuery(queryCompareToPtr,
                queryComparePtr,ref umSetup,IntPtr.Zero);
            aSetup.FromUMCompareSetup(umSetup);
            Marshal.FreeCoTaskMem(queryCompareToPtr);
            Marshal.FreeCoTaskMem(queryComparePtr);

            return retVal;
        }

        /// <summary>
        /// Thins a LiDAR via the specified algorithm and sampling rates as specified in the input parameters.  
        /// After this process, point density beyond the specified level will be removed by this process.
        /// </summary>
        /// <param name="aLayer">The point cloud layer to thin.</param>
        /// <param name="aSetup">The specifications for the lidar thinning.</param>
        /// <param name="aReserved">Not used, must be set to NULL.</param>
        /// <returns>GM_Error_t32 (if not Error_None then an error occurred).</returns>
        public static GM_Error_t32 LidarThin(GM_Layer_t aLayer,
                                                ref GM_LidarSpatialThinSetup_t aSetup,
                                                IntPtr aReserved = default (IntPtr))
        {
            // A null layer is rejected; the thinned layer handle and the deleted-point count come
            // back in aSetup.
            if (aLayer == null) {
                return GM_Error_t32.Error_InvalidParam;
            }

            IntPtr layerPtr = Marshal.AllocCoTaskMem(IntPtr.Size);
            Marshal.StructureToPtr(aLayer.Handle,layerPtr,false);

            GM_LidarSpatialThinSetup_um umSetup = aSetup.ToUMThinSetup();
            GM_Error_t32 retVal = GM_DLLImports.GM_LidarThin(layerPtr,ref umSetup,IntPtr.Zero);
            Marshal.FreeCoTaskMem(layerPtr);
            aSetup.mDeletedCount = umSetup.umDeletedCount;
            if (umSetup.umThinnedLayer != IntPtr.Zero)
                aSetup.mThinnedLayer = new GM_Layer_t(umSetup.umThinnedLayer, true);
            return retVal;
        }

    }

}
