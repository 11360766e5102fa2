using System;
using System.Drawing;

namespace GlobalMapper.Types
{
    /// <summary>
    /// Managed form of an area draw style. The internal constructor and ToUMAreaStyle convert it to
    /// and from GM_AreaStyle_um, which the native engine reads.
    /// </summary>
    public class GM_AreaStyle_t
    {
        /// <summary>
        /// Draw style for polygon borders
        /// </summary>
        public GM_PenStyle_t16 mBorderPenStyle;

        /// <summary>
        /// Width in pixels for solid polygon borders
        /// </summary>
        public UInt16 mBorderPenWidth;

        /// <summary>
        /// CvtColorAbgrToSystemDrawingColor color for polygon borders
        /// </summary>
        public Color mBorderPenColor;

        /// <summary>
        /// CvtColorAbgrToSystemDrawingColor color for polygon interiors
        /// </summary>
        public Color mBrushColor;

        /// <summary>
        /// Draw style for polygon interiors
        /// </summary>
        public GM_BrushStyle_t16 mBrushStyle;

        /// <summary>
        /// Enable drawing of polygon labels
        /// </summary>
        public bool mDrawLabel;

        /// <summary>
        /// Enable drawing of polygon labels even if polygons features are 
        /// not visible.
        /// </summary>
        public bool mDrawLabelAlways;

        /// <summary>
        /// Polygon font definition
        /// </summary>
        public GM_FontDef_t mFont;

        #region static methods

        //!  Retrieve the current drawing style for the given area feature 
        /*!
        \param featureClass The GM_AreaFeatureClass_t16 referencing the area feature class 
        you wish to retrieve
        \param areaStyle Reference to a variable that will return the draw style 
        information for the given area feature class.
        \return GM_NONE if successful
        */
        public static GM_Error_t32 GetAreaFeatureClassDrawStyle(
            AreaFeatureClass_t16 aFeatureClass,
            out GM_AreaStyle_t aAreaStyle)
        {
            // The style is built by GM_Utility. When the call does not return GM_NONE, do not rely
            // on the contents of aAreaStyle.
            return GM_Utility.GetAreaFeatureClassDrawStyle(aFeatureClass, out aAreaStyle);
        }

        /// <summary>
        /// Add a new area class to use. Any feature with this class ID will be
        /// drawn using the given draw style. 
        /// </summary>
        /// <param name="aName">The name to display in the user custom class dialog</param>
        /// <param name="aStyle"></param>
        /// <param name="aFeatureCode">A unique integer (not one you have already used in this 
        /// function to prevent conflicts). You can use this class ID when setting the class on 
        /// features added to a feature layer. Class IDs which are zero or 256 visible devices up are 
        /// invalid but can still be returned by this function.</param>
        /// <returns></returns>
        public static GM_Error_t32 AddCustomAreaClass(
            string aName,
            GM_AreaStyle_t aStyle,
            out AreaFeatureClass_t16 aFeatureCode)
        {
            // This wrapper does no checking itself. A returned class ID may still be out of range,
            // so check both the error code and aFeatureCode before using the ID.
            return GM_Utility.AddCustomAreaClass(aName, aStyle, out aFeatureCode);
        }

        /// <summary>
        /// Prompt the user to choose a polygon drawing style
        /// </summary>
        /// <param name="aAreaStyle">The style selected by the user. The mFont 
        /// and mDrawLabel settings are unchanged from their current values.</param>
        /// <returns>GM_NONE, GM_ERROR_USER_CANCELED, or GM_ERROR_INVALID_HANDLE 
        /// if there is no active 2D view</returns>
        public static GM_Error_t32 SelectAreaStyle(
            out GM_AreaStyle_t aAreaStyle)
        {
            // On GM_ERROR_USER_CANCELED or GM_ERROR_INVALID_HANDLE the out value holds no user
            // choice. Check the result first.
            return GM_Utility.SelectAreaStyle(out aAreaStyle);
        }

        /// <summary>
        /// Adjustment/configuration of area feature class drawing styles
        /// </summary>
        /// <param name="aFeatureClass"></param>
        /// <param name="aAreaStyle"></param>
        /// <returns></returns>
        public static GM_Error_t32 SetAreaFeatureClassDrawStyle(
            AreaFeatureClass_t16 aFeatureClass,
            GM_AreaStyle_t aAreaStyle)
        {
            // The change applies to every feature of aFeatureClass, not only to features added
            // later.
            return GM_Utility.SetAreaFeatureClassDrawStyle(aFeatureClass, aAreaStyle);
        }

        //! Add a custom brush style
        /*!
        \param aImageFilename Path to the filename of the image to be used as the brush pattern
        \param aName 
        \param aStyleVal
        */
        public static GM_Error_t32 AddCustomBrushStyle(
            string aImageFilename,
            string aStyleName,
            out GM_BrushStyle_t16 aStyleVal)
        {
            // aStyleVal is the value to put in mBrushStyle so that areas use the image pattern.
            return GM_Utility.AddCustomBrushStyle(aImageFilename, aStyleName, out aStyleVal);
        }

        //! Remove a custom brush style
        /*!
        \param aBrushName The name of the brush to remove
        */
        public static GM_Error_t32 RemoveCustomBrushStyle(string aBrushName)
        {
            return GM_Utility.RemoveCustomBrushStyle(aBrushName);
        }
        #endregion

        #region constructors
        //! Constructor.
        /*!
        \param aAreaStyle
        */
        internal GM_AreaStyle_t(GM_AreaStyle_um aAreaStyle)
        {
            // Pen and brush style enums are copied as they are. Only the colors and flags need
            // converting between the native and managed forms.
            mBorderPenStyle = aAreaStyle.umBorderPenStyle;
            mBorderPenWidth = aAreaStyle.umBorderPenWidth;
            // Native colors are packed ABGR integers. AbgrToColor turns them into
            // System.Drawing.Color, and ToUMAreaStyle reverses this with ColorToAbgr.
            mBorderPenColor = GM_Utility.AbgrToColor(aAreaStyle.umBorderPenColor);
            mBrushColor = GM_Utility.AbgrToColor(aAreaStyle.umBrushColor);
            mBrushStyle = aAreaStyle.umBrushStyle;
            // Native flags are bytes. Any nonzero value reads as true.
            mDrawLabel = Convert.ToBoolean(aAreaStyle.umDrawLabel);
            mDrawLabelAlways = Convert.ToBoolean(aAreaStyle.umDrawLabelAlways);
            mFont = new GM_FontDef_t(aAreaStyle.umFont);
        }

        //! Constructor.
        public GM_AreaStyle_t()
        {
            // Defaults give a solid border of width 0 and a BRUSH_NULL interior. new Color() is
            // the empty color, so set the colors before using this style for drawing.
            mBorderPenStyle = GM_PenStyle_t16.PEN_SOLID;
            mBorderPenWidth = 0;
            mBorderPenColor = new Color();
            mBrushColor = new Color();
            mBrushStyle = GM_BrushStyle_t16.BRUSH_NULL;
            mDrawLabel = false;
            mDrawLabelAlways = false;
            // mFont is never left null, because ToUMAreaStyle calls mFont.ToUMFont() without a
            // null check.
            mFont = new GM_FontDef_t();
        }
        #endregion

        #region public methods
        //! Converts a GM_AreaStyle_t to a GM_AreaStyle_um.
        /*!
        \returns A GM_AreaStyle_um
        */
        internal GM_AreaStyle_um ToUMAreaStyle()
        {
            // A new native struct is filled on every call, so changes made to it later do not
            // reach this object.
            GM_AreaStyle_um areaStyle = new GM_AreaStyle_um();
            areaStyle.umBorderPenStyle = mBorderPenStyle;
            areaStyle.umBorderPenWidth = mBorderPenWidth;
            areaStyle.umBorderPenColor = GM_Utility.ColorToAbgr(mBorderPenColor, true);
            areaStyle.umBrushColor = GM_Utility.ColorToAbgr(mBrushColor, true);
            areaStyle.umBrushStyle = mBrushStyle;
            // Convert.ToByte maps the flags to 0 or 1 for the native byte fields.
            areaStyle.umDrawLabel = Convert.ToByte(mDrawLabel);
            areaStyle.umDrawLabelAlways = Convert.ToByte(mDrawLabelAlways);
            // If mFont was set to null after construction, this line throws
            // NullReferenceException.
            areaStyle.umFont = mFont.ToUMFont();

            return areaStyle;
        }
        #endregion
    }
}
