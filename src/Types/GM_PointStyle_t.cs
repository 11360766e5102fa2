using System;

namespace GlobalMapper.Types
{
    /// <summary>
    /// Managed form of a point draw style. It is converted to and from GM_PointStyle_um. An empty
    /// mSymbolName means no symbol is drawn.
    /// </summary>
    public class GM_PointStyle_t
    {
        /// <summary>
        /// Name of the symbol to draw at this point, or a zero length string 
        /// for no symbol
        /// </summary>
        public string mSymbolName;

        /// <summary>
        /// Symbol rotation in degrees in the counter clockwise direction
        /// </summary>
        public UInt16 mRotation;

        /// <summary>
        /// Symbol scaling factor, generally 1.0
        /// </summary>
        public float mScale;

        /// <summary>
        /// Enable drawing of labels for this point feature type
        /// </summary>
        public bool mDrawLabel;

        /// <summary>
        /// Enable drawing of labels even if point feature is not visible.
        /// </summary>
        public bool mDrawLabelAlways;

        /// <summary>
        /// Point font definition
        /// </summary>
        public GM_FontDef_t mFont;

        #region static methods

        //! Retrieve a list of available point symbol names
        /*! 
        \return List of item names
         */
        public static string[] GetAvailableSymbolNames()
        {
            // The returned names are the valid values for mSymbolName, including symbols
            // registered through AddCustomSymbol.
            return GM_Utility.GetAvailableSymbolNames();
        }


        //! Retrieve the current drawing style for the given point feature class
        /*!
        \param aFeatureClass The GM_PointFeatureClass_t16 referencing the point feature class 
        you wish to retrieve
        \param aPointStyle Reference to a variable that will return the draw style 
        information for the given point feature class.
        \return GM_NONE if successful
        */
        public static GM_Error_t32 GetPointFeatureClassDrawStyle(
            PointFeatureClass_t16 aFeatureClass,
            out GM_PointStyle_t aPointStyle)
        {
            // The style comes from GM_Utility. Only trust aPointStyle when the call returns
            // GM_NONE.
            return GM_Utility.GetPointFeatureClassDrawStyle(
                aFeatureClass,
                out aPointStyle);
        }



        //! Adjustment of point feature class drawing styles
        /*!
        \param aFeatureClass Feature class to adjust
        \param aPointStyle A pointer to a structure containing the new draw style for 
        the given class. 
        \return GM_NONE if successful
        */
        public static GM_Error_t32 SetPointFeatureClassDrawStyle(
            PointFeatureClass_t16 aFeatureClass,
            GM_PointStyle_t aPointStyle)
        {
            // The change affects every point feature whose class is aFeatureClass.
            return GM_Utility.SetPointFeatureClassDrawStyle(aFeatureClass, aPointStyle);
        }

        //! Add a new point class to use
        /*!
        Add a new point class to use. Any feature with this class ID will be
        drawn using the given draw style. There is a userscreens.ini variable
        that controls the maximum number of user defined classes and the
        range of class ID values which are valid (by default from 0x2000 to
        0x23ff).
        \param aName The name to display in the user custom class dialog
        \param aStyle
        \param aFeatureCode Reference to a variable that will return a unique integer (not one 
        you have already used in this function to prevent conflicts). You can use this class ID 
        when setting the class on features added to a feature layer. Class IDs which are 
        outside the valid range for user points will result in the function returning an error 
        code.
        \return GM_NONE if successful
        */
        public static GM_Error_t32 AddCustomPointClass(
            string aName,
            GM_PointStyle_t aStyle,
            out PointFeatureClass_t16 aFeatureCode)
        {
            // Unlike the area and line versions, an out-of-range ID here is reported as an error
            // code. Check the result before using aFeatureCode.
            return GM_Utility.AddCustomPointClass(aName, aStyle, out aFeatureCode);
        }


        //! Add a custom symbol
        /*!
        Default position is centered on the anchor point
        \param aSymbolFilename The path to the filename of the symbol to be added.
        \param aSymbolName The name of the symbol
        */
        public static GM_Error_t32 AddCustomSymbol(
            string aSymbolFilename,
            string aSymbolName)
        {
            // Once added, aSymbolName can be put in mSymbolName.
            return GM_Utility.AddCustomSymbol(aSymbolFilename, aSymbolName);
        }

        //! Remove a custom symbol
        /*!
        \param aSymbolName The name of the symbol to remove
        */
        public static GM_Error_t32 RemoveCustomSymbol(string aSymbolName)
        {
            // Styles that still name a removed symbol keep that name in mSymbolName.
            return GM_Utility.RemoveCustomSymbol(aSymbolName);
        }
        #endregion

        #region constructors
        //! Constructor.
        /*!
        \param aPointStyle
        */
        internal GM_PointStyle_t(GM_PointStyle_um aPointStyle)
        {
            // Strings and numbers copy over directly. Only the byte flags and the font need
            // converting.
            mSymbolName = aPointStyle.umSymbolName;
            mFont = new GM_FontDef_t(aPointStyle.umFont);
            mDrawLabel = Convert.ToBoolean(aPointStyle.umDrawLabel);
            mDrawLabelAlways = Convert.ToBoolean(aPointStyle.umDrawLabelAlways);
            mRotation = aPointStyle.umRotation;
            mScale = aPointStyle.umScale;
        }

        //! Constructor.
        public GM_PointStyle_t()
        {
            // An empty name means no symbol. mScale starts at 0, not at the usual 1.0, so set it
            // before drawing.
            mSymbolName = "";
            mFont = new GM_FontDef_t();
            mDrawLabel = false;
            mDrawLabelAlways = false;
            mRotation = 0;
            mScale = 0F;
        }

        //! Constructor.
        public GM_PointStyle_t(string aSymbolName, GM_FontDef_t aFont, bool aDrawLabel, bool aDrawLabelAlways, ushort aRotation, float aScale)
        {
            mSymbolName = aSymbolName;
            // This stores the caller's font object, not a copy, so later changes to aFont show up
            // in this style. A null aFont makes ToUMPointStyle throw.
            mFont = aFont;
            mDrawLabel = aDrawLabel;
            mDrawLabelAlways = aDrawLabelAlways;
            mRotation = aRotation;
            mScale = aScale;
        }
        #endregion

        #region public methods
        //! Converts a GM_PointStyle_t to a GM_PointStyle_um.
        /*!
        \returns A GM_PointStyle_um
        */
        internal GM_PointStyle_um ToUMPointStyle()
        {
            // This builds a fresh native struct on every call.
            GM_PointStyle_um pointStyle = new GM_PointStyle_um();

            pointStyle.umSymbolName = mSymbolName;
            // This throws if mFont is null.
            pointStyle.umFont = mFont.ToUMFont();
            // The flags become 0 or 1 for the native byte fields.
            pointStyle.umDrawLabel = Convert.ToByte(mDrawLabel);
            pointStyle.umDrawLabelAlways = Convert.ToByte(mDrawLabelAlways);
            pointStyle.umRotation = mRotation;
            pointStyle.umScale = mScale;

            return pointStyle;
        }
        #endregion
    }
}
