using System;

namespace GlobalMapper.Types
{
    /// <summary>
    /// Settings for a roughness grid made from a land cover layer.
    /// </summary>
    public class GM_RoughnessGridParams_t
    {
        public GM_RoughnessTable_t mTable;
        public GM_RoughnessGridFlags_t32 mFlags;
        /// <summary>
        /// Bounds of the grid, or null for the bounds of the land cover layer.
        /// </summary>
        public GM_Rectangle_t mBounds;
        public string mDesc;
        public double mXSpacing;
        public double mYSpacing;
        public bool mCreateAreas;

        internal GM_RoughnessGridParams_um ToUMRough()
        {
            GM_RoughnessGridParams_um umParams = new GM_RoughnessGridParams_um();
            umParams.umTable = mTable;
            umParams.umFlags = mFlags;
            umParams.umBounds = (mBounds == null) ? new GM_Rectangle_um() : mBounds.ToUMRectangle();
            umParams.umDesc = mDesc;
            umParams.umXSpacing = mXSpacing;
            umParams.umYSpacing = mYSpacing;
            umParams.umCreateAreas = Convert.ToByte(mCreateAreas);
            return umParams;
        }
    }
}
