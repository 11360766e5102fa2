using System;
using System.Linq;
using System.Runtime.InteropServices;
using GlobalMapper;
using GlobalMapper.Types;

namespace GlobalMapper
{
    public enum GM_FeatureFilters_t8 : byte
    {
        FilterIncludeAreas = 1 << 0,  //!< include area features
        FilterIncludeLines = 1 << 1,  //!< include line features
        FilterIncludePoints = 1 << 2,  //!< include point features
        FilterIncludeAll = FilterIncludeAreas | FilterIncludeLines | FilterIncludePoints, //!< include all features
        /// <summary>
        /// Bit 3 is skipped, so FilterIncludeAll (7) does not include FilterIncludeOnlySelected
        /// (16).
        /// </summary>
        FilterIncludeOnlySelected = 1 << 4  //!< Only apply the operation to selected features
    };

    public enum GM_FeatureGrouping_t8 : byte
    {
        GroupingNone = 0,
        GroupingPartition = 1,
        GroupingAll = 2
    };

    public enum GM_PredicateResultTargets_t8 : byte
    {
        PredicateResult_CreateNewSelection = 0,	/*!< Add the features that pass the predicate tests to a new selection that replaces any other
                                                                             selection */
        PredicateResult_AddToSelection,		/*!< Add the features that pass the predicate tests to an existing selection, if there is one, otherwise
                                                                             make a new selection of just the features. */
        PredicateResult_RemoveFromSelection,	/*!< Remove the features that pass the predicate tests from an existing selection, which creates a new selection. */
        PredicateResult_CreateNewLayer,		/*!< Create a new layer for the result */
        PredicateResult_ReturnFeatures,		/*!< Return the features that pass the predicate in an array of arrays */
        PredicateResult_InvertSelection		/*!< Invert the selection of the features */
    };

    /// <summary>
    /// These are distinct bits, so several predicates can be combined in one mask.
    /// </summary>
    public enum GM_SpatialPredicates_t16 : ushort
    {
        SpatialPredicates_Intersects = 1,
        SpatialPredicates_Overlaps = 2,
        SpatialPredicates_Touches = 4,
        SpatialPredicates_Contains = 8,
        SpatialPredicates_IsEqual = 16,
        SpatialPredicates_IsWithin = 32,
        SpatialPredicates_IsDisjoint = 64,
    }

    public enum GM_SpatialOperations_t8 : byte
    {
        SpatialOps_Intersection = 0,	/*!< Interesection of two layers */
        SpatialOps_Union,			/*!< Union of two layers */
        SpatialOps_Difference,		/*!< Difference of two layers */
        SpatialOps_SymmetricDifference	/*!< Symmetric difference of two layers */
    }

    /// <summary>
    /// These are plain sequential values rather than bit flags, so they cannot be combined.
    /// </summary>
    public enum GM_SpatialTransforms_t16 : ushort
    {
        SpatialTransform_MBR = 1,
        SpatialTransform_Center = 2,
        SpatialTransform_ConvexHull = 3,
        SpatialTransform_ConcaveHull = 4,
        SpatialTransform_Buffer = 5,
        SpatialTransform_Centroid = 6,
        SpatialTransform_Circle = 7
    }

    /// <summary>
    /// The implicit values are Halt = 0, Skip = 1 and Ignore = 2.
    /// </summary>
    public enum GM_SpatialOps_Errorhandling_t8 : byte
    {
        SpatialOps_OnErrorHalt,		/*!< Halt execution on error */
        SpatialOps_OnErrorSkip,		/*!< Skip and continue execution when error is encountered. */
        SpatialOps_OnErrorIgnore	/*!< Use original feature polygon when errors are encountered. */
    }

    /// <summary>
    /// Field order must match the native struct. umResultLayerIsTemp and umAttemptRepair carry
    /// Booleans as bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct GM_SpatialOps_Params_um
    {
        public GM_FeatureFilters_t8 umFeatureTypes1; //!< Indicates which features from the first layer to LIMIT consideration of (i.e. to perform the spatial predicate tests on)
        public GM_FeatureFilters_t8 umFeatureTypes2; //!< Indicates which features from the second layer to LIMIT consideration of (i.e. to perform the spatial predicate tests on)
        public GM_PredicateResultTargets_t8 umPredicateResultTarget;			//!< Indicates where to put the result features
        public IntPtr umResultLayerName; //!< the name to use for an output layer, if umPredicateResultTarget is set to GM_PredicateResultTargets_t8.PredicateResult_CreateNewLayer.
        public GM_FoundFeatureResults_um umResultFeatures; //!< On return, the features found
        public IntPtr umResultLayer; //!< If not NULL, contains the layer for the results
        public GM_FeatureFilters_t8 umResultFeatureTypes; //!< the type of features that is possible to put in the result layer (so we know what class to make it)
        public byte umResultLayerIsTemp;//!< Indicates whether the output layer is temporary
        public GM_SpatialOps_Errorhandling_t8 umErrorHandling;
        public byte umAttemptRepair;
        public GM_MessageCallbackDef umLogCallback;
    }

    /// <summary>
    /// Native callback for child layer operations. The layers and user data arrive as raw pointers.
    /// </summary>
    internal delegate void UM_ChildLayerOpCallbackFunc(IntPtr aChildLayer, GM_ChildLayerOp_t8 aChildLayerOp, IntPtr aParentLayer, IntPtr aUserData, IntPtr aReserved);

    /// <summary>
    /// Native callback asking for a projection. The projection goes back as the native structure.
    /// </summary>
    internal delegate byte UM_QueryProjectionCallbackDef(out GM_Projection_um aProj, GM_Point_t aInitialPos, out GM_ElevUnits_t8 aElevUnits);
}
