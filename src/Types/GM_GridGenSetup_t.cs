using System;
using System.Runtime.InteropServices;

namespace GlobalMapper.Types;

/// <summary>
/// grid generation parameters for GM_CreateGridFromAreasEx8().
/// </summary>
/// <remarks>
///	<para>
/// Use the GM_GRIDDESC_ macros when filling in the umDesc string. The $(VAR)
/// convention is also supported, where all fields in the source dataset can be
/// substituted into the description string. There is also a single CALCOPERATOR
/// field, which defaults to "SUM" for accumulation grids and "AVG" for others.
/// CALCOPERATOR accepts "SUM", "AVG", "MIN", "MAX", "MEDIAN", "MIXED", "PURITY",
/// "MAJORITY" or "MINORITY" (MAJORITY and MINORITY only available for accumulation
/// grids).
/// </para>
/// <para>
/// One may specify in *umElevUnits and *umBands the units of the overall data and
/// how many bands should be generated, but there is still a degree of heuristic
/// decision made, also based upon the chosen algorithm.
/// </para>
/// <para>
/// The output grid's size and type is determined upon the input resolution and
/// amount of data. If you need finer control, then use a GM_MicroGrid_t structure 
/// for root creation.
/// </para>
/// <para>
/// The range-based gridding algorithms and accumuation grid types do use negative
/// values internally. They are not normally saved as part of the output grid, but if
/// you are saving a 16-bit or 32-bit surface grid such as:
///		GridGen_FillGaps8
///		GridGen_FillGapsIdw
///		GridGen_FillGapsNatural
/// with the GM_GridGenFlags_UseIntNoData flag set in *umFlags, then those high negative
/// values will be exported to the grid as values. In those cases it may make sense to
/// refine your bounds or turn the flag back off again.
/// </para>
/// </remarks>
public class GM_GridGenSetup_t
{
	public string mDesc;
	public GM_GridGenFlags_t32 mFlags;
	public double mXRes;
	public double mYRes;
	public UNIT mElevUnits;
	public GM_GridAlg_t8 mGridAlg;
	public GM_LidarGridField_t8 mLidarField;
	public GM_BandValType_t8 mBandType;
	public byte mLidarBreaklineBinMult;
	public GM_Rectangle_t mBounds;
	public double mTightnessMult;
	public double mGridBinMult;
	public double mTaperValue;
	public GM_FillGapsParams_t mGapFillSetup;

	/// <summary>
	/// Defaults leave both resolutions at zero, no bounds and no gap-fill setup; the algorithm
	/// starts at GridAlg_NumTypes rather than a concrete algorithm.
	/// </summary>
	public GM_GridGenSetup_t()
	{
		mDesc = "";
		mFlags = 0;
		mXRes = 0;
		mYRes = 0;
		mElevUnits = UNIT.PRJ_UNIT_METERS;
		mGridAlg = GM_GridAlg_t8.GridAlg_NumTypes;
		mLidarField = GM_LidarGridField_t8.LidarGrid_Elevation;
		mBandType = GM_BandValType_t8.VAL_U8;
		mLidarBreaklineBinMult = 0;
		mBounds = null;
		mTightnessMult = 0.5;
		mGridBinMult = 1;
		mTaperValue = 0;
		mGapFillSetup = null;

	}

	/// <summary>
	/// Builds from a native struct and takes ownership of its bounds block: the block is freed here
	/// and the pointer in the struct is set to zero, so converting the same struct twice does not
	/// free it twice.
	/// </summary>
	internal GM_GridGenSetup_t(GM_GridGenSetup_um umGrid)
	{

		mDesc = umGrid.umDesc;
		mFlags = umGrid.umFlags;
		mXRes = umGrid.umXRes;
		mYRes = umGrid.umYRes;
		mElevUnits = umGrid.umElevUnits;
		mGridAlg = umGrid.umGridAlg;
		mLidarField = umGrid.umLidarField;
		mBandType = umGrid.umBandType;
		mLidarBreaklineBinMult = umGrid.umLidarBreaklineBinMult;
		mTightnessMult = umGrid.umTightnessMult;
		mGridBinMult = umGrid.umGridBinMult;
		mTaperValue = umGrid.umTaperValue;
		mGapFillSetup = umGrid.umGapFillSetup;

		// A zero bounds pointer means no bounds were given and maps to a null mBounds.
		if (umGrid.umBounds != IntPtr.Zero)
		{
			GM_Rectangle_um umRect = (GM_Rectangle_um)Marshal.PtrToStructure(umGrid.umBounds, typeof(GM_Rectangle_um));
			mBounds = new GM_Rectangle_t(umRect);
			Marshal.FreeCoTaskMem(umGrid.umBounds);
			umGrid.umBounds = IntPtr.Zero;
		}
		else
		{
			mBounds = null;
		}
	}

	/// <summary>
	/// The returned struct owns a CoTaskMem block for the bounds whenever mBounds is set; it must
	/// reach the constructor above or be freed some other way, or it leaks.
	/// </summary>
	internal GM_GridGenSetup_um ToUMGridGenSetup()
	{
		GM_GridGenSetup_um umGrid = new GM_GridGenSetup_um();

		umGrid.umDesc = mDesc;
		umGrid.umFlags = mFlags;
		umGrid.umXRes = mXRes;
		umGrid.umYRes = mYRes;
		umGrid.umElevUnits = mElevUnits;
		umGrid.umGridAlg = mGridAlg;
		umGrid.umLidarField = mLidarField;
		umGrid.umBandType = mBandType;
		umGrid.umLidarBreaklineBinMult = mLidarBreaklineBinMult;
		umGrid.umTightnessMult = mTightnessMult;
		umGrid.umGridBinMult = mGridBinMult;
		umGrid.umTaperValue = mTaperValue;
		umGrid.umGapFillSetup = mGapFillSetup;

		if (mBounds != null)
		{
			GM_Rectangle_um umBounds = mBounds.ToUMRectangle();

			// One block the size of GM_Rectangle_um holds a copy of the rectangle; later edits to
			// mBounds do not reach the native side.
			umGrid.umBounds = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
			Marshal.StructureToPtr(umBounds, umGrid.umBounds, false);
		}
		else
		{
			umGrid.umBounds = IntPtr.Zero;
		}

		return umGrid;
	}
}
