/*
 * Carries page, margin, header, footer, symbol-scale and border settings for PDF export and copies
 * them to and from a GM_ExportOptsPDF_um record. The border colour passes through the GM_Utility
 * ABGR helpers, and the margin rectangle goes through GM_Rectangle_t's own conversion. Header and
 * footer fonts are optional: null on the managed side matches IntPtr.Zero natively. Otherwise a
 * GM_FontDef_um sits in its own CoTaskMem block, which ToUMExportOpts allocates and the internal
 * constructor reads and frees.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace GlobalMapper.Types;

public class GM_ExportOptsPDF_t
{
	public GM_PDFExportFlags_t32 mFlags;
	public string mPageSizeName;
	public uint mDPI;
	public GM_Rectangle_t mMarginRect;
	public string mHeaderStr;
	public GM_FontDef_t mHeaderFont;
	public string mFooterStr;
	public GM_FontDef_t mFooterFont;
	public double mSymbolScale;
	public GM_PenStyle_t16 mBorderStyle;
	public ushort mBorderWidth;
	public Color mBorderColor;

	public GM_ExportOptsPDF_t()
	{
		mFlags = 0;
		mPageSizeName = "";
		mDPI = 0;
		mMarginRect = new GM_Rectangle_t();
		mHeaderStr = "";
		mHeaderFont = null;
		mFooterStr = "";
		mFooterFont = null;
		mSymbolScale = 0;
		mBorderStyle = GM_PenStyle_t16.PEN_SOLID;
		mBorderWidth = 0;
		// Color.FromArgb(0) is black with zero alpha.
		mBorderColor = Color.FromArgb(0);

	}

	internal GM_ExportOptsPDF_t(GM_ExportOptsPDF_um umExportOpts)
	{

		mFlags = umExportOpts.umFlags;
		mPageSizeName = umExportOpts.umPageSizeName;
		mDPI = umExportOpts.umDPI;
		mMarginRect = new GM_Rectangle_t(umExportOpts.umMarginRect);
		mHeaderStr = umExportOpts.umHeaderStr;
		mFooterStr = umExportOpts.umFooterStr;
		mSymbolScale = umExportOpts.umSymbolScale;
		mBorderStyle = umExportOpts.umBorderStyle;
		mBorderWidth = umExportOpts.umBorderWidth;
		mBorderColor = GM_Utility.AbgrToColor(umExportOpts.umBorderColor);

		if (umExportOpts.umHeaderFont == IntPtr.Zero)
		{
			mHeaderFont = null;
		}
		else
		{
			mHeaderFont = new GM_FontDef_t((GM_FontDef_um)Marshal.PtrToStructure(umExportOpts.umHeaderFont, typeof(GM_FontDef_um)));
			// The block is released once it has been copied into a managed GM_FontDef_t, so the
			// caller must not use this pointer afterwards. The footer font below follows the same
			// rule.
			Marshal.FreeCoTaskMem(umExportOpts.umHeaderFont);
		}

		if (umExportOpts.umFooterFont == IntPtr.Zero)
		{
			mFooterFont = null;
		}
		else
		{
			mFooterFont = new GM_FontDef_t((GM_FontDef_um)Marshal.PtrToStructure(umExportOpts.umFooterFont, typeof(GM_FontDef_um)));
			Marshal.FreeCoTaskMem(umExportOpts.umFooterFont);
		}
	}

	internal GM_ExportOptsPDF_um ToUMExportOpts()
	{
		GM_ExportOptsPDF_um umExportOpts = new GM_ExportOptsPDF_um();

		umExportOpts.umFlags = mFlags;
		umExportOpts.umPageSizeName = mPageSizeName;
		umExportOpts.umDPI = mDPI;
		umExportOpts.umMarginRect = mMarginRect.ToUMRectangle();
		umExportOpts.umHeaderStr = mHeaderStr;
		umExportOpts.umFooterStr = mFooterStr;
		umExportOpts.umSymbolScale = mSymbolScale;
		umExportOpts.umBorderStyle = mBorderStyle;
		umExportOpts.umBorderWidth = mBorderWidth;
		umExportOpts.umBorderColor = GM_Utility.ColorToAbgr(mBorderColor, true);
		// Both font pointers start at zero so that a null font reaches the native side as no
		// pointer.
		umExportOpts.umHeaderFont = IntPtr.Zero;
		umExportOpts.umFooterFont = IntPtr.Zero;

		if (mHeaderFont != null)
		{
			umExportOpts.umHeaderFont = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_FontDef_um)));
			// fDeleteOld is false because the block was just allocated and holds no earlier
			// structure to release.
			Marshal.StructureToPtr(mHeaderFont.ToUMFont(), umExportOpts.umHeaderFont, false);
		}

		if (mFooterFont != null)
		{
			umExportOpts.umFooterFont = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_FontDef_um)));
			Marshal.StructureToPtr(mFooterFont.ToUMFont(), umExportOpts.umFooterFont, false);
		}

		return umExportOpts;
	}
}
