/*
 * A pixel rectangle given by its four edges, which ToUMPixelRect copies as given into the
 * unmanaged form.
 */
namespace GlobalMapper.Types
{
    public class GM_PixelRect_t
    {
        public int mLeft;

        public int mRight;

        public int mTop;

        public int mBottom;

        /// <summary>
        /// No ordering of left against right or top against bottom is checked.
        /// </summary>
        internal GM_PixelRect_um ToUMPixelRect()
        {
            GM_PixelRect_um umRect = new GM_PixelRect_um();
            umRect.umLeft = mLeft;
            umRect.umRight = mRight;
            umRect.umTop = mTop;
            umRect.umBottom = mBottom;
            return umRect;
        }
    }
}
