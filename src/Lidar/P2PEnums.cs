/*
 * Declares the option types for P2P and Sfm processing: one flag set whose members are separate
 * bits meant to be ORed together, and several selectors stored in one byte each. Most selectors
 * number their real choices from zero and end with a NumTypes member that counts them. A Default
 * alias comes after NumTypes so the count stays right, and the signed selectors add UseDefault as
 * -1, outside every real choice.
 */
namespace GlobalMapper.Lidar
{
    /// <summary>
    /// Each member is a single bit from 0x01 to 0x8000, so any mix fits in the uint; P2P_Default
    /// ORs four of them, 0x01 | 0x02 | 0x80 | 0x400 = 0x483.
    /// </summary>
    public enum GM_P2PFlags_t32 : uint
    {
        P2P_AdjustZUsingControlPoints = 0x01,
        P2P_DeleteWorkFiles = 0x02,
        P2P_KeepWorkFilesOnSuccess = 0x04,
        P2P_IgnoreExif = 0x08,
        P2P_UseRelativeAltitudes = 0x10,
        P2P_UseColorHarmonization = 0x20,
        P2P_CloudCreateFromMesh = 0x40,
        P2P_AddCloudLayer = 0x80,
        P2P_LoadSparseCloud = 0x100,
        P2P_UseSceneClustering = 0x200,
        P2P_ImageCreateFromMesh = 0x400,
        P2P_ImageCreateSeparate = 0x800,
        P2P_DensifyUseSemiGlobal = 0x1000,
        P2P_HideProgress = 0x2000,
        P2P_RecursiveImageSearch = 0x4000,
        P2P_DontUseGPU = 0x8000,
        P2P_Default = (P2P_AdjustZUsingControlPoints | P2P_DeleteWorkFiles | P2P_AddCloudLayer | P2P_ImageCreateFromMesh)
    }

    public enum GM_SfmImageDescriberMethod_t8 : byte
    {
        Describer_SIFT = 0,//!< SIFT as used in OpenCV
        Describer_AkazeFloat,//!< AKAZE with floating point descriptors
        Describer_AkazeMldb,//!< AKAZE with binary descriptors
        Describer_NumTypes,
        Describer_Default = Describer_SIFT
    }

    /// <summary>
    /// Signed so that SfmInit_UseDefault can be -1; SfmInit_Default names a concrete choice,
    /// Stellar with value 3, while NumTypes is 4.
    /// </summary>
    public enum GM_SfmInitializer_t8 : sbyte
    {
        SfmInit_ExistingPose = 0,
        SfmInit_MaxPair,
        SfmInit_AutoPair,
        SfmInit_Stellar,
        SfmInit_NumTypes,
        SfmInit_Default = SfmInit_Stellar,
        SfmInit_UseDefault = -1
    }

    public enum GM_SfmMethod_t8 : byte
    {
        SfmMethod_Incremental,
        SfmMethod_Global,
        SfmMethod_GlobalThenInc,
        SfmMethod_IncrementalOrig,
        SfmMethod_IncrementalOld,
        SfmMethod_NumTypes,
        SfmMethod_Default = SfmMethod_Incremental
    }

    public enum GM_SfmQuality_t8 : byte
    {
        SfmQuality_Normal,
        SfmQuality_High,
        SfmQuality_Ultra,
        SfmQuality_NumTypes,
        SfmQuality_Default = SfmQuality_Normal
    }

    /// <summary>
    /// Six choices, 0 through 5, with NumTypes = 6 and no Default alias.
    /// </summary>
    public enum GM_SpatialThinAlg_t8 : byte {
		ThinAlg_Min,
		ThinAlg_Max,
		ThinAlg_Med,
		ThinAlg_3D,
		ThinAlg_KeepNth,
        ThinAlg_SkipNth,
		ThinAlg_NumTypes
	}

    public enum GM_SfmResection_t8 : sbyte
    {
        SfmResection_DirectLinearTransform, 
        SfmResection_P3P_KE_CVPR17,
        SfmResection_P3P_KNEIP_CVPR11,
        SfmResection_P3P_NORDBERG_ECCV18,
        SfmResection_UP2P_KUKELOVA_ACCV10,
        SfmResection_NumTypes, 
        /// <summary>
        /// Default is Nordberg, value 3, inside the 0..4 range that NumTypes = 5 counts.
        /// </summary>
        SfmResection_Default = SfmResection_P3P_NORDBERG_ECCV18,
        SfmResection_UseDefault = -1
    }

    public enum GM_SfmTriMethod_t8 : sbyte
    {
        SfmTriMethod_DirectLinearTransform, 
        SfmTriMethod_L1Angular, 
        SfmTriMethod_LInfinityAngular, 
        SfmTriMethod_InverseDepthWeightedMidpoint,
        SfmTriMethod_NumTypes,
        SfmTriMethod_Default = SfmTriMethod_InverseDepthWeightedMidpoint,
        SfmTriMethod_UseDefault = -1
    }

}
