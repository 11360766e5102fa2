using System;

namespace GlobalMapper
{
    /// <summary>
    /// Holds the settings for a spatial operation and converts them to and from the unmanaged
    /// layout used by the library.
    /// </summary>
    public class GM_SpatialOps_Params_t
    {
        //filter on feature types in first layer
        public GM_FeatureFilters_t8 mFeatureTypes1;

        //filter on feature types from second layer
        public GM_FeatureFilters_t8 mFeatureTypes2;

        //what kind of results should be returned for Predicate
        public GM_PredicateResultTargets_t8 mPredicateResultTarget;

        //name for new result layer (leave empty to skip making result layer)
        public string mResultLayerName;

        //if mPredicateResultTarget is PredicateResult_ReturnFeatures then this will contain the matching features from the first layer
        public Types.GM_FoundFeatureResults_t mResultFeatures;

        //index of new result layer or 0 if no new result layer made
        public IntPtr mResultLayer;

        //filter on feature types in the new result layer
        public GM_FeatureFilters_t8 mResultFeatureTypes;

        //true if the result layer should be temporary (i.e. unless added to a workspace it won't be saved/appear in Global Mapper)
        public bool mResultLayerIsTemp;

        //selects how to deal with any errors within this operation
        public GM_SpatialOps_Errorhandling_t8 mErrorHandling;

        //if true, any found invalid shapes (such as self-intersecting polygons) will have repairs attempted on them
        public bool mAttemptRepair;

        //if non NULL, errors are passed to this callback instead of being reported to the normal Global Mapper log window
        public Types.GM_MessageCallbackDef mLogCallback;

        //constructor
        internal GM_SpatialOps_Params_t(GM_SpatialOps_Params_um umSpatialOpsParams)
        {
            mFeatureTypes1 = umSpatialOpsParams.umFeatureTypes1;
            mFeatureTypes2 = umSpatialOpsParams.umFeatureTypes2;
            mPredicateResultTarget = umSpatialOpsParams.umPredicateResultTarget;
            // A null name pointer from the library becomes an empty string, so callers never see
            // null here, and empty already means no result layer is made.
            if(umSpatialOpsParams.umResultLayerName != IntPtr.Zero)
            {
                // The name is read as an ANSI string, so characters outside the current code page
                // may not come through unchanged.
                mResultLayerName = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(umSpatialOpsParams.umResultLayerName);
            }
            else
            {
                mResultLayerName = "";
            }
            // This wraps the unmanaged result set so it can be read from managed code.
            mResultFeatures = new Types.GM_FoundFeatureResults_t(umSpatialOpsParams.umResultFeatures);
            mResultLayer = umSpatialOpsParams.umResultLayer;
            mResultFeatureTypes = umSpatialOpsParams.umResultFeatureTypes;
            // The library stores flags as bytes, and any nonzero value counts as true, not only 1.
            mResultLayerIsTemp = umSpatialOpsParams.umResultLayerIsTemp != 0;
            mErrorHandling = umSpatialOpsParams.umErrorHandling;
            mAttemptRepair = umSpatialOpsParams.umAttemptRepair != 0;
            mLogCallback = umSpatialOpsParams.umLogCallback;
        }

        //constructor
        public GM_SpatialOps_Params_t(string aResultLayerName = "")
        {
            // By default every feature type is included from both layers, matching features are
            // returned, and an error halts the operation.
            mFeatureTypes1 = GM_FeatureFilters_t8.FilterIncludeAll;
            mFeatureTypes2 = GM_FeatureFilters_t8.FilterIncludeAll;
            mPredicateResultTarget = GM_PredicateResultTargets_t8.PredicateResult_ReturnFeatures;
            mResultLayerName = aResultLayerName;
            // Zero means no result layer exists yet. It stays zero unless a layer is made.
            mResultLayer = IntPtr.Zero;
            mResultFeatureTypes = GM_FeatureFilters_t8.FilterIncludeAll;
            mResultLayerIsTemp = false;
            mErrorHandling = GM_SpatialOps_Errorhandling_t8.SpatialOps_OnErrorHalt;
            mAttemptRepair = false;
            mLogCallback = null;
            // The result set starts from an empty unmanaged value, so it is never null even before
            // an operation runs.
            mResultFeatures = new Types.GM_FoundFeatureResults_t(new Types.GM_FoundFeatureResults_um());
        }

        //take back the results the engine wrote into the unmanaged form
        internal void GetOutputs(GM_SpatialOps_Params_um aParamsUm)
        {
            mResultFeatures = new Types.GM_FoundFeatureResults_t(aParamsUm.umResultFeatures);
            mResultLayer = aParamsUm.umResultLayer;
        }

        //convert to unmanaged form recognizable by Global Mapper
        internal GM_SpatialOps_Params_um ToUMSpatialOpsParams()
        {
            var lSpatialOpsParamsUm = new GM_SpatialOps_Params_um();
            lSpatialOpsParamsUm.umFeatureTypes1 = mFeatureTypes1;
            lSpatialOpsParamsUm.umFeatureTypes2 = mFeatureTypes2;
            lSpatialOpsParamsUm.umPredicateResultTarget = mPredicateResultTarget;
            lSpatialOpsParamsUm.umResultLayerName = IntPtr.Zero;
            lSpatialOpsParamsUm.umResultLayer = mResultLayer;
            lSpatialOpsParamsUm.umResultFeatureTypes = mResultFeatureTypes;
            // Flags are written back as exactly 0 or 1 to match the byte fields of the unmanaged
            // layout.
            lSpatialOpsParamsUm.umResultLayerIsTemp = (mResultLayerIsTemp ? (byte)1 : (byte)0);
            lSpatialOpsParamsUm.umErrorHandling = mErrorHandling;
            lSpatialOpsParamsUm.umAttemptRepair = (mAttemptRepair ? (byte)1 : (byte)0);
            lSpatialOpsParamsUm.umLogCallback = mLogCallback;
            return lSpatialOpsParamsUm;
        }
    }
}
