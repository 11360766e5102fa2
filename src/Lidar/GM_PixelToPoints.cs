using System;
using System.Runtime.InteropServices;
using GlobalMapper;
using GlobalMapper.Types;
using System.Diagnostics.CodeAnalysis;

namespace GlobalMapper.Lidar
{
    /// <summary>
    /// This structure contains general pixel-to-points processing 
    /// setup and some results.
    /// </summary>
    public struct GM_P2PSetup_t
    {
        /// <summary>
        /// The current path and base name of the camera workspace file
        /// for this processing job.
        /// The default setting (NULL) will automatically
        /// determine and create the workspace file.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public String mWorkspaceFilename;
        /// <summary>
        /// The file containing a timestamped list of images for metadata-based processing.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public String mImageListFilename;
        /// <summary>
        /// The folder containing the images to be copied into the
        /// workspace folder for this processing run.
        /// The default setting (NULL) will keep all images
        /// wherever they already are.
        /// The subfolders within this folder are included. 
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public String mImageFolder;
        /// <summary>
        /// The image file mask to limit what images are processed.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public String mImageFilenameMask;
        /// <summary>
        /// Flags used to affect processing if not the default flag set.
        /// </summary>
        public GM_P2PFlags_t32 mFlags;
        /// <summary>
        /// Flags specifying whether to find scene clusters and geograpchically registration based on GPS positions.
        /// </summary>
        public GM_GeoRegistrationOrderFlags_t8 mGeoRegOrderFlags;
        /// <summary>
        /// The image reduce factor.  E.g., a value of 0.5 means that images will
        /// be read at a 50% resolution, 0.25 means 25% resolution, etc.
        /// </summary>
        public Double mImageReduceFactor;
        /// <summary>
        /// The file folder in which the log file and related reports should be written.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public String mLogFileFolder;
        /// <summary>
        /// The name of the project being processed.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public String mProjectName;
        /// <summary>
        /// Specify the output relative altitude files if not NULL (meters).
        /// </summary>
        public Single mRelativeAltBaseM;
        /// <summary>
        /// Any user-entered control points.
        /// </summary>
        public GM_P2PControlPoint_t mControlPointList;
        /// <summary>
        /// The length of the mControlPointList list.
        /// </summary>
        public UInt32 mControlPointCount;
        /// <summary>
        /// The description of the point cloud output Layer.
        /// If NULL then the cloud layer will not be generated.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public String mCloudLayerDesc;
        /// <summary>
        /// The file path and base name of the point cloud output Layer.
        /// If NULL and a mCloudLayerDesc is specified, this value will be set after processing.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public String mCloudLayerFilename;
        /// <summary>
        /// The description of the colorized image output Layer.
        /// If NULL then the colorized image layer will not be generated.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public String mImageLayerDesc;
        /// <summary>
        /// The file path and base name of the colorized imageoutput Layer.
        /// If NULL and a mImageLayerDesc is specified, this value will be set after processing.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public String mImageLayerFilename;
        /// <summary>
        /// The description of the mesh/surface output Layer.
        /// If NULL then the mesh/surface layer will not be generated.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public String mMeshLayerDesc;
        /// <summary>
        /// The file path and base name of the mesh/surface output Layer.
        /// If NULL and a mMeshLayerDesc is specified, this value will be set after processing.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public String mMeshLayerFilename;
        /// <summary>
        /// When the command is complete, the output cloud layer handle will be set 
        /// if a layer was requested in this structure.
        /// The user should call GMAP_WaitForCurrentCommand to ensure the
        /// command is complete before accessing this handle.
        /// </summary>
        public GM_Layer_t mCloudLayerHandle;
        /// <summary>
        /// When the command is complete, the output image layer handle will be set 
        /// if a layer was requested in this structure.
        /// The user should call GMAP_WaitForCurrentCommand to ensure the
        /// command is complete before accessing this handle.
        /// </summary>
        public GM_Layer_t mImageLayerHandle;
        /// <summary>
        /// When the command is complete, the output surface layer handle will be set 
        /// if a layer was requested in this structure.
        /// The user should call GMAP_WaitForCurrentCommand to ensure the
        /// command is complete before accessing this handle.
        /// </summary>
        public GM_Layer_t mMeshLayerHandle;

        // Fields below are return values
        /// <summary>
        /// Optionally returns the name of a log file generated during processing,
        /// containing a warning if the image orientation may be inaccurate.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        [StringUsage(StringUsage.OUTPUT)]
        public String mErrorStr;
        /// <summary>
        /// A structure providing information on GPS fit error/residual
        /// </summary>
        public GM_GpsFitError_t mGpsFitError;
        /// <summary>
        /// Optionally returns an empty string or the path/name of a log file
        /// generated during processing, containing a report on compute time and/or
        /// possibly image resolution information.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        [StringUsage(StringUsage.OUTPUT)]
        public String mReportFilename;
        /// <summary>
        /// Optionally returns the percentage of images with valid GPS aligned 
        /// - Same as "Scene(s) Aligned 100.00% W/ P2P GPS" in the Project Summary Report.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        [StringUsage(StringUsage.OUTPUT)]
        public String mResultsStr;

        // Fields below are user entered/optional.
        /// <summary>
        /// If not empty and mFlags contains P2P_ColorHarmonize or
        /// P2P_ColorHarmonize_NoGardingBanding, then this is the path/name
        /// of a TIF file or Layer name (if the layer is already loaded)
        /// of the reference image used for color harmonization.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public String mColorHarmonizationRefFilename;
        /// <summary>
        /// The scene file upper bound used for clustering when mSfmMethod is GeoClustered.
        /// Default is 100.
        /// </summary>
        public Int32 mSceneClusterUpperBound;
        /// <summary>
        /// The scene file lower bound used for clustering when mSfmMethod is GeoClustered.
        /// Default is 50.
        /// </summary>
        public Int32 mSceneClusterLowerBound;
        /// <summary>
        /// The resolution multiple for the output image layer,
        /// >= 1.0 is a supersampling and < 1.0 is a decimation.
        /// </summary>
        public Double mImageLayerResMult;
        /// <summary>
        /// The gap size for the output image layer in pixels.
        /// </summary>
        public Double mImageLayerGapSize;
        /// <summary>
        /// The sampling method for the output image layer.
        /// </summary>
        public GM_SamplingMethod_t8 mImageSamplingMethod;
        /// <summary>
        /// The decimation factor for the output surface layer,
        /// 0.0 to 1.0 and values closer to 1.0 result in more decimation.
        /// </summary>
        public Single mMeshDecimateFactor;
        /// <summary>
        /// The method to use in building the camera solution for this dataset.
        /// </summary>
        public GM_SfmMethod_t8 mSfmMethod;
        /// <summary>
        /// The projection quality to use while building the camera solution for this dataset.
        /// </summary>
        public GM_SfmQuality_t8 mSfmQuality;
        /// <summary>
        /// Seed Reconstruction Method used to start the Incremental SFM process.
        /// </summary>
        public GM_SfmInitializer_t8 mSfmInitializer;
        /// <summary>
        /// Specify the algorithm to use for triangulation of tie points.
        /// </summary>
        public GM_SfmTriMethod_t8 mSfmTriMethod;
        /// <summary>
        /// The SFM resection method to use when adding a view to the model.
        /// </summary>
        public GM_SfmResection_t8 mSfmResection;
        /// <summary>
        /// The camera model to use for Structure from Motion.
        /// </summary>
        public GM_CameraModel_t8 mCameraModel;
        /// <summary>
        /// Image interest point detection and description method for GM_SfmMethod_t::SfmMethod_Incremental.
        /// </summary>
        public GM_SfmImageDescriberMethod_t8 mDescriberMethod;
        /// <summary>
        /// Specify how many times the input images should be reduced in image 
        /// resolution before being used in MVS densification.
        /// Larger values produce noisier output, but are faster, values < 0 disable decimation.
        /// Default value is -1.
        /// </summary>
        public Int32 mDensifyReducePower;
        /// <summary>
        /// Specify a minimum number of cameras to use for MVS process. Default is -1.
        /// </summary>
        public Int32 mDensifyNumViews;
        /// <summary>
        /// Specify lower limit on the number images that share a point for a point to be stored.
        /// A setting of 0 uses a line-of-sight point test, 1 uses all matches test.  Default is 0.
        /// </summary>
        public UInt32 mDensifyNumViewsFuse;

        /// <summary>
        /// Main constructor for a GM_P2PSetup_t structure.
        /// </summary>
        public GM_P2PSetup_t(string aWorkspaceFilename = null) {
            // These are the wrapper's own defaults and are set field by field;
            // PixelsToPointsInitSetup is the separate route that asks the native library for its
            // defaults.
            mWorkspaceFilename = aWorkspaceFilename;
            mImageListFilename = null;
            mImageFolder = null;
            // By default only files matching this mask are processed, so images with other
            // extensions are skipped unless the mask is changed.
            mImageFilenameMask = "*.jpg";
            mFlags = GM_P2PFlags_t32.P2P_Default;
            mGeoRegOrderFlags = GM_GeoRegistrationOrderFlags_t8.GeoRegistration_DefaultFlags;
            // 1.0 reads images at full resolution; 0.5 would read them at half resolution.
            mImageReduceFactor = 1.0;
            mLogFileFolder = null;
            mProjectName = null;
            mRelativeAltBaseM = 0.0f;
            mControlPointList = null;
            mControlPointCount = 0;
            // With the description left null, no point cloud, image or mesh layer is requested, so
            // a default setup produces none of these outputs.
            mCloudLayerDesc = null;
            mCloudLayerFilename = null;
            mCloudLayerHandle = null;
            mImageLayerDesc = null;
            mImageLayerFilename = null;
            mImageLayerHandle = null;
            mMeshLayerDesc = null;
            mMeshLayerFilename = null;
            mMeshLayerHandle = null;
            // The error, report and results strings are outputs that the native call fills in, so
            // they start out null.
            mErrorStr = null;
            mGpsFitError = new GM_GpsFitError_t();
            mReportFilename = null;
            mResultsStr = null;
            mColorHarmonizationRefFilename = null;
            // Clustering bounds start at 100 and 50, matching the documented defaults, and are
            // only used when the SfM method is GeoClustered.
            mSceneClusterUpperBound = 100;
            mSceneClusterLowerBound = 50;
            mImageLayerResMult = 1.0;
            // The default gap size is 8 pixels for the output image layer.
            mImageLayerGapSize = 8;
            mImageSamplingMethod = GM_SamplingMethod_t8.SAMPLING_BOX_MED_3X3;
            // A factor of 0.0 means no mesh decimation; values closer to 1.0 remove more.
            mMeshDecimateFactor = 0.0f;
            mSfmInitializer = GM_SfmInitializer_t8.SfmInit_UseDefault;
            mSfmMethod = GM_SfmMethod_t8.SfmMethod_Incremental;
            mSfmQuality = GM_SfmQuality_t8.SfmQuality_Normal;
            mSfmResection = GM_SfmResection_t8.SfmResection_UseDefault;
            mSfmTriMethod = GM_SfmTriMethod_t8.SfmTriMethod_UseDefault;
            mCameraModel = GM_CameraModel_t8.CameraModel_PinholeRadial3;
            mDescriberMethod = GM_SfmImageDescriberMethod_t8.Describer_SIFT;
            // -1 turns off image reduction before densification, and -1 is also the default camera
            // count for MVS; a fuse count of 0 selects the line-of-sight test.
            mDensifyReducePower = -1;
            mDensifyNumViews = -1;
            mDensifyNumViewsFuse = 0;
        }

        /// <summary>
        /// Builds the native form. The control point goes in a CoTaskMem block that the caller
        /// frees; the layers are outputs, so no handles are sent in.
        /// </summary>
        internal GM_P2PSetup_um ToUMP2PSetup()
        {
            GM_P2PSetup_um umSetup = new GM_P2PSetup_um();
            umSetup.umWorkspaceFilename = mWorkspaceFilename;
            umSetup.umImageListFilename = mImageListFilename;
            umSetup.umImageFolder = mImageFolder;
            umSetup.umImageFilenameMask = mImageFilenameMask;
            umSetup.umFlags = mFlags;
            umSetup.umGeoRegOrderFlags = mGeoRegOrderFlags;
            umSetup.umImageReduceFactor = mImageReduceFactor;
            umSetup.umLogFileFolder = mLogFileFolder;
            umSetup.umProjectName = mProjectName;
            umSetup.umRelativeAltBaseM = mRelativeAltBaseM;
            if (mControlPointList != null)
            {
                umSetup.umControlPointList = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_P2PControlPoint_t)));
                Marshal.StructureToPtr(mControlPointList, umSetup.umControlPointList, false);
            }
            umSetup.umControlPointCount = mControlPointCount;
            umSetup.umCloudLayerDesc = mCloudLayerDesc;
            umSetup.umCloudLayerFilename = mCloudLayerFilename;
            umSetup.umImageLayerDesc = mImageLayerDesc;
            umSetup.umImageLayerFilename = mImageLayerFilename;
            umSetup.umMeshLayerDesc = mMeshLayerDesc;
            umSetup.umMeshLayerFilename = mMeshLayerFilename;
            umSetup.umErrorStr = mErrorStr;
            umSetup.umGpsFitError = mGpsFitError;
            umSetup.umReportFilename = mReportFilename;
            umSetup.umResultsStr = mResultsStr;
            umSetup.umColorHarmonizationRefFilename = mColorHarmonizationRefFilename;
            umSetup.umSceneClusterUpperBound = mSceneClusterUpperBound;
            umSetup.umSceneClusterLowerBound = mSceneClusterLowerBound;
            umSetup.umImageLayerResMult = mImageLayerResMult;
            umSetup.umImageLayerGapSize = mImageLayerGapSize;
            umSetup.umImageSamplingMethod = mImageSamplingMethod;
            umSetup.umMeshDecimateFactor = mMeshDecimateFactor;
            umSetup.umSfmMethod = mSfmMethod;
            umSetup.umSfmQuality = mSfmQuality;
            umSetup.umSfmInitializer = mSfmInitializer;
            umSetup.umSfmTriMethod = mSfmTriMethod;
            umSetup.umSfmResection = mSfmResection;
            umSetup.umCameraModel = mCameraModel;
            umSetup.umDescriberMethod = mDescriberMethod;
            umSetup.umDensifyReducePower = mDensifyReducePower;
            umSetup.umDensifyNumViews = mDensifyNumViews;
            umSetup.umDensifyNumViewsFuse = mDensifyNumViewsFuse;
            return umSetup;
        }

        /// <summary>
        /// Takes every field back from the native form but the control point, which stays the
        /// caller's object.
        /// </summary>
        internal GM_P2PSetup_t(GM_P2PSetup_um umSetup, GM_P2PControlPoint_t aControlPointList)
        {
            mWorkspaceFilename = umSetup.umWorkspaceFilename;
            mImageListFilename = umSetup.umImageListFilename;
            mImageFolder = umSetup.umImageFolder;
            mImageFilenameMask = umSetup.umImageFilenameMask;
            mFlags = umSetup.umFlags;
            mGeoRegOrderFlags = umSetup.umGeoRegOrderFlags;
            mImageReduceFactor = umSetup.umImageReduceFactor;
            mLogFileFolder = umSetup.umLogFileFolder;
            mProjectName = umSetup.umProjectName;
            mRelativeAltBaseM = umSetup.umRelativeAltBaseM;
            mControlPointList = aControlPointList;
            mControlPointCount = umSetup.umControlPointCount;
            mCloudLayerDesc = umSetup.umCloudLayerDesc;
            mCloudLayerFilename = umSetup.umCloudLayerFilename;
            mImageLayerDesc = umSetup.umImageLayerDesc;
            mImageLayerFilename = umSetup.umImageLayerFilename;
            mMeshLayerDesc = umSetup.umMeshLayerDesc;
            mMeshLayerFilename = umSetup.umMeshLayerFilename;
            mCloudLayerHandle = umSetup.umCloudLayerHandle != IntPtr.Zero ? new GM_Layer_t(umSetup.umCloudLayerHandle, true) : null;
            mImageLayerHandle = umSetup.umImageLayerHandle != IntPtr.Zero ? new GM_Layer_t(umSetup.umImageLayerHandle, true) : null;
            mMeshLayerHandle = umSetup.umMeshLayerHandle != IntPtr.Zero ? new GM_Layer_t(umSetup.umMeshLayerHandle, true) : null;
            mErrorStr = umSetup.umErrorStr;
            mGpsFitError = umSetup.umGpsFitError;
            mReportFilename = umSetup.umReportFilename;
            mResultsStr = umSetup.umResultsStr;
            mColorHarmonizationRefFilename = umSetup.umColorHarmonizationRefFilename;
            mSceneClusterUpperBound = umSetup.umSceneClusterUpperBound;
            mSceneClusterLowerBound = umSetup.umSceneClusterLowerBound;
            mImageLayerResMult = umSetup.umImageLayerResMult;
            mImageLayerGapSize = umSetup.umImageLayerGapSize;
            mImageSamplingMethod = umSetup.umImageSamplingMethod;
            mMeshDecimateFactor = umSetup.umMeshDecimateFactor;
            mSfmMethod = umSetup.umSfmMethod;
            mSfmQuality = umSetup.umSfmQuality;
            mSfmInitializer = umSetup.umSfmInitializer;
            mSfmTriMethod = umSetup.umSfmTriMethod;
            mSfmResection = umSetup.umSfmResection;
            mCameraModel = umSetup.umCameraModel;
            mDescriberMethod = umSetup.umDescriberMethod;
            mDensifyReducePower = umSetup.umDensifyReducePower;
            mDensifyNumViews = umSetup.umDensifyNumViews;
            mDensifyNumViewsFuse = umSetup.umDensifyNumViewsFuse;
        }
    }

    /// <summary>
    /// Native form of GM_P2PSetup_t: the control point by pointer and the layers by handle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct GM_P2PSetup_um
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public String umWorkspaceFilename;
        [MarshalAs(UnmanagedType.LPStr)]
        public String umImageListFilename;
        [MarshalAs(UnmanagedType.LPStr)]
        public String umImageFolder;
        [MarshalAs(UnmanagedType.LPStr)]
        public String umImageFilenameMask;
        public GM_P2PFlags_t32 umFlags;
        public GM_GeoRegistrationOrderFlags_t8 umGeoRegOrderFlags;
        public Double umImageReduceFactor;
        [MarshalAs(UnmanagedType.LPStr)]
        public String umLogFileFolder;
        [MarshalAs(UnmanagedType.LPStr)]
        public String umProjectName;
        public Single umRelativeAltBaseM;
        public IntPtr umControlPointList;
        public UInt32 umControlPointCount;
        [MarshalAs(UnmanagedType.LPStr)]
        public String umCloudLayerDesc;
        [MarshalAs(UnmanagedType.LPStr)]
        public String umCloudLayerFilename;
        [MarshalAs(UnmanagedType.LPStr)]
        public String umImageLayerDesc;
        [MarshalAs(UnmanagedType.LPStr)]
        public String umImageLayerFilename;
        [MarshalAs(UnmanagedType.LPStr)]
        public String umMeshLayerDesc;
        [MarshalAs(UnmanagedType.LPStr)]
        public String umMeshLayerFilename;
        public IntPtr umCloudLayerHandle;
        public IntPtr umImageLayerHandle;
        public IntPtr umMeshLayerHandle;
        [MarshalAs(UnmanagedType.LPStr)]
        public String umErrorStr;
        public GM_GpsFitError_t umGpsFitError;
        [MarshalAs(UnmanagedType.LPStr)]
        public String umReportFilename;
        [MarshalAs(UnmanagedType.LPStr)]
        public String umResultsStr;
        [MarshalAs(UnmanagedType.LPStr)]
        public String umColorHarmonizationRefFilename;
        public Int32 umSceneClusterUpperBound;
        public Int32 umSceneClusterLowerBound;
        public Double umImageLayerResMult;
        public Double umImageLayerGapSize;
        public GM_SamplingMethod_t8 umImageSamplingMethod;
        public Single umMeshDecimateFactor;
        public GM_SfmMethod_t8 umSfmMethod;
        public GM_SfmQuality_t8 umSfmQuality;
        public GM_SfmInitializer_t8 umSfmInitializer;
        public GM_SfmTriMethod_t8 umSfmTriMethod;
        public GM_SfmResection_t8 umSfmResection;
        public GM_CameraModel_t8 umCameraModel;
        public GM_SfmImageDescriberMethod_t8 umDescriberMethod;
        public Int32 umDensifyReducePower;
        public Int32 umDensifyNumViews;
        public UInt32 umDensifyNumViewsFuse;
    }

    /// <summary>
    /// This class supports running pixel-to-points solutions.
    /// </summary>
    public class GM_PixelsToPoints_t
    {
        /// <summary>
        /// Run pixel to points processing on the specified images.
        /// </summary>
        /// <param name="aSetup">The specifications for the pixel-to-point process.</param>
        /// <param name="aReserved">Not used, must be set to NULL.</param>
        /// <returns>GM_Error_t32 (if not Error_None then an error occurred).</returns>
        public static GM_Error_t32 PixelsToPoints(ref GM_P2PSetup_t aSetup,
                                                  IntPtr aReserved = default (IntPtr))
        {
            // The output fields the native side writes, such as the layer handles, the result
            // strings and mGpsFitError, come back in aSetup.
            GM_P2PSetup_um umSetup = aSetup.ToUMP2PSetup();
            GM_Error_t32 retVal = GM_DLLImports.GM_PixelsToPoints(ref umSetup,IntPtr.Zero);
            Marshal.FreeCoTaskMem(umSetup.umControlPointList);
            aSetup = new GM_P2PSetup_t(umSetup, aSetup.mControlPointList);
            return retVal;
        }

        /// <summary>
        /// Initializes a newly allocated GM_P2PSetup_t struct pointed to by 
        /// aSetup to default values.
        /// </summary>
        /// <param name="aSetup">The GM_P2PSetup_t structure to set to default values.</param>
        /// <returns>GM_Error_t32 (if not Error_None then an error occurred).</returns>
        public static GM_Error_t32 PixelsToPointsInitSetup(ref GM_P2PSetup_t aSetup)
        {
            GM_P2PSetup_um umSetup = aSetup.ToUMP2PSetup();
            GM_Error_t32 retVal = GM_DLLImports.GM_PixelsToPointsInitSetup(ref umSetup);
            Marshal.FreeCoTaskMem(umSetup.umControlPointList);
            aSetup = new GM_P2PSetup_t(umSetup, null);
            return retVal;
        }
    }
}
