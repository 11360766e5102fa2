/*
 * Groups the settings for this setup: names of the elevation, land cover and image data sets,
 * names of the output files and the roughness table, the maximum X and Y node counts, and a
 * contour interval; a default instance has null strings and zero numbers.
 */
using System;

namespace GlobalMapper.Types
{
    public struct GM_WindsimArtifactSetup_t
    {
        public string mElevDataSetName;
        public string mLandCoverDataSetName;
        public string mImageDataSetName;
        public string mOutputGwsFileName;
        public string mOutputMapFileName;
        public string mOutputImageFileName;
        public string mRoughnessTableName;
        public Int32 mMaxNumberOfNodesX;
        public Int32 mMaxNumberOfNodesY;
        public float mContourIntervalM;
    };
}
