using System;

namespace GlobalMapper.Types;

#region Root types

/// <summary>
/// The values are single bits, so they can be combined with bitwise OR. For example, 1 | 2 = 3 sets
/// both flags.
/// </summary>
public enum GM_AddFeatureFlags_t8 : byte
{
	AddFeature_UseDefaultStyle = 1,
	AddFeature_MoreAddsToFollow = 2,
}

/// <summary>
/// The fields follow the layout of a native structure. _Size is internal and has no initializer
/// here.
/// </summary>
public struct GM_AreaElevStats_t
{
	internal uint _Size;
	
	public ulong mNumSamples;
	public double mAvgElev;
	public double mMinElev;
	public double mMaxElev;
	public double mStdDevElev;
	public double mModeElev;
	public double mAvgSlope;
	public double mMaxSlope;
	public double mStdDevSlope;
	/// <summary>
	/// This count is a separate field from mNumSamples.
	/// </summary>
	public ulong mNumIgnoredSamples;
}

/// <summary>
/// The field order and widths make up the layout the native side reads. Reordering fields or
/// changing a field's type shifts every offset that follows.
/// </summary>
internal struct GM_AreaStyle_um
{
	public GM_PenStyle_t16 umBorderPenStyle;
	public ushort umBorderPenWidth;
	public uint umBorderPenColor;
	public uint umBrushColor;
	public GM_BrushStyle_t16 umBrushStyle;
	public byte umDrawLabel;
	public byte umDrawLabelAlways;
	public GM_FontDef_um umFont;
}

public enum GM_AreaUnits_t8 : byte
{
	AREA_ACRES = 0,
	AREA_HECTARES = 1,
	AREA_SQ_FT = 2,
	AREA_SQ_METERS = 3,
	AREA_SQ_KM = 4,
	AREA_SQ_MILES = 5,
	AREA_NUM_TYPES = 6,
}

/// <summary>
/// umPoints is a raw pointer paired with the count in umNumPoints. The pointer carries no ownership
/// or lifetime of its own, so the memory it points to must stay valid for as long as the structure
/// is in use.
/// </summary>
internal struct GM_AreaVolumeParams_um
{
	public uint umSize;
	public IntPtr umPoints;
	public uint umNumPoints;
	public float umCutHeight;
	public double umXSpacing;
	public double umYSpacing;
	public byte umFillGaps;
}

public enum GM_AsciiCoordDelim_t8 : byte
{
	AsciiDelim_AutoDetect = 0,
	AsciiDelim_Comma = 1,
	AsciiDelim_Whitespace = 2,
	AsciiDelim_Semicolon = 3,
	AsciiDelim_Tab = 4,
	AsciiDelim_NumTypes = 5,
}

public enum GM_AsciiCoordFormat_t8 : byte
{
	AsciiCoordFormat_Decimal = 0,
	AsciiCoordFormat_DDMMSS = 1,
	AsciiCoordFormat_DDMM = 2,
	AsciiCoordFormat_DD_MMSS = 3,
	AsciiCoordFormat_ECEF = 4,
	AsciiCoordFormat_WKT = 5,
	AsciiCoordFormat_MGRS = 6,
	AsciiCoordFormat_UTM_K = 7,
	AsciiCoordFormat_NumTypes = 8,
}

public enum GM_AsciiCoordOrder_t8 : byte
{
	AsciiCoordOrder_XFirst = 0,
	AsciiCoordOrder_YFirst = 1,
	/// <summary>
	/// The count marker equals 2, covering only the first two entries. Custom sits outside that
	/// range at 255, so a loop from 0 up to the count never reaches it.
	/// </summary>
	AsciiCoordOrderNumTypes = 2,
	AsciiCoordOrder_Custom = 255,
}

internal struct GM_AsciiFormatInfo_um
{
	public GM_AsciiImportType_t8 umImportType;
	public GM_AsciiCoordDelim_t8 umCoordDelim;
	public GM_AsciiCoordOrder_t8 umCoordOrder;
	public byte umIncludeCoordAttrs;
	public byte umColumnHeadersInFirstRow;
	public byte umIncludeElevCoords;
	public byte umColumnsToSkip;
	public byte umReserved;
	/// <summary>
	/// The default struct marshalling chooses how this string crosses to native code. Changing this
	/// field's type changes what the native side receives.
	/// </summary>
	public string umCoordLinePrefix;
	public AreaFeatureClass_t16 umAreaType;
	public LineFeatureClass_t16 umLineType;
	public PointFeatureClass_t16 umPointType;
	public byte umIgnoreZeroElevations;
	public byte umFillToBounds;
	public double umOffsetX;
	public double umOffsetY;
	public double umOffsetZ;
	public double umScaleX;
	public double umScaleY;
	public double umScaleZ;
	public double umNoDataDistanceFactor;
	/// <summary>
	/// This is a raw pointer field, and its memory is managed outside this structure.
	/// </summary>
	public IntPtr umBreakOnColumnIdx;
	public GM_AsciiCoordFormat_t8 umCoordFormat;
}

public enum GM_AsciiImportType_t8 : byte
{
	AsciiImport_PointOnly = 0,
	AsciiImport_Vector = 1,
	AsciiImport_Elevation = 2,
	AsciiImport_LidarPointCloud = 3,
	AsciiImport_DistanceBearing = 4,
	AsciiImport_Area = 5,
	AsciiImport_DistanceBearingLine = 6,
	AsciiImport_DistBearingSegs = 7,
	AsciiImport_LowranceSonar = 8,
	AsciiImport_EarthExplorer = 9,
	AsciiImport_SurferBLN = 10,
	AsciiImport_Delft3D = 11,
	AsciiImport_AtlasBNA = 12,
	AsciiImport_NgaRotatedCoverage = 13,
	AsciiImport_ZmapIsomapLine = 14,
	AsciiImport_DeccWindSpeed = 15,
	AsciiImport_LandmarkGraphics = 16,
	AsciiImport_AerialFilmworks = 17,
	AsciiImport_USGSNatMapCoverage = 18,
	AsciiImport_NumTypes = 19,
	/// <summary>
	/// These are aliases, not new codes. Values 0 through 7 are the generic formats and values from
	/// 8 up are the special formats, so the boundary is LastGenericFormat = 7 and
	/// FirstSpecialFormat = 8. The other three reuse existing codes: DistBearingLine = 6,
	/// DistBearingPoints = 4 and AreaOnly = 5.
	/// </summary>
	AsciiImport_LastGenericFormat = 7,
	AsciiImport_FirstSpecialFormat = 8,
	AsciiImport_DistBearingLine = 6,
	AsciiImport_DistBearingPoints = 4,
	AsciiImport_AreaOnly = 5,
}

public struct GM_AttrValue_t
{
	public string mName;
	public string mVal;
}

public enum GM_BandValType_t8 : byte
{
	VAL_U8 = 0,
	VAL_S8 = 1,
	VAL_U16 = 2,
	VAL_S16 = 3,
	VAL_U32 = 4,
	VAL_S32 = 5,
	VAL_U64 = 6,
	VAL_S64 = 7,
	VAL_F32 = 8,
	VAL_F64 = 9,
	VAL_NUM_TYPES = 10,
}

public enum GM_BlendMode_t8 : byte
{
	BlendMode_None = 0,
	BlendMode_Multiple = 1,
	BlendMode_Screen = 2,
	BlendMode_Overlay = 3,
	BlendMode_HardLight = 4,
	BlendMode_ColorBurn = 5,
	BlendMode_ColorDodge = 6,
	BlendMode_ApplyColor = 7,
	BlendMode_ApplyColorReverse = 8,
	BlendMode_Darken = 9,
	BlendMode_Lighten = 10,
	BlendMode_Difference = 11,
	BlendMode_Exclusion = 12,
	BlendMode_KeepRedChannel = 13,
	BlendMode_KeepGreenChannel = 14,
	BlendMode_KeepBlueChannel = 15,
	BlendMode_SpotNaturalColor = 16,
	BlendMode_PsuedoNaturalColor = 17,
	BlendMode_ColorToGrayscale = 18,
	BlendMode_NumModes = 19,
}

public enum GM_BoundsType_t8 : byte
{
	Bounds_Global = 0,
	Bounds_Export = 1,
	Bounds_DefaultView = 2,
	Bounds_Native = 3,
	Bounds_NumTypes = 4,
}

public enum GM_BrushStyle_t16 : ushort
{
	BRUSH_NULL = 0,
	BRUSH_SOLID = 1,
	/// <summary>
	/// The MIN and MAX names bound the hatch styles as 2 through 7 and the pattern styles as 8
	/// through 13, both inclusive. Each bound shares its value with a real style. Values from 256
	/// up start the custom range, and the gap from 14 to 255 is left unused.
	/// </summary>
	BRUSH_MIN_HATCH = 2,
	BRUSH_BACK_DIAG_CROSSHATCH = 2,
	BRUSH_CROSSHATCH = 3,
	BRUSH_DIAG_CROSSHATCH = 4,
	BRUSH_FWD_DIAG_CROSSHATCH = 5,
	BRUSH_HORZ_HATCH = 6,
	BRUSH_VERT_HATCH = 7,
	BRUSH_MAX_HATCH = 7,
	BRUSH_MIN_PATTERN = 8,
	BRUSH_SAND_PATTERN = 8,
	BRUSH_INT_WATER_PATTERN = 9,
	BRUSH_SALT_PATTERN = 10,
	BRUSH_CORAL_PATTERN = 11,
	BRUSH_BLACK_CROSS_PATTERN = 12,
	BRUSH_BLACK_DOT_PATTERN = 13,
	BRUSH_MAX_PATTERN = 13,
	BRUSH_NUM_STYLES = 14,
	BRUSH_FIRST_CUSTOM = 256,
}

/// <summary>
/// TrueNorth is 0, so it is the result when none of the north bits is set. The other values are
/// separate bits and can be combined with bitwise OR. For example, LatLon | MagNorth = 3.
/// </summary>
public enum GM_CalcBearingFlags_t8 : byte
{
	CalcBearing_LatLon = 1,
	CalcBearing_TrueNorth = 0,
	CalcBearing_MagNorth = 2,
	CalcBearing_GridNorth = 4,
}

/// <summary>
/// This delegate is invoked for child-layer events. The parent layer is passed alongside the child
/// so a single handler can serve many parents, and aUserData hands back the caller's own object.
/// </summary>
public delegate void GM_ChildLayerOpCallbackFunc(GM_Layer_t aChildLayer, GM_ChildLayerOp_t8 aChildLayerOp, GM_Layer_t aParentLayer, object aUserData, object aReserved);

public enum GM_ChildLayerOp_t8 : byte
{
	ChildLayerOp_Load = 0,
	ChildLayerOp_Close = 1,
	ChildLayerOp_DrawScaleChosen = 2,
	ChildLayerOp_ExportScaleChosen = 3,
	ChildLayerOp_LocalTileMissing = 4,
}

public enum GM_ColorFormat_t32 : uint
{
	ColorFormat_32Bit_ABGR = 0,
	ColorFormat_32Bit_ARGB = 1,
	ColorFormat_16Bit_565 = 2,
	ColorFormat_24Bit_BGR = 3,
	ColorFormat_24Bit_RGB = 4,
	ColorFormat_NumFormats = 5,
}

/// <summary>
/// This holds only three byte channels and has no alpha. Compare GM_ColorFormat_t32, which also
/// lists 32-bit alpha layouts.
/// </summary>
public struct GM_Color_t
{
	public byte mRed;
	public byte mGreen;
	public byte mBlue;
}

public enum GM_CombineOpFlags_t32 : uint
{
	CombineOp_FillGaps = 1,
	CombineOp_HideProgress = 2,
	/// <summary>
	/// A bit of its own, like FillGaps and HideProgress, so the three can be told apart.
	/// </summary>
	CombineOp_FindOverlap = 4,
}

#endregion
