/*
 * Carries the settings for importing delimited ASCII coordinate data and copies them field by
 * field to and from a GM_AsciiFormatInfo_um record. Booleans cross as bytes: they are written as 0
 * or 1, and any nonzero byte reads back as true. The optional break column index crosses as a
 * pointer to one CoTaskMem byte, with IntPtr.Zero meaning none. ToUMFormatInfo allocates that byte
 * and the internal constructor reads and frees it, so each such block must go through that
 * constructor only once.
 */
using System;
using System.Runtime.InteropServices;

namespace GlobalMapper.Types;

public class GM_AsciiFormatInfo_t
{
	public GM_AsciiImportType_t8 mImportType;
	public GM_AsciiCoordDelim_t8 mCoordDelim;
	public GM_AsciiCoordOrder_t8 mCoordOrder;
	public bool mIncludeCoordAttrs;
	public bool mColumnHeadersInFirstRow;
	public bool mIncludeElevCoords;
	public byte mColumnsToSkip;
	public byte mReserved;
	public string mCoordLinePrefix;
	public AreaFeatureClass_t16 mAreaType;
	public LineFeatureClass_t16 mLineType;
	public PointFeatureClass_t16 mPointType;
	public bool mIgnoreZeroElevations;
	public bool mFillToBounds;
	public double mOffsetX;
	public double mOffsetY;
	public double mOffsetZ;
	public double mScaleX;
	public double mScaleY;
	public double mScaleZ;
	public double mNoDataDistanceFactor;
	/// <summary>
	/// Null means no break column. A value reaches the _um side as a separately allocated byte, not
	/// inline.
	/// </summary>
	public byte? mBreakOnColumnIdx;
	public GM_AsciiCoordFormat_t8 mCoordFormat;

	/// <summary>
	/// The defaults give point-only import, an auto-detected delimiter, X before Y, no skipped
	/// columns, zero offsets and a scale of 1.0 on every axis.
	/// </summary>
	public GM_AsciiFormatInfo_t()
	{
		mImportType			  = GM_AsciiImportType_t8.AsciiImport_PointOnly;
		mCoordDelim			  = GM_AsciiCoordDelim_t8.AsciiDelim_AutoDetect;
		mCoordOrder			  = GM_AsciiCoordOrder_t8.AsciiCoordOrder_XFirst;
		mIncludeCoordAttrs		  = false;
		mColumnHeadersInFirstRow  = false;
		mIncludeElevCoords		  = false;
		mColumnsToSkip			  = 0;
		mCoordLinePrefix		  = "";
		mAreaType				  = AreaFeatureClass_t16.AFC_MIN;
		mLineType				  = LineFeatureClass_t16.LFC_MIN_LINE;
		mPointType				  = PointFeatureClass_t16.PFC_MIN_POINT;
		mIgnoreZeroElevations	  = false;
		mFillToBounds			  = false;
		mOffsetX				  = 0.0;
		mOffsetY				  = 0.0;
		mOffsetZ				  = 0.0;
		mScaleX					  = 1.0;
		mScaleY					  = 1.0;
		mScaleZ					  = 1.0;
		mNoDataDistanceFactor	  = 0.0;
		mBreakOnColumnIdx		  = null;
		mCoordFormat			  = GM_AsciiCoordFormat_t8.AsciiCoordFormat_Decimal;

	}

	/// <summary>
	/// Rebuilds the managed settings from an interop record. Byte flags pass through
	/// Convert.ToBoolean, so a stored 2 also reads as true.
	/// </summary>
	internal GM_AsciiFormatInfo_t(GM_AsciiFormatInfo_um umFormat)
	{
		mImportType				= umFormat.umImportType;
		mCoordDelim				= umFormat.umCoordDelim;
		mCoordOrder				= umFormat.umCoordOrder;
		mIncludeCoordAttrs		= Convert.ToBoolean(umFormat.umIncludeCoordAttrs);
		mColumnHeadersInFirstRow	= Convert.ToBoolean(umFormat.umColumnHeadersInFirstRow);
		mIncludeElevCoords		= Convert.ToBoolean(umFormat.umIncludeElevCoords);
		mColumnsToSkip			= umFormat.umColumnsToSkip;
		mCoordLinePrefix		= umFormat.umCoordLinePrefix;
		mAreaType				= umFormat.umAreaType;
		mLineType				= umFormat.umLineType;
		mPointType				= umFormat.umPointType;
		mIgnoreZeroElevations	= Convert.ToBoolean(umFormat.umIgnoreZeroElevations);
		mFillToBounds			= Convert.ToBoolean(umFormat.umFillToBounds);
		mOffsetX				= umFormat.umOffsetX;
		mOffsetY				= umFormat.umOffsetY;
		mOffsetZ				= umFormat.umOffsetZ;
		mScaleX					= umFormat.umScaleX;
		mScaleY					= umFormat.umScaleY;
		mScaleZ					= umFormat.umScaleZ;
		mNoDataDistanceFactor	= umFormat.umNoDataDistanceFactor;
		mCoordFormat			= umFormat.umCoordFormat;

		// A zero pointer means no break column was set, and nothing is freed.
		if (umFormat.umBreakOnColumnIdx == IntPtr.Zero)
		{
			mBreakOnColumnIdx = null;
		}
		else
		{
			mBreakOnColumnIdx = Marshal.ReadByte(umFormat.umBreakOnColumnIdx);
			// The block is freed as soon as its one byte is read, so the record's pointer is no
			// longer valid and the caller must not read or free it again.
			Marshal.FreeCoTaskMem(umFormat.umBreakOnColumnIdx);
		}
	}

	/// <summary>
	/// Builds a fresh interop record. If a break index is set, the caller takes over the allocated
	/// byte and must release it, for example by passing the record to the internal constructor.
	/// </summary>
	internal GM_AsciiFormatInfo_um ToUMFormatInfo()
	{
		GM_AsciiFormatInfo_um umFormat = new GM_AsciiFormatInfo_um();

		umFormat.umImportType				= mImportType;
		umFormat.umCoordDelim				= mCoordDelim;
		umFormat.umCoordOrder				= mCoordOrder;
		umFormat.umIncludeCoordAttrs		= Convert.ToByte(mIncludeCoordAttrs);
		umFormat.umColumnHeadersInFirstRow	= Convert.ToByte(mColumnHeadersInFirstRow);
		umFormat.umIncludeElevCoords		= Convert.ToByte(mIncludeElevCoords);
		umFormat.umColumnsToSkip			= mColumnsToSkip;
		umFormat.umCoordLinePrefix			= mCoordLinePrefix;
		umFormat.umAreaType					= mAreaType;
		umFormat.umLineType					= mLineType;
		umFormat.umPointType				= mPointType;
		umFormat.umIgnoreZeroElevations		= Convert.ToByte(mIgnoreZeroElevations);
		umFormat.umFillToBounds				= Convert.ToByte(mFillToBounds);
		umFormat.umOffsetX					= mOffsetX;
		umFormat.umOffsetY					= mOffsetY;
		umFormat.umOffsetZ					= mOffsetZ;
		umFormat.umScaleX					= mScaleX;
		umFormat.umScaleY					= mScaleY;
		umFormat.umScaleZ					= mScaleZ;
		umFormat.umNoDataDistanceFactor		= mNoDataDistanceFactor;
		// Starts at zero so that a null index reaches the native side as a zero pointer.
		umFormat.umBreakOnColumnIdx			= IntPtr.Zero;
		umFormat.umCoordFormat				= mCoordFormat;

		if (mBreakOnColumnIdx != null)
		{
			// Allocates exactly one byte; for mBreakOnColumnIdx = 3 the block holds the single
			// byte 3.
			umFormat.umBreakOnColumnIdx = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(byte)));
			Marshal.WriteByte(umFormat.umBreakOnColumnIdx, (byte)mBreakOnColumnIdx);
		}

		return umFormat;
	}
}
