namespace GlobalMapper.Types
{
    /// <summary>
    /// Bounds in projected units; callers are expected to keep Min no greater than Max. A new
    /// rectangle is all zeros.
    /// </summary>
    public class GM_Rectangle_t
    {
        public double mMinX;

        public double mMinY;

        public double mMaxX;

        public double mMaxY;

        public GM_Rectangle_t()
        {
        }

        internal GM_Rectangle_t(GM_Rectangle_um umRect)
        {
            mMinX = umRect.umMinX;
            mMinY = umRect.umMinY;
            mMaxX = umRect.umMaxX;
            mMaxY = umRect.umMaxY;
        }

        internal GM_Rectangle_um ToUMRectangle()
        {
            GM_Rectangle_um umRect = new GM_Rectangle_um();
            umRect.umMinX = mMinX;
            umRect.umMinY = mMinY;
            umRect.umMaxX = mMaxX;
            umRect.umMaxY = mMaxY;
            return umRect;
        }
    }
}
