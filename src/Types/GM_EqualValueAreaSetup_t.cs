using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
    /// <summary>
    /// Settings for generating areas over runs of equal values.
    /// </summary>
    public class GM_EqualValueAreaSetup_t
    {
        public GM_EqualValueAreaFlags_t32 mFlags;
        public string mValAttrName;
        public AreaFeatureClass_t16 mAreaType;
        public int mColorDist;
        public double mElevDist;
        public double mSlopeDist;
        /// <summary>
        /// Bounds to analyze, or null for the whole layer.
        /// </summary>
        public GM_Rectangle_t mBounds;
        /// <summary>
        /// Colours to make areas for, or null for all colours.
        /// </summary>
        public Color[] mColorList;
        public string mValAttrFormat;
        public string mLayerDesc;
        public double mElevRangeHigh;
        public double mElevRangeLow;
        public double mMinHoleSizeSqM;
        public double mMinAreaSizeSqM;
        public double mSimplifyMult;
        public byte mSmoothCount;

        /// <summary>
        /// Builds the native struct. The colour list is copied into a CoTaskMem block of ABGR
        /// values that this wrapper does not free.
        /// </summary>
        internal GM_EqualValueAreaSetup_um ToUMParams()
        {
            GM_EqualValueAreaSetup_um umSetup = new GM_EqualValueAreaSetup_um();
            umSetup.umFlags = mFlags;
            umSetup.umValAttrName = mValAttrName;
            umSetup.umAreaType = mAreaType;
            umSetup.umColorDist = mColorDist;
            umSetup.umElevDist = mElevDist;
            umSetup.umSlopeDist = mSlopeDist;
            umSetup.umBounds = (mBounds == null) ? new GM_Rectangle_um() : mBounds.ToUMRectangle();
            umSetup.umColorList = IntPtr.Zero;
            umSetup.umColorListSize = 0;
            if (mColorList != null)
            {
                umSetup.umColorList = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(UInt32)) * mColorList.Length);
                for (int x = 0; x < mColorList.Length; x++)
                    Marshal.WriteInt32(umSetup.umColorList, x * Marshal.SizeOf(typeof(UInt32)), GM_Utility.ColorToAbgrInt32(mColorList[x], true));
                umSetup.umColorListSize = Convert.ToUInt32(mColorList.Length);
            }
            umSetup.umValAttrFormat = mValAttrFormat;
            umSetup.umLayerDesc = mLayerDesc;
            umSetup.umElevRangeHigh = mElevRangeHigh;
            umSetup.umElevRangeLow = mElevRangeLow;
            umSetup.umMinHoleSizeSqM = mMinHoleSizeSqM;
            umSetup.umMinAreaSizeSqM = mMinAreaSizeSqM;
            umSetup.umSimplifyMult = mSimplifyMult;
            umSetup.umSmoothCount = mSmoothCount;
            return umSetup;
        }
    }
}
