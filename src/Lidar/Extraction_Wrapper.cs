using System;
using GlobalMapper.Types;
namespace GlobalMapper.Lidar
{
    /// <summary>
    /// Class used to pass in settings for the LidarExtract function
    /// </summary>
    public struct GM_LidarExtractSetup_t
    {

        /// <summary>
        /// Extract type flags to select which types of data to extract (bit mask of GM_LidarExtractType_t)
        /// </summary>
        public GM_LidarExtractType_t32 mTypes;

        /// <summary>
        /// Flags to govern other behavior (bit mask of GM_LidarExtractFlags_t)
        /// </summary>
        public GM_LidarExtractFlags_t32 mFlags;

        /// <summary>
        /// Building vertex spacing
        /// </summary>
        public float mGridBinMultBuildings;

        /// <summary>
        /// Building units (multiple of lidar sampling spacing vs meters)
        /// </summary>
        public GM_LidarResMult_t mGridBinMultBuildingsUnits;

        /// <summary>
        /// Tree vertex spacing multiplier
        /// </summary>
        public float mGridBinMultTrees;

        /// <summary>
        /// Building floor type
        /// </summary>
        public AreaFeatureClass_t16 mBuildingFloorType;

        /// <summary>
        /// Building roof type
        /// </summary>
        public AreaFeatureClass_t16 mBuildingRoofType;

        /// <summary>
        /// Building wall type
        /// </summary>
        public AreaFeatureClass_t16 mBuildingWallType;

        /// <summary>
        /// Minimum size of building footprints to extract
        /// </summary>
        public float mBuildingMinAreaSqM;

        /// <summary>
        /// Simplify building footprints
        /// </summary>
        public bool mSimplifyFootprints;

        /// <summary>
        /// Maximum vertex distance deviation used when simplifying building footprints. Use -1.0 for automatic simplification.
        /// </summary>
        public float mBuildingSimpEps;

        /// <summary>
        /// Units for building simplification distance
        /// </summary>
        public GM_LidarResMult_t mBuildingSimpEpsUnits;

        /// <summary>
        /// Regularize building footprints
        /// </summary>
        public bool mRegularizeFootprints;

        /// <summary>
        /// Minimum number of points needed to fit a plane to point that lie in a building grid cell.
        /// </summary>
        public int mMinPointsInPlane;

        /// <summary>
        /// Maximum distance in Z of a point from a plane to consider it in that plane instead of pulling away from it to start a planar line.  Smaller values will result in finer building roofs being extracted at the expense of problems with points that are off plane( Power lines, antenna, etc.)
        /// </summary>
        public float mMaxDistanceToPlane;

        /// <summary>
        /// Create ground footprints
        /// </summary>
        public bool mCreateGroundFootprints;

        /// <summary>
        /// Pin footprint height to absolute footprint height
        /// </summary>
        public bool mPinFootprintsToHeight;

        /// <summary>
        /// Building ground footprint height.  Requires "Pin footprint height to absolute footprint height" when used.
        /// </summary>
        public float mFootprintHeight;

        /// <summary>
        /// Minimum area sq m of building ground footprints
        /// </summary>
        public float mMinFootprintAreaSqM;

        /// <summary>
        /// Not used
        /// </summary>
        public bool mPseudoMeasurementsAtPlanarIntersections;

        /// <summary>
        /// Not used
        /// </summary>
        public bool mCreateSideWalls;

        /// <summary>
        /// Create TIN with vertex RGB values sampled from aerial imagery. Part outputs need to have image drapes created in order for colors to display
        /// </summary>
        public bool mColorVertices;

        /// <summary>
        /// Not used
        /// </summary>
        public bool mIsMeshReconstructed;

        /// <summary>
        /// Not used
        /// </summary>
        public float mReconstructionRate;

        /// <summary>
        /// Not used
        /// </summary>
        public float mNormalWeight;

        /// <summary>
        /// Not used
        /// </summary>
        public int mMaxIterations;

        /// <summary>
        /// Minimum width of trees to extract
        /// </summary>
        public float mTreeMinWidthM;

        /// <summary>
        /// Maximum width of trees to extract
        /// </summary>
        public float mTreeMaxWidthM;

        /// <summary>
        /// Minimum tree height to extract
        /// </summary>
        public float mTreeMinHeightM;

        /// <summary>
        /// Create TIN with tree model instead of points. Need to have model named "user_templates/LayerModelVertex/tree.bmp" and "user_templates/LayerModelVertex/tree.shp" installed in your Global Mapper folder for this to work.
        /// </summary>
        public string mTreeModelName;

        /// <summary>
        /// Private, so it can only be set by the constructor, which sets it to PFC_TREE. It is
        /// still part of the marshaled field order.
        /// </summary>
        private PointFeatureClass_t16 mTreeType;

        /// <summary>
        /// Not used
        /// </summary>
        public double mPowerlineBinSizeM;

        /// <summary>
        /// Not used
        /// </summary>
        public double mPowerlineBinMult;

        /// <summary>
        /// The point classification types by group that will get extracted to for powerlines
        /// </summary>
        public GM_LidarClassGroup_t16 mPowerlineClassGroupMask;

        /// <summary>
        /// Maximum distance in meters that a powerline pt can be from a line extending between two points that has been identified as powerline
        /// </summary>
        public float mPowerlineMaxDistFromLineM;

        /// <summary>
        /// Maximum vertical difference between two points per meter apart in XY, beyond which a points will no longer be considered part of the same powerline. For example, a vert difference of 2 meters between two points that are 1 meter apart in XY will result in them not being considered as part of the same powerline if this is greater than 2 (2m/1 meter = 2)
        /// </summary>
        public float mPowerlineMaxVertDiffPerM;

        /// <summary>
        /// Not used
        /// </summary>
        public float mPowerlineMaxAngleDeltaDeg;

        /// <summary>
        /// Not used
        /// </summary>
        public float mPowerLineMaxGapLenM;

        /// <summary>
        /// Not used
        /// </summary>
        public float mPowerlineMinLineLenM;

        /// <summary>
        /// Not used
        /// </summary>
        public float mPowerlineMinLineSegLenM;

        /// <summary>
        /// Extraction of Poles connected to Powerline
        /// </summary>
        public double mPoleBinSizeM;

        /// <summary>
        /// Minimum number of points that a polelike object must be indexed into that spans a range of heights and horizontal angles, in order to be classified as polelike object. Larger values will result in less long skinny vertical stretches of points being missed, but might also result in some polelike objects being left out.
        /// </summary>
        public int mPoleMinSegmentCount;

        /// <summary>
        /// Minimum height of a pole. This filters out classification criteria from satisfying a pole when insulators are below transmission lines. Set this to be at least as large as the high insulator points
        /// </summary>
        public float mPoleMinHeightOfPole;

        /// <summary>
        /// Maximum XY length of a pole group for the polelike object. This is the maximum possible width of a cross arm
        /// </summary>
        public float mPoleMaxXDisOfGroup;

        /// <summary>
        /// Defaults to true in the constructor.
        /// </summary>
        public bool mPoleHighPoint;

        /// <summary>
        /// Specify the Node class to use when transmission towers. Only common choices are to specify a LAS 1.4+ point class or one of these constants:NodeClass_Tree NodeClass_WiresConductor
        /// </summary>
        public PointFeatureClass_t16 mPoleType;

        // These parameters define the settings that will govern how the operation is performed. Use the above flags logically OR
        // ed (i.e., val1 | val2 | val3)
        // together to toggle various processing options on or off. Not all options are used for all types.
        public GM_LidarExtractSetup_t(GM_LidarExtractFlags_t32 aFlags = 0)
        {
                // No extraction type is selected by default, so callers must OR in the
                // GM_LidarExtractType_t32 values they want.
                mTypes = GM_LidarExtractType_t32.LidarExtract_None;
                this.mFlags = aFlags;
                mBuildingFloorType = AreaFeatureClass_t16.AFC_BUILDING_FLOOR;
                mBuildingRoofType = AreaFeatureClass_t16.AFC_BUILDING_ROOF;
                mBuildingWallType = AreaFeatureClass_t16.AFC_BUILDING_WALL;
                mBuildingMinAreaSqM = 25;
                mMinPointsInPlane = 10;
                mMaxDistanceToPlane = .2f;

                mCreateGroundFootprints = true;
                mPinFootprintsToHeight = false;
                mSimplifyFootprints = true;
                // A simplification distance of 2 is in spacing units here because
                // mBuildingSimpEpsUnits is Spacings. For example, 0.5 spacing allows a deviation
                // of 1 unit. Setting -1.0 requests automatic simplification.
                mBuildingSimpEps = 2.0f;
                mBuildingSimpEpsUnits = GM_LidarResMult_t.LidarResMult_Spacings;
                mRegularizeFootprints = false;
                // The footprint height applies only when mPinFootprintsToHeight is true, which it
                // is not by default.
                mFootprintHeight = 0.0f;
                mMinFootprintAreaSqM = 0.0f;
                mPseudoMeasurementsAtPlanarIntersections = false;
                mCreateSideWalls = false;
                mColorVertices = false;
                mIsMeshReconstructed = false;
                mReconstructionRate = 100;
                mNormalWeight = 0.0f;
                mMaxIterations = 1000;
                // With the default Spacings units, building vertex spacing is 4 times the point
                // spacing. For example, 0.5 spacing gives 2 units.
                mGridBinMultBuildings = 4.0f;
                mGridBinMultBuildingsUnits = GM_LidarResMult_t.LidarResMult_Spacings;
                mGridBinMultTrees = 2.5f;
                mTreeMinWidthM = 3;
                mTreeMaxWidthM = 20;
                mTreeMinHeightM = 4;
                // A null tree model name keeps the point output rather than a model TIN.
                mTreeModelName = null;
                mTreeType = PointFeatureClass_t16.PFC_TREE;
                mPowerlineBinSizeM = 1;
                mPowerlineBinMult = 3;
                // Extracts from the powerline class group by default. This is a group mask, not a
                // single class.
                mPowerlineClassGroupMask = GM_LidarClassGroup_t16.GM_LidarGroup_Powerline;
                mPowerlineMaxDistFromLineM = .2f;
                // 0.55 per meter means two points 2 m apart in XY may differ by up to 1.1 m in Z
                // and still be treated as the same line.
                mPowerlineMaxVertDiffPerM = .55f;
                mPowerlineMaxAngleDeltaDeg = 6.0f;
                mPowerLineMaxGapLenM = 10.0f;
                mPowerlineMinLineLenM = 4.0f;
                mPowerlineMinLineSegLenM = .2f;
                mPoleBinSizeM = .1;
                mPoleMinSegmentCount = 200;
                mPoleMinHeightOfPole = 4;
                mPoleMaxXDisOfGroup = 4;
                mPoleHighPoint = true;
                mPoleType = PointFeatureClass_t16.PFC_TOWER;

        }

    };
    /// <summary>
    /// Structure used to return the output of a line extraction
    /// </summary>
    public struct GM_LidarExtractOutput_t
    {
        /// <summary>
        /// Layers created during the extraction process
        /// </summary>
        public GM_LayerList_t mExtractedLayers;
        /// <summary>
        /// The extracted layer list defaults to null, so the output struct starts empty until the
        /// extraction fills it.
        /// </summary>
        public GM_LidarExtractOutput_t(GM_LayerList_t aExtractedLayers = null)
        {
            mExtractedLayers = aExtractedLayers;
        }

        /// <summary>
        /// Adds each layer the native side made to mExtractedLayers, when there is a list.
        /// </summary>
        internal void AddLayers(IntPtr[] aLayers)
        {
            foreach (IntPtr layer in aLayers)
            {
                if (layer != IntPtr.Zero && mExtractedLayers != null)
                    mExtractedLayers.Add(new GM_Layer_t(layer, true));
            }
        }
    };
}
