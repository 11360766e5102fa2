using System;
using System.Drawing;

namespace GlobalMapper.Types
{
    /// <summary>
    /// Managed form of a line draw style. It is converted to and from GM_LineStyle_um. A pen width
    /// of 0 hands width control to other settings, such as mFixedWidthMeters.
    /// </summary>
    public class GM_LineStyle_t
    {
        /// <summary>
        /// Draw style for the line
        /// </summary>
        public GM_PenStyle_t16 mPenStyle;

        /// <summary>
        /// Pen width in pixels, or zero to use another drawing method (e.g. image lines)
        /// </summary>
        public UInt16 mPenWidth;

        /// <summary>
        /// Color for the line
        /// </summary>
        public Color mPenColor;

        /// <summary>
        /// Draw label for this line on the line itself instead of right above it.
        /// </summary>
        public bool mDrawLabelOnLine;

        /// <summary>
        /// Extra drawing info, currently used only if mPenStyle is a pattern line style.
        /// </summary>
        public Byte mExtraStyleData;
        /// <summary>
        /// The segment on which to draw the label. Zero for default (middle) segment.
        /// </summary>
        public Int32 mLabelSegment;

        /// <summary>
        /// Width in meters of a fixed width line (mPenWidth must be 0 for this to have any effect)
        /// </summary>
        public float mFixedWidthMeters;

        /// <summary>
        /// Background pen width in pixels for the line, or zero for no background line
        /// </summary>
        public UInt16 mBgPenWidth;

        /// <summary>
        /// Color for the background line
        /// </summary>
        public Color mBgPenColor;

        /// <summary>
        /// Enable label drawing for the line
        /// </summary>
        public bool mDrawLabel;

        /// <summary>
        /// Enable drawing of labels even if line features are not visible.
        /// </summary>
        public bool mDrawLabelAlways;

        /// <summary>
        /// Line font definition
        /// </summary>
        public GM_FontDef_t mFont;


        #region static methods
        /// <summary>
        /// Retrieve the current drawing style for the given line feature 
        /// </summary>
        /// <param name="aFeatureClass">The feature class to query</param>
        /// <param name="aLineStyle">The returned style</param>
        /// <returns>GM_NONE if successful</returns>
        public static GM_Error_t32 GetLineFeatureClassDrawStyle(
            LineFeatureClass_t16 aFeatureClass,
            out GM_LineStyle_t aLineStyle)
        {
            // The style comes from GM_Utility. Only trust aLineStyle when the call returns
            // GM_NONE.
            return GM_Utility.GetLineFeatureClassDrawStyle(aFeatureClass, out aLineStyle);
        }

        /// <summary>
        /// Add a new line class to use. Any feature with this class ID will be
        /// drawn using the given draw style. 
        /// </summary>
        /// <param name="aName">The name to display in the user custom class dialog</param>
        /// <param name="aStyle"></param>
        /// <param name="aFeatureCode">A unique integer (not one you have already used in this 
        /// function to prevent conflicts). You can use this class ID when setting the class on 
        /// features added to a feature layer. Class IDs which are zero or 256 visible devices up are 
        /// invalid but can still be returned by this function.</param>
        /// <returns>GM_NONE on success</returns>
        public static GM_Error_t32 AddCustomLineClass(
            string aName,
            GM_LineStyle_t aStyle,
            out LineFeatureClass_t16 aFeatureCode)
        {
            // The returned ID is to be used as the class on line features. Check the result code
            // before storing it.
            return GM_Utility.AddCustomLineClass(aName, aStyle, out aFeatureCode);
        }


        /// <summary>
        /// Prompt the user to choose a line drawing style
        /// </summary>
        /// <param name="aLineStyle">The style selected by the user. The mFont 
        /// and mDrawLabel settings are unchanged from their current values.</param>
        /// <returns></returns>
        public static GM_Error_t32 SelectLineStyle(
            out GM_LineStyle_t aLineStyle)
        {
            // The out value only holds a user choice when the call returns GM_NONE.
            return GM_Utility.SelectLineStyle(out aLineStyle);
        }

        /// <summary>
        /// Adjustment/configuration of line features class drawing styles
        /// </summary>
        /// <param name="aFeatureClass"></param>
        /// <param name="aLineStyle"></param>
        /// <returns></returns>
        public static GM_Error_t32 SetLineFeatureClassDrawStyle(
            LineFeatureClass_t16 aFeatureClass,
            GM_LineStyle_t aLineStyle)
        {
            // The change affects every line feature whose class is aFeatureClass.
            return GM_Utility.SetLineFeatureClassDrawStyle(aFeatureClass, aLineStyle);
        }
        #endregion

        #region constructors
        //! Constructor.
        /*!
        \param aLineStyle
        */
        internal GM_LineStyle_t(GM_LineStyle_um aLineStyle)
        {
            // Every native field is copied, so a round trip through ToUMLineStyle keeps all
            // settings, including the background pen and the label segment.
            mPenStyle = aLineStyle.umPenStyle;
            mPenWidth = aLineStyle.umPenWidth;
            // ABGR integers become Color values here. Both the foreground and background colors
            // need this conversion.
            mPenColor = GM_Utility.AbgrToColor(aLineStyle.umPenColor);
            mDrawLabel = Convert.ToBoolean(aLineStyle.umDrawLabel);
            mDrawLabelAlways = Convert.ToBoolean(aLineStyle.umDrawLabelAlways);
            // Byte flags become bools. Any nonzero value means true.
            mDrawLabelOnLine = Convert.ToBoolean(aLineStyle.umDrawLabelOnLine);
            mExtraStyleData = aLineStyle.umExtraStyleData;
            mFont = new GM_FontDef_t(aLineStyle.umFont);
            mLabelSegment = aLineStyle.umLabelSegment;
            mFixedWidthMeters = aLineStyle.umFixedWidthMeters;
            mBgPenWidth = aLineStyle.umBgPenWidth;
            mBgPenColor = GM_Utility.AbgrToColor(aLineStyle.umBgPenColor);
        }

        //! Constructor.
        public GM_LineStyle_t()
        {
            mPenStyle = GM_PenStyle_t16.PEN_SOLID;
            // A width of 0 is also the value that turns on mFixedWidthMeters. Here that width is 0
            // too, so the line draws at neither a pixel width nor a meter width until one is set.
            mPenWidth = 0;
            mPenColor = new Color();
            mDrawLabel = false;
            mDrawLabelAlways = false;
            mDrawLabelOnLine = false;
            mExtraStyleData = 0;
            // mFont must stay non-null, because ToUMLineStyle dereferences it.
            mFont = new GM_FontDef_t();
            mLabelSegment = 0;
            mFixedWidthMeters = 0F;
            // A background width of 0 means no background line is drawn.
            mBgPenWidth = 0;
            mBgPenColor = new Color();
        }
        #endregion

        #region public methods
        //! Converts a GM_LineStyle_t to a GM_LineStyle_um.
        /*!
        \returns A GM_LineStyle_um
        */
        internal GM_LineStyle_um ToUMLineStyle()
        {
            // This builds a fresh native struct. The field set must match the constructor that
            // takes GM_LineStyle_um, or settings are lost on a round trip.
            GM_LineStyle_um lineStyle = new GM_LineStyle_um();

            lineStyle.umPenStyle = mPenStyle;
            lineStyle.umPenWidth = mPenWidth;
            // ColorToAbgr packs Color into the native ABGR form. The same call is used for
            // mBgPenColor below.
            lineStyle.umPenColor = GM_Utility.ColorToAbgr(mPenColor, true);
            lineStyle.umDrawLabel = Convert.ToByte(mDrawLabel);
            lineStyle.umDrawLabelAlways = Convert.ToByte(mDrawLabelAlways);
            lineStyle.umDrawLabelOnLine = Convert.ToByte(mDrawLabelOnLine);
            lineStyle.umExtraStyleData = mExtraStyleData;
            // This throws if mFont was set to null.
            lineStyle.umFont = mFont.ToUMFont();
            lineStyle.umLabelSegment = mLabelSegment;
            lineStyle.umFixedWidthMeters = mFixedWidthMeters;
            lineStyle.umBgPenWidth = mBgPenWidth;
            lineStyle.umBgPenColor = GM_Utility.ColorToAbgr(mBgPenColor, true);

            return lineStyle;
        }
        #endregion
    }
}
