using System;
using System.Drawing;

namespace GlobalMapper.Types;

/// <summary>
/// Default font specification for overlay styles, this can be modified as desired
/// for each style.
/// </summary>
public class GM_FontDef_t
{
	public string mFaceName;
	public Color mColor;
	public ushort mWeight;
	public byte mPointSize;
	public bool mItalicize;
	public bool mUnderline;
	public bool mStrikeout;
	public byte mCharset;
	public GM_FontBackground_t8 mBgMode;
	public float mFixedHgt;
	public GM_LabelPlacement_t8 mPlacement;
	public bool mHalo;
	public float mAngle;

	/// <summary>
	/// Charset 255 and a zero point size and weight are the defaults handed to the native side.
	/// </summary>
	public GM_FontDef_t()
	{
		mFaceName  = "Times New Roman";
		mColor	   = Color.FromArgb(0);
		mWeight	   = 0;
		mPointSize = 0;
		mItalicize = false;
		mUnderline = false;
		mStrikeout = false;
		mCharset   = 255;
		mBgMode	   = GM_FontBackground_t8.Font_BgAuto;
		mFixedHgt  = 0;
		mPlacement = GM_LabelPlacement_t8.LABEL_AUTO;
		mHalo	   = false;
		mAngle	   = 0;

	}

	internal GM_FontDef_t(GM_FontDef_um umFont)
	{
		mFaceName	= umFont.umFaceName;
		mColor		= GM_Utility.AbgrToColor(umFont.umColor);
		mWeight		= umFont.umWeight;
		mPointSize	= umFont.umPointSize;
		mItalicize	= Convert.ToBoolean(umFont.umItalicize);
		mUnderline	= Convert.ToBoolean(umFont.umUnderline);
		mStrikeout	= Convert.ToBoolean(umFont.umStrikeout);
		mCharset	= umFont.umCharset;
		mBgMode		= umFont.umBgMode;
		mFixedHgt	= umFont.umFixedHgt;
		mPlacement	= umFont.umPlacement;
		mHalo		= Convert.ToBoolean(umFont.umHalo);
		mAngle		= umFont.umAngle;
	}

	internal GM_FontDef_um ToUMFont()
	{
		// Reserved fields are zeroed so the native struct carries no leftover values.
		GM_FontDef_um umFont = new()
		{
			umFaceName	= mFaceName,
			umColor		= GM_Utility.ColorToAbgr(mColor, false),
			umWeight	= mWeight,
			umPointSize	= mPointSize,
			umItalicize	= Convert.ToByte(mItalicize),
			umUnderline	= Convert.ToByte(mUnderline),
			umStrikeout	= Convert.ToByte(mStrikeout),
			umCharset	= mCharset,
			umBgMode	= mBgMode,
			umFixedHgt	= mFixedHgt,
			umPlacement	= mPlacement,
			umHalo		= Convert.ToByte(mHalo),
			umReserved2	= 0,
			umReserved3	= 0,
			umAngle		= mAngle
		};

		return umFont;
	}

	/// <summary>
	/// Overloaded == operator
	/// </summary>
	/// <param name="left">Left hand operand</param>
	/// <param name="right">Right hand operand</param>
	/// <returns>True if equal, else false</returns>
	public static bool operator == (GM_FontDef_t left, GM_FontDef_t right)
	{
		// If both point to the same place then they are always equal
		if ((Object)left == (Object)right)
			return (true);

		// If one is null and the other was not then they are not equal
		if ((Object)left == null)
			return (false);

		// Otherwise use the equals function.
		return (left.Equals(right));
	}

	/// <summary>
	/// Overloaded != operator
	/// </summary>
	/// <param name="left">Left hand operand</param>
	/// <param name="right">Right hand operand</param>
	/// <returns>True if not equal, else false</returns>
	public static bool operator !=(GM_FontDef_t left, GM_FontDef_t right)
	{
		// If either is null this still works correctly.
		return (!(left == right));
	}

	/// <summary>
	/// Overloaded object equals operator
	/// </summary>
	/// <param name="obj">Item being compared with this object.</param>
	/// <returns>True if equal else false</returns>
	public override bool Equals(Object obj)
	{
		// An exact type match is needed, so a subclass instance never equals a GM_FontDef_t.
		if (obj == null || obj.GetType() != typeof(GM_FontDef_t))
			return (false);

		GM_FontDef_t cmp = (GM_FontDef_t) obj;

		// Strop alpha component in color
		int thisColor = (mColor.ToArgb() & 0x00FFFFFF);
		// Only RGB is compared, so two fonts that differ only in alpha are equal; 0x80FF0000 and
		// 0xFFFF0000 match.
		int cmpColor = (cmp.mColor.ToArgb() & 0x00FFFFFF);

		// Every field except the alpha part of the colour takes part in the comparison.
		return (cmp.mAngle == mAngle && cmp.mBgMode == mBgMode && cmp.mCharset == mCharset &&
				cmp.mFaceName == mFaceName && cmp.mFixedHgt == mFixedHgt && cmp.mHalo == mHalo &&
				cmp.mItalicize == mItalicize && cmp.mPlacement == mPlacement && cmp.mPointSize == mPointSize &&
				cmp.mStrikeout == mStrikeout && cmp.mUnderline == mUnderline && cmp.mWeight == mWeight &&
				thisColor == cmpColor);
	}

	/// <summary>
	/// Returns a hash code based upon all of the items in this object
	/// </summary>
	/// <returns>This objects hash code</returns>
	public override int GetHashCode()
	{
		// Built from fields that Equals compares, with the colour's alpha left out as there, so
		// fonts that Equals calls equal hash alike.
		return ((mFaceName == null ? 0 : mFaceName.GetHashCode()) ^ (mColor.ToArgb() & 0x00FFFFFF) ^
			mPointSize ^ mWeight);
	}

	/// <summary>
	/// Returns a string representation of this object. Includes only limited information
	/// based upon options passed in.
	/// </summary>
	/// <returns>A string representation of this object.</returns>
	public override string ToString()
	{
		string ret = "Font: " + mFaceName + ", ";

		// A zero fixed height means the size is in points; otherwise the fixed height is shown in
		// metres, e.g. "Font: Arial, 12pt" or "Font: Arial, 2.5m".
		if (mFixedHgt == 0.0f)
			ret = ret + mPointSize.ToString() + "pt";
		else
			ret = ret + mFixedHgt.ToString() + "m";

		return (ret);
	}

	/// <summary>
	/// Returns a string representation of this object. Includes only limited information
	/// based upon options passed in.
	/// </summary>
	/// <param name="theOptions">Options string indicates which data items to include in the returned string.
	/// 'C' or 'A' to include color, 'F' or 'A' to include background color and font style info,
	/// 'O' or 'A' for extra optional parameters</param>
	/// <returns>A string representation of this objects state</returns>
	public string ToString(string theOptions)
	{
		string ret = "Font: " + mFaceName + ", ";

		if (mFixedHgt == 0.0f)
			ret = ret + mPointSize.ToString() + "pt";
		else
			ret = ret + mFixedHgt.ToString() + "m";

		// Option letters are case-sensitive and can be combined; "A" turns on every section.
		if (theOptions.Contains("C") || theOptions.Contains("A"))
			ret = ret + "\nColor: 0x" + mColor.ToArgb().ToString("X6");

		if (theOptions.Contains("F") || theOptions.Contains("A"))
			ret = ret + "\nItalic:" + mItalicize.ToString() + " Underline:" + mUnderline.ToString() +
					" Strikeout:" + mStrikeout.ToString();

		if (theOptions.Contains("O") || theOptions.Contains("A"))
		{
			ret = ret + "\nWeight:" + mWeight.ToString() + " Charset:" + mCharset.ToString() +
						" BGMode:" + mBgMode.ToString();

			ret = ret + "\nPlacement:" + mPlacement.ToString() + " Halo:" + mHalo.ToString() +
							" Angle:" + mAngle.ToString();
		}

		return (ret);
	}
}
