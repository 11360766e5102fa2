using System;
using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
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

	/// <summary>Defines a mathematical method for combining the value of one raster map with another</summary>
	public enum GM_CombineOp_t8 : byte
	{
		/// <summary>Adds the values of the two maps together</summary>
		CombineOp_Add,
		/// <summary>Subtract the second map from the first map, creating a signed value (negative if result negative), resulting in a signed data type</summary>
		CombineOp_SubtractSigned,
		/// <summary>Subtract the second map from the first map, creating an unsigned value (zero for negative results), resulting in an unsigned data type</summary>
		CombineOp_SubtractUnsigned,
		/// <summary>Averages the values of the two maps together, creating a fractional resulting map</summary>
		CombineOp_Average,
		/// <summary>Sets the resulting map to contain the minimum of the two</summary>
		CombineOp_Minimum,
		/// <summary>Sets the resulting map to contain the maximum of the two</summary>
		CombineOp_Maximum,
		/// <summary>Multiplies the values of the two maps together</summary>
		CombineOp_Multiply,
		/// <summary>Divides the first map by the second map, creating a fractional resulting map, regardless of the input data type</summary>
		CombineOp_Divide,
		/// <summary>Keeps the original first map pixel where the second map contains valid values - "no value" results in output "no value"</summary>
		CombineOp_FilterKeepFirstIfSecond,
		/// <summary>Keeps the original first map pixel where the pixel value is greater than the second map pixel value. Pixels with "no data" are excluded.</summary>
		CombineOp_KeepFirstIfGTSecond,
		/// <summary>Keeps the original first map pixel where the pixel value is less than the second map pixel value. Pixels with "no data" are excluded.</summary>
		CombineOp_KeepFirstIfLTSecond,
		/// <summary>Keeps the original first map pixel value where the pixel value is greater than the specified value in m_AddValue. Pixels with "no data" are excluded.</summary>
		CombineOp_KeepFirstIfSecondGTVal,
		/// <summary>Keeps the original first map pixel value where the pixel value is less than the specified value in m_AddValue. Pixels with "no data" are excluded.</summary>
		CombineOp_KeepFirstIfSecondLTVal,
		/// <summary>Keeps the original first map pixel where the second map does not contain valid values - "no value" results in output "no value"</summary>
		CombineOp_FilterKeepFirstIfNotSecond,
		/// <summary>Output has the number of valid layers at each pixel (0 to 255)</summary>
		CombineOp_CountValid,
		/// <summary>Number of types that exist</summary>
		CombineOp_NumTypes
	}

	/// <summary>Defines the method to use when contrast adjusting output images</summary>
	public enum GM_ContrastMode_t8 : byte
	{
		/// <summary>No adjustment/pass through</summary>
		Contrast_None,
		/// <summary>Cut off the specified percentage dark/low pixels and percentage bright pixels, then stretch to the defined output range</summary>
		Contrast_PercentageStretch,
		/// <summary>Stretch the pixel values within the full input data range to the defined output range</summary>
		Contrast_RangeStretch,
		/// <summary>Stretch the pixel values within the range specified to the output range</summary>
		Contrast_RangeStretchCustom,
		/// <summary>Stretch the values non-linearly so that the output values are spread more evenly then the input values</summary>
		Contrast_HistogramEqualization,
		/// <summary> Number of defined contrast modes </summary>
		Contrast_NumModes,
		/// <summary> Default defaults to using the "percentage stretch" if the data type is 16-bit or greater, otherwise "none"</summary>
		Contrast_DefaultAuto
	}

	/// <summary>Flags specifying how a custom shader should be used when drawing elevation data</summary>
	public enum GM_CustomShaderFlags_t32 : uint
	{
		/// <summary>Will cause the shader colors to replace any other overlapping shader</summary>
		CustomShader_DontBlend = 0x00000001,
		/// <summary>Will cause the specified elevations to map linearlly between the High and Low values rather than the overall data range, combining with normal "Stretch to Range"</summary>
		CustomShader_StretchToRange = 0x00000002,
		/// <summary>Adds in the slope as a lighter or darker shade of the same color</summary>
		CustomShader_ShadeSlopes = 0x00000004
	}

	/// <summary>
	/// Sequential layout keeps the fields in declaration order, so this order has to match the
	/// native shader structure field for field. Reordering, inserting or retyping a field shifts
	/// every later offset the native side reads.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct GM_CustomShader_um
	{
		/// <summary>
		/// A string field in a struct with no CharSet given marshals on .NET Framework as a pointer
		/// to an ANSI, null-terminated copy. The native side gets an address here, not inline
		/// characters.
		/// </summary>
		public string       umShaderName;
		/// <summary>
		/// The enum's underlying uint fixes this field at 4 bytes. Changing the base type of
		/// GM_CustomShaderFlags_t32 would change the struct size.
		/// </summary>
		public GM_CustomShaderFlags_t32  umFlags;
		/// <summary>
		/// Holds the number of entries in the list behind umElevColorList. It must agree with that
		/// buffer, or the native reader runs past its end.
		/// </summary>
		public UInt32   umNumElevs;
		/// <summary>
		/// Raw native pointer; the marshaler does not copy or free what it points to. Whoever fills
		/// it must keep the memory alive and unmoved for the whole call, for example by pinning it
		/// or allocating it unmanaged.
		/// </summary>
		public IntPtr   umElevColorList;
	}

	/// <summary>
	/// Field order and widths mirror the native datum record. umMethod comes first as a 4-byte
	/// enum, and the doubles follow in the native alignment.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct GM_DatumInfo_um
	{
		/// <summary>
		/// A 4-byte value because GM_DatumXForm_t32 is based on uint. Valid values stop before
		/// Datum_NumXFormMethods.
		/// </summary>
		public GM_DatumXForm_t32 umMethod;
		/// <summary>
		/// The name fields are IntPtr rather than string, so nothing is converted or freed
		/// automatically. Reading them needs an explicit marshal call such as
		/// Marshal.PtrToStringAnsi, and a zero pointer must be checked first.
		/// </summary>
		public IntPtr       umDatumName;
		public IntPtr       umEllipsoidName;
		public double       umDeltaX;
		public double       umDeltaY;
		public double       umDeltaZ;
		public double       umScale;
		public double       umRotX;
		public double       umRotY;
		public double       umRotZ;
		public double       umPrimeMeridian;
		/// <summary>
		/// Same handling as the other name pointers: a raw address with no automatic string
		/// conversion.
		/// </summary>
		public IntPtr       umPrimeMeridianName;
		public double       umSemiMajor;
		public double       umSemiMinor;
	}

	/// <summary>Defines the transformation method to use when converting between datums</summary>
	public enum GM_DatumXForm_t32 : uint
	{
		/// <summary> Molodensky transformation </summary>
		Datum_Molodensky,
		/// <summary> Bursa-Wolfe transformation </summary>
		Datum_BursaWolfe,
		/// <summary>
		/// A count of methods, not a method; it equals the number of entries above it. Insert any
		/// new method before it so the count stays right and existing numeric values stay put.
		/// </summary>
		Datum_NumXFormMethods
	}

	/// <summary> Flags applicable to creating a density plot </summary>
	public enum GM_DensityGridFlags_t32 : uint
	{
		/// <summary> disable the progress dialog as the grid is generated </summary>
		DensityFlags_DisableProgress = 0x00000001
	}

	/// <summary> The method to use when computing the density within a given radius of a given point </summary>
	public enum GM_DensityKernelType_t8 : byte
	{
		/// <summary> A gaussian (normal) distribution weather more points further away from center, peaking at 3 * kernel radius distance from center</summary>
		/// This is the default method and is typically the best one to use.
		KernelType_Gaussian = 0,
		/// <summary> Uniform distribution weighting all points within the radius evenly rather than weighting points closer to the center more heavily</summary>
		KernelType_Circle,
		/// <summary> Weighted sum of all points in radius where the weight is a decreasing nonlinear function of the distance from the target point</summary>
		KernelType_Epanechnikov,
		/// <summary> The number of kernel types that exist </summary>
		NumKernelTypes
	}

	/// <summary>Defines a linear distance unit</summary>
	/// <remarks> Note: Keep in sync with MapUtil.cpp </remarks>
	public enum GM_DistUnits_t8 : byte
	{
		/// <summary>Distance is in chains</summary>
		DistUnit_Chains,
		/// <summary>Distance is in feet</summary>
		DistUnit_Feet,
		/// <summary>Distance is in km</summary>
		DistUnit_Kilometers,
		/// <summary>Distance is in meters</summary>
		DistUnit_Meters,
		/// <summary>Distance is in miles</summary>
		DistUnit_Miles,
		/// <summary>Distance is in rods</summary>
		DistUnit_Rods,
		/// <summary>Distance is in vara</summary>
		DistUnit_Varas,
		/// <summary>Distance is in yards</summary>
		DistUnit_Yards,
		/// <summary>Distance is in nautical miles</summary>
		DistUnit_NauticalMiles,
		/// <summary>Distance is in international feet (1 ft = 0.3048 meters)</summary>
		DistUnit_FeetInternational,
		/// <summary>Distance/heights are in degrees</summary>
		DistUnit_Degrees,
		/// <summary>Distance/heights are a percentage of another distance</summary>
		DistUnit_PercentLen,
		/// <summary>Distance is in minutes of latitude/longitude</summary>
		DistUnit_Minutes,
		/// <summary>Distance is in seconds of latitude/longitude</summary>
		DistUnit_Seconds,
		/// <summary>Number of defined distance units</summary>
		DistUnit_NumUnits,
		/// <summary>Last valid distance unit</summary>
		DistUnit_LastValid = DistUnit_Seconds,
		/// <summary>The last units that is a linear (not angular) unit</summary>
		DistUnit_LastLinear = DistUnit_FeetInternational
	}

	/// <summary> Flags specifying how the rendering of the view should occur </summary>
	public enum GM_DrawFlags_t32 : uint
	{
		/// <summary>Use the best image data first, setting lower resolution data opaque pixels only where they have not already been set with a higher-resolution layer. Skips regions covered by other layers.</summary>
		DrawFlags_BestRasterLayers		= 0x00000001,
		/// <summary>Use the best image data first, setting lower resolution data opaque pixels only where they have not already been set with a higher-resolution layer. Skips regions covered by other layers, combined with high-resolution screen rendering</summary>
		DrawFlags_BestRasterLayersHiRes	= 0x00000003,
		/// <summary>Split the raster layers at the current draw resolution and render separately. Renders all image layers</summary>
		DrawFlags_LowResRasterLayers	= 0x00000002,
		/// <summary>Render the raster layers at high resolution only, may be much slower if the zoom level is low</summary>
		DrawFlags_HiResRasterLayers		= 0x00000004,
		/// <summary>Draws the best map layout for the correct resolution - only has an effect when rendering map charts</summary>
		DrawFlags_BestRasterChart		= 0x00000005,
		/// <summary> Erase the background before rendering the map to the DIB</summary>
		DrawFlags_EraseBackground		= 0x00000100,
		/// <summary> Hide vector areas </summary>
		DrawFlags_HideAreas				= 0x00000200,
		/// <summary> Hide vector lines </summary>
		DrawFlags_HideLines				= 0x00000400,
		/// <summary> Hide vector points and icons </summary>
		DrawFlags_HidePoints			= 0x00000800,
		/// <summary> Render vector layers separately from all other layers, irrespective of their order</summary>
		DrawFlags_SeparateVectorLayers	= 0x00001000,
		/// <summary> Don't draw any labels or icon markers </summary>
		DrawFlags_HideLabels			= 0x00002000,
		/// <summary> Don't maintain the aspect ratio of the center coordinate, etc., typically used only for exporting </summary>
		DrawFlags_DontMaintainAspectRatio = 0x00004000,
		/// <summary> Don't draw any labels that are not completely contained within the view. </summary>
		DrawFlags_HidePartialLabels		= 0x00008000,
		/// <summary> Turn on a render progress meter indicating the current number of rows rendered, etc. Does not appear if the rendering finished within 1 second of starting. </summary>
		DrawFlags_ShowRenderProgress	= 0x00010000,
		/// <summary> Hide the extra text that sometimes appears drawn with point icon features </summary>
		DrawFlags_HideExtraIconText		= 0x00020000,
		/// <summary> Allow icons for non-point features </summary>
		DrawFlags_HideNonIconRoadLabels	= 0x00040000,
		/// <summary> Render just as dots all the vertices of vector features </summary>
		DrawFlags_RenderVertices		= 0x00080000,
		/// <summary> Render incrementally, at low res and then higher-res </summary>
		DrawFlags_IncrementalRender		= 0x00100000,
		/// <summary> Normally when rendering with the affine contortion transformation at a moderate distance away, Global Mapper switches from the default bilinear resampling to nearest neighbor for faster rendering, this disables that optimization </summary>
		DrawFlags_NoAutoInterpolation	= 0x00200000,
		/// <summary> Draw map layout layers such as scale bars in the view </summary>
		DrawFlags_DrawMapLayoutLayers	= 0x00400000,
		/// <summary> Don't draw any 3D features </summary>
		DrawFlags_Hide3DFeatures		= 0x00800000,
		/// <summary> Images without data are given an opaque white background  </summary>
		DrawFlags_NoValidBgColorPixels	= 0x01000000,
		/// <summary> Don't render any unloaded vector layers  </summary>
		DrawFlags_OnlyLoadedLayers		= 0x02000000,
		/// <summary> Hide any selected vector features </summary>
		DrawFlags_HideSelFeatures		= 0x04000000,
		/// <summary> Don't use the per-layer type filters </summary>
		DrawFlags_IgnoreTypeFilter		= 0x08000000,
		/// <summary> Render without any software resampling - nearest neighbor only </summary>
		DrawFlags_NoResampling			= 0x10000000,
		/// <summary> A mask of the flags that apply for rendering raster data </summary>
		DrawFlags_RasterMask			= 0x00000007
	}

	/// <summary> Defines a height unit </summary>
	public enum GM_ElevUnits_t8 : byte
	{
		/// <summary> Raw elevation values represent meters </summary>
		ElevUnit_Meters,
		/// <summary> Raw elevation value represent decimeters (hectameters) </summary>
		ElevUnit_Decimeters,
		/// <summary> Raw elevation values represent centimeters </summary>
		ElevUnit_Centimeters,
		/// <summary> Raw elevation values represent millimeters </summary>
		ElevUnit_Millimeters,
		/// <summary> Raw elevation values represent feet </summary>
		ElevUnit_Feet,
		/// <summary> Raw elevations value represent decifeet </summary>
		ElevUnit_Decifeet,
		/// <summary> Raw elevation values represent inches </summary>
		ElevUnit_Inches,
		/// <summary> Raw elevation values represent centifeet </summary>
		ElevUnit_Centifeet,
		/// <summary> Raw elevation values represent millifeet </summary>
		ElevUnit_Millifeet,
		/// <summary> Number of defined elevation units </summary>
		ElevUnit_NumUnits
	}

	/// <summary> Grid export formats that can be generated </summary>
	public enum GM_ElevationExportFormat_t32 : uint
	{
		/// <summary> Global Mapper GMG bigendian format, the native Global Mapper grid format </summary>
		Export_GMG,
		/// <summary> Band interleaved BIL flat binary grid format supported by TNTmips, etc. </summary>
		Export_BIL,
		/// <summary> Erdas Imagine Elevation flat binary format supported by ERDAS Imagine, ER Mapper, Geomedia Terrain, etc. (HFA) </summary>
		Export_Erdas_Elevation,
		/// <summary> Surfer 6 ASCII grid format, can be Surfer 7 imported </summary>
		Export_Surfer_ASCII,
		/// <summary> Surfer 6 Binary grid format (version 1/2/3 only) </summary>
		Export_Surfer_Binary_v6,
		/// <summary> Surfer 7 grid format </summary>
		Export_Surfer_Binary_v7,
		/// <summary> Ground Space Terrain-1 Text (DEM) format </summary>
		Export_DEM,
		/// <summary> XYZ ASCII grid format </summary>
		Export_XYZ_ASCII_Grid,
		/// <summary> Arc/Info Ascii Grid Format </summary>
		Export_Arc_ASCII_Grid,
		/// <summary> GeoTIFF Single channel 4-byte floating point format</summary>
		Export_ElevGeoTIFF,
		/// <summary> DXF format exports a 3D vector PolyLine of points at X Y Z vertices </summary>
		Export_DXF_Point,
		/// <summary> Flat binary 4-byte floating point format, no attached header indicating the size or projection of the data </summary>
		Export_Float_Grid,
		/// <summary> DTED Level 0-2 grid format </summary>
		Export_DTED,
		/// <summary> Vertical Mapper text grid format </summary>
		Export_Vertical_Mapper_Grid,
		/// <summary> WindSIM GWS File Format </summary>
		Export_Windsim_GWS,
		/// <summary> VRML Virtual Reality Modeling Language Text file (3-D Model) </summary>
		Export_VRML,
		/// <summary> STL Polygonal Mesh format (Text), for use with 3D printers and CAD applications </summary>
		Export_STL,
		/// <summary> STL Polygonal Mesh format (Binary), for use with 3D printers and CAD applications </summary>
		Export_STL_Binary,
		/// <summary> ESRI ArcGIS File Geodatabase Elevation Data (GRID) </summary>
		Export_EsriGDB_Elevation,
		/// <summary> Vulcan 3D TIN format </summary>
		Export_Vulcan_TIN,
		/// <summary> Geosoft Grid format </summary>
		Export_Geosoft_Grid,
		/// <summary> Count of the number of export formats </summary>
		Export_NumElevationFormats
	}

	/// <summary> Flags specifying how and area should be calculated </summary>
	public enum GM_EqualValueAreaFlags_t32 : uint
	{
		/// <summary> Use a full 24-bit RGB color list to specify ranges, otherwise uses the default 8-bit color index representation </summary>
		EqualValueArea_ForceRGB = 0x00000001,
		/// <summary> Only used when GM_EqualValArea::BuildAreasFromRaster called, generates an area for covered pixels, not for the color within the raster pixels  </summary>
		EqualValueArea_Coverage = 0x00000002,
		/// <summary> Fills in and removes pixels that do not match the value color in the center of an area to prevent areas from being split apart  </summary>
		EqualValueArea_FixInvalid = 0x00000004,
		/// <summary> Makes resulting areas look boxy by removing the contour representation of pixel area corners </summary>
		EqualValueArea_BluntCorners = 0x00000008,
		/// <summary> Generates areas based purely upon the difference in elevations, not on their slope </summary>
		EqualValueArea_NoSlope = 0x00000010,
		/// <summary> Generates areas based upon the difference between the specified mimimum and maximum elevation range as a percentage of the total range, rather than the actual calculated elevation range </summary>
		EqualValueArea_UseElevRange = 0x00000020,
		/// <summary> Generates areas based upon the slope and direction of the terrain </summary>
		EqualValueArea_UseSlopeDir = 0x00000040
	}

	/// <summary>
	/// Sequential mirror of the native equal-value-area setup. The mix of 4-byte enums, ints,
	/// doubles, an embedded rectangle and a trailing byte depends on natural alignment padding, so
	/// field types must not change width.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct GM_EqualValueAreaSetup_um
	{
		/// <summary>
		/// A 4-byte flags word; EqualValueArea_* values may be OR-ed together.
		/// </summary>
		public GM_EqualValueAreaFlags_t32	umFlags;
		/// <summary>
		/// Marshaled as a pointer to an ANSI copy of the managed string; a null reference goes
		/// across as a null pointer.
		/// </summary>
		public string						umValAttrName;
		/// <summary>
		/// The width of this field is set by AreaFeatureClass_t16's underlying type, which also
		/// decides the padding before umColorDist.
		/// </summary>
		public AreaFeatureClass_t16			umAreaType;
		public int							umColorDist;
		public double						umElevDist;
		public double						umSlopeDist;
		/// <summary>
		/// The rectangle is embedded by value, so its whole layout sits inline here and any change
		/// to GM_Rectangle_um moves every later field.
		/// </summary>
		public GM_Rectangle_um				umBounds;
		/// <summary>
		/// Unmanaged pointer to the color list. umColorListSize gives its entry count, and the
		/// memory must stay valid for the duration of the native call.
		/// </summary>
		public IntPtr						umColorList;
		/// <summary>
		/// Must match the number of entries actually behind umColorList; a zero count paired with a
		/// non-zero pointer, or the reverse, gives the native side inconsistent input.
		/// </summary>
		public UInt32						umColorListSize;
		public string						umValAttrFormat;
		public string						umLayerDesc;
		public double						umElevRangeHigh;
		public double						umElevRangeLow;
		public double						umMinHoleSizeSqM;
		public double						umMinAreaSizeSqM;
		public double						umSimplifyMult;
		/// <summary>
		/// The last field is a single byte; the struct's total size is rounded up to its largest
		/// alignment, so trailing padding follows it.
		/// </summary>
		public byte							umSmoothCount;
	}

	/// <summary> Error code definitions </summary>
	public enum GM_Error_t32 : uint
	{
		/// <summary> No error has occurred </summary>
		Error_None,
		/// <summary> Layer specified doesn't exist </summary>
		Error_InvalidLayer,
		/// <summary> A parameter to a function was invalid </summary>
		Error_InvalidParam,
		/// <summary> There was a load error, such as a partial or unsupported file format </summary>
		Error_LoadError,
		/// <summary> Operation not valid when more than one layer is loaded </summary>
		Error_MultipleLayers,
		/// <summary> Collar calculations failed for some reason </summary>
		Error_CollarSetup,
		/// <summary> Error occurred while drawing </summary>
		Error_DrawError,
		/// <summary> Error occurred generating export file </summary>
		Error_ExportError,
		/// <summary> Tried to export something that contained no exportable features </summary>
		Error_NothingToExport,
		/// <summary> An invalid file format was specified </summary>
		Error_InvalidFormat,
		/// <summary> An error occurred during a rectification operation </summary>
		Error_RectifyError,
		/// <summary> Operation not supported </summary>
		Error_NotSupported,
		/// <summary> The current user is not registered and the action is not supported in unregistered mode </summary>
		Error_NotRegistered,
		/// <summary> No data exists at the location specified </summary>
		Error_NoDataAtLocation,
		/// <summary> Insufficient memory to complete operation </summary>
		Error_OutOfMemory,
		/// <summary> Error converting between projections </summary>
		Error_Projection,
		/// <summary> Operation required a projection to be set but none was </summary>
		Error_NoProjectionSet,
		/// <summary> Error occurred during a viewshed calculation </summary>
		Error_ViewShedCalc,
		/// <summary> User pressed cancel on a progress dialog, interrupting the operation</summary>
		Error_OperationCanceled,
		/// <summary> Error occurred while connecting to and downloading from the Internet </summary>
		Error_OnlineConnect,
		/// <summary> Couldn't load the specific online data source </summary>
		Error_OnlineUnknownSource,
		/// <summary> Error occurred while trying to generate contour lines from the source data </summary>
		Error_GenerateContours,
		/// <summary> Operation requires the specified layer to be a grid or image layer </summary>
		Error_NotRasterLayer,
		/// <summary> Couldn't load the specified .gmp/gmpx line packaging file </summary>
		Error_InvalidPackage,
		/// <summary> The specified feature number is an invalid index </summary>
		Error_InvalidFeatureIndex,
		/// <summary> The specified draw style index was invalid </summary>
		Error_InvalidDrawStyle,
		/// <summary> The specified symbol name wasn't a valid one </summary>
		Error_InvalidSymbolName,
		/// <summary> Tried to load a new version of a custom symbol with the same name as an existing symbol </summary>
		Error_SymbolAlreadyCreated,
		/// <summary> Couldn't load the specified file (tries without path and in working directory as well) </summary>
		Error_MissingFile,
		/// <summary> There was an unrecoverable error communicating with the GPS </summary>
		Error_GPSDataNotValid,
		/// <summary> Operation is not valid when a new GPS position is being acquired/refreshed </summary>
		Error_GPSAlreadyTracking,
		/// <summary> Error calculating the volume between the ground height and the specified elevations </summary>
		Error_VolumeCalcFailed,
		/// <summary> The specified index wasn't a valid feature number </summary>
		Error_InvalidHoleIndex,
		/// <summary> The specified map catalog map index was invalid </summary>
		Error_InvalidMapIndex,
		/// <summary> Operation requires 3D rendering to be active </summary>
		Error_3DNotOpen,
		/// <summary> Couldn't find the specified 3D rendering library </summary>
		Error_3DLibraryNotFound,
		/// <summary> The specified 3D rendering library didn't contain the proper interface functions </summary>
		Error_3DLibraryBadInterface,
		/// <summary> A Call from Global Mapper to create a 3D window failed </summary>
		Error_3DCreateError,
		/// <summary> Error occurred while setting the current 3D viewing parameters </summary>
		Error_3DSetViewError,
		/// <summary> A Search or Goto operation found no features </summary>
		Error_NothingFound,
		/// <summary> An error occurred during a Search operation </summary>
		Error_SearchError,
		/// <summary> There is 16 meg or less of memory available (only valid under Win16)</summary>
		Error_LowMemory,
		/// <summary> Operation requires the specified layer to be an elevation layer </summary>
		Error_NotElevationLayer,
		/// <summary> Tried to add a file to the map catalog that had already been added </summary>
		Error_FileAlreadyInCatalog,
		/// <summary> The vector feature type already exists </summary>
		Error_TypeAlreadyExists,
		/// <summary> The datum specified already exists </summary>
		Error_DatumAlreadyExists,
		/// <summary> The specified ellipsoid couldn't be loaded </summary>
		Error_UnknownEllipsoid,
		/// <summary> Error generating grid </summary>
		Error_GridError,
		/// <summary> The specified custom shading name wasn't valid </summary>
		Error_InvalidShaderName,
		/// <summary> Operation requires the specified point type symbol to be a custom symbol</summary>
		Error_SymbolNotCustom,
		/// <summary> Error encountered while parsing a MGRS coordinate</summary>
		Error_MGRSParseError,
		/// <summary> Error generating a 3DTileset </summary>
		Error_CreateBufferError,
		/// <summary> Copyrighted data exist in this file - only supported in the ArcGIS extension if it has a V4 account number </summary>
		Error_CopyrightedData,
		/// <summary> The name of the brush to create has already been created </summary>
		Error_BrushAlreadyCreated,
		/// <summary> Error occurred with rendering the specified brush </summary>
		Error_BrushError,
		/// <summary> An ellipsoid with the specified index or name already exists </summary>
		Error_EllipsoidAlreadyExists,
		/// <summary> There was an error during a combine operation</summary>
		Error_CombineError,
		/// <summary> Skipped empty feature, etc.</summary>
		Error_SkippedEmpty,
		/// <summary> No 3D Z feature elevations</summary>
		Error_NoFeatureElev,
		/// <summary> Operation requires ArcGIS, but it's not licensed on this system </summary>
		Error_ArcGISNotLicensed,
		/// <summary> Error Not supported in 64-bit build of Global Mapper </summary>
		Error_NotSupportedIn64BitBuild,
		/// <summary> Can't connect to the specified host or you don't have the right login credentials </summary>
		Error_UnableToConnectToDB,
		/// <summary> Unspecified error has occurred </summary>
		Error_Unspecified,
		/// <summary> Error occurred during a scripting operation </summary>
		Error_Script,
		/// <summary> The specified index wasn't a valid Lidar point number </summary>
		Error_InvalidLidarPointIdx,
		/// <summary> Edit operation did not change anything </summary>
		Error_NothingChanged,
		/// <summary> The layer is not a paletted layer </summary>
		Error_NotPaletteLayer,
		/// <summary> The layer is not an image-type layer </summary>
		Error_NotImageLayer,
		/// <summary> The specified band index is invalid </summary>
		Error_InvalidBand,
		/// <summary> No loaded layers are elevation layers </summary>
		Error_NoElevationLayersLoaded,
		/// <summary> No loaded layers are vector layers </summary>
		Error_NoVectorLayersLoaded,
		/// <summary> Error occurred while performing a COAST analysis </summary>
		Error_COAST,
		/// <summary> No COAST model layers are loaded </summary>
		Error_NoCOASTModelParmsLoaded,
		/// <summary> Tried to access an invalid registry path or the path didn't have the expected permissions </summary>
		Error_RegistryOpFailed,
		/// <summary> The specified code page name was invalid </summary>
		Error_InvalidCodePage,
		/// <summary> The lidar query specified was invalid </summary>
		Error_InvalidLidarQuery,
		/// <summary> Error occurred checking if a point was in the query region(s) </summary>
		Error_LidarPointInQuery,
		/// <summary> Error occurred checking if a point was not in the query region(s) </summary>
		Error_LidarPointNotInQuery,
		/// <summary> Error occurred during the GenArea3DModelLayer operation. </summary>
		Error_GenAreas,
		/// <summary> Error occurred downloading an online dataset. </summary>
		Error_DownloadFailed,
		/// <summary> File to export already existed, but was not standard file name for ArcGIS geodatabase formats </summary>
		Error_ExportFileAlreadyExists,
		/// <summary> Error occurred deleting the specified item </summary>
		Error_DeleteFailed,
		/// <summary> Error occurred creating new file-based database </summary>
		Error_DatabaseCreationFailed,
		/// <summary> Error occurred performing an ESRI spatial analysis operation. </summary>
		Error_SpatialOperationsError,
		/// <summary> General Lidar operation error </summary>
		Error_LidarOpFailed,
		/// <summary> Could not find any changes between temporal url and what is loaded </summary>
		Error_NoChangesFound,
		/// <summary> Error occurred trying to convert raster pixels to points </summary>
		Error_PixelsToPoints,
		/// <summary> Error to request an item is editable but the item is not marked as editable</summary>
		Error_NonEditable,
		/// <summary> Tried to add or delete a hole from a feature that isn't a parent area </summary>
		Error_HoleNotInParent,
		/// <summary> The layer name was invalid </summary>
		Error_InvalidLayerName,
		/// <summary> Error occurred because the specified position was outside the bounds of the dataset </summary>
		Error_PositionOutOfBounds,
		/// <summary> A network-related or file operation error </summary>
		Error_FileError,
		/// <summary> No elevation point cloud layers are loaded </summary>
		Error_NoLidarLayersLoaded,
		/// <summary> The number of defined error codes </summary>
		Error_NumCodes,
		/// <summary> Something that was supposed to be implemented wasn't </summary>
		Error_NotImplemented = 65535,
		/// <summary> Tried to connect to the not working any more TerraServer database </summary>
		Error_TerraServerConnect = Error_OnlineConnect,
		/// <summary> Tried to load an unknown TerraServer theme </summary>
		Error_TerraServerBadTheme = Error_OnlineUnknownSource
	}

	/// <summary> Specifies the type of CAD file to export </summary>
	public enum GM_ExportOptsCADType_t8 : byte
	{
		/// <summary> AutoCad DWG file type </summary>
		CADType_DWG,
		/// <summary> DXF file type </summary>
		CADType_DXF,
		/// <summary> Binary DXF Type </summary>
		CADType_BinaryDXF
	}

	/// <summary> AutoCAD DWG file version specifier </summary>
	public enum GM_ExportOptsDWGVersion_t8 : byte
	{
		/// <summary> Use the default CAD type and version for the target application </summary>
		ExportDWG_VerDefault = 0,
		/// <summary> V1.2 of AutoCAD </summary>
		ExportDWG_VerAC1_2,
		/// <summary> V1.40 of AutoCAD </summary>
		ExportDWG_VerAC1_40,
		/// <summary> V2.05 of AutoCAD </summary>
		ExportDWG_VerAC1_50,
		/// <summary> V2.21 of AutoCAD </summary>
		ExportDWG_VerAC2_20,
		/// <summary> V2.22 of AutoCAD </summary>
		ExportDWG_VerAC2_10,
		/// <summary> V2.50 of AutoCAD </summary>
		ExportDWG_VerAC2_21,
		/// <summary> V2.60 of AutoCAD </summary>
		ExportDWG_VerAC2_22,
		/// <summary> V9 of AutoCAD </summary>
		ExportDWG_Ver1001,
		/// <summary> AC1002 (R10)
		///<para> Old versions of AutoCAD are almost never supported in software that can import the CAD files generated by Global Mapper, please check your software to ensure that this version is supported.</para></summary>
		ExportDWG_Ver1002,
		/// <summary> V2.5 of AutoCAD </summary>
		ExportDWG_VerAC025 = ExportDWG_Ver1002,
		/// <summary> AC1003 (R11)
		/// <para> Old versions of AutoCAD are almost never supported in software that can import the CAD files generated by Global Mapper, please check your software to ensure that this version is supported.</para></summary>
		ExportDWG_Ver1003,
		/// <summary> V2.6 of AutoCAD </summary>
		ExportDWG_VerAC026 = ExportDWG_Ver1003,
		/// <summary> AC1004 (R12)
		///<para> Please Note: This version is not supported by all software packages.  Some software that does not claim to support this very old format may still automatically attempt to convert the file to a newer format, allowing it to be read. Check your software to ensure that this version is supported.</para></summary>
		ExportDWG_Ver1004,
		/// <summary> V9 of AutoCAD </summary>
		ExportDWG_VerAC09 = ExportDWG_Ver1004,
		/// <summary> AC1005 (R13) </summary>
		ExportDWG_Ver1005,
		/// <summary> AC1006 (R14) </summary>
		ExportDWG_Ver1006,
		/// <summary> V10 of AutoCAD </summary>
		ExportDWG_VerAC10 = ExportDWG_Ver1006,
		/// <summary> AC1007 (Release 13) </summary>
		ExportDWG_Ver1007,
		/// <summary> AC1009 (Release 14) </summary>
		ExportDWG_Ver1008,
		/// <summary> AC1009 (Release 14) </summary>
		ExportDWG_Ver1009,
		/// <summary> V12 of AutoCAD </summary>
		ExportDWG_VerAC12 = ExportDWG_Ver1009,
		/// <summary> AC1010 (Release 14) </summary>
		ExportDWG_Ver1010,
		/// <summary> AC1011 (Release 14) </summary>
		ExportDWG_Ver1011,
		/// <summary> AC1012 (Release 14) </summary>
		ExportDWG_Ver1012,
		/// <summary> V13 of AutoCAD </summary>
		ExportDWG_VerAC13 = ExportDWG_Ver1012,
		/// <summary> 13.1 (unreleased beta) </summary>
		ExportDWG_Ver1013,
		/// <summary> V13 of AutoCAD </summary>
		ExportDWG_VerAC14beta = ExportDWG_Ver1013,
		///<summary> AC1014 (Release 14)</summary>
		ExportDWG_Ver1014,
		/// <summary> V14 of AutoCAD </summary>
		ExportDWG_VerAC14 = ExportDWG_Ver1014,
		///<summary> 15.x (unreleased beta) </summary>
		ExportDWG_Ver1500,
		///<summary>AC1015 (Release 2000/2000i/2002)</summary>
		ExportDWG_Ver1015,
		/// <summary> V15 of AutoCAD </summary>
		ExportDWG_VerAC15 = ExportDWG_Ver1015,
		/// <summary> AC1018 (Release 2004) - unreleased beta</summary>
		ExportDWG_Ver1800a,
		///<summary>AC1018 (Release 2004)</summary>
		ExportDWG_Ver1800,
		/// <summary> V17 of AutoCAD </summary>
		ExportDWG_VerAC18 = ExportDWG_Ver1800,
		/// <summary> AC1021 (Release 2007) - unreleased beta</summary>
		ExportDWG_Ver2100a,
		///<summary>AC1021 (Release 2007)</summary>
		ExportDWG_Ver1021,
		/// <summary> V18 of AutoCAD </summary>
		ExportDWG_VerAC21 = ExportDWG_Ver1021,
		///<summary>AC1024 (Release 2010) - unreleased beta</summary>
		ExportDWG_Ver2400a,
		///<summary>AC1024 (Release 2010)</summary>
		ExportDWG_Ver1024,
		/// <summary> V19 of AutoCAD </summary>
		ExportDWG_VerAC24 = ExportDWG_Ver1024,
		///<summary>AC1027 (Release 2013) - beta</summary>
		ExportDWG_Ver2700a,
		///<summary>AC1027 (Release 2013)</summary>
		ExportDWG_Ver1027,
		/// <summary> V20 of AutoCAD </summary>
		ExportDWG_VerAC27 = ExportDWG_Ver1027,
		///<summary>AC1032 (Release 2018), Undocumented, difference between AC1027 is unknown</summary>
		ExportDWG_Ver1032 = 33,
		/// <summary> V22 of AutoCAD </summary>
		ExportDWG_VerAC32 = ExportDWG_Ver1032,
		/// <summary> Use the latest/newest DWG format available </summary>
		ExportDWG_VerNewest = ExportDWG_VerAC32
	}

	/// <summary> DXF export options </summary>
	public enum GM_ExportOptsDXFFlags_t32 : uint
	{
		/// <summary>Merge all FeatureClass Layers together and create a copy inside para each individual label and save the actual feature layer name as a layer for the export attribute instead of the name of the labels the features belong to.</summary>
		ExportDXF_UseLabelsForLayers = 0x00000001,
		/// <summary> Lines should be exported as zero-width (default is one pixel) </summary>
		ExportDXF_UseZeroWidthLines = 0x00000002,
		/// <summary> Text size specified should be absolute, otherwise it is relative to the viewable region at export</summary>
		ExportDXF_TextSizeAbsolute = 0x00000004,
		/// <summary>Exported elevation vectors as simple 2D vectors instead of 3D vectors </summary>
		ExportDXF_ExportElevLinesAs2D = 0x00000008,
		/// <summary> Don't truncate long labels</summary>
		ExportDXF_AllowLongLabels = 0x00000010,
		/// <summary> Use ECEF CAD projection, if possible</summary>
		ExportDXF_ExportECEF = 0x00000020,
		/// <summary> Export extra attributes from the exported features if they exist</summary>
		ExportDXF_PreserveAttributes = 0x00000040,
		/// <summary> Use legacy exporter instead of new default exporter</summary>
		ExportDXF_UseLegacyExporter = 0x00000080,
		/// <summary> Export the projection information</summary>
		ExportDXF_ExportProjection = 0x00000100,
	}

	/// <summary> Labeling options for DXF and other CAD files </summary>
	public enum GM_ExportOptsDXFLabels_t8 : byte
	{
		/// <summary> No labels should be exported</summary>
		ExportDXF_NoLabels,
		/// <summary> Exported labels should be stored in a separate point layer as text point objects </summary>
		ExportDXF_LabelsAsPointsFeatureLayer,
		/// <summary> Exported labels should be stored as text point objects </summary>
		ExportDXF_LabelsAsPoints,
		/// <summary> Exported labels should be stored as an attribute of the exported feature(s) </summary>
		ExportDXF_LabelsAsAttrs,
		/// <summary> Number of full label options </summary>
		ExportDXF_LabelsNumOpts
	}

	/// <summary>Defines the options to use when exporting CAD data</summary>
	public struct GM_ExportOptsDXF_DWG_t
	{
		/// <summary>Sets the height used to represent 10 point font in the output DXF. Defaults to 0.1 if &lt;= 0</summary>
		public float mTenPointFontHeight;
		/// <summary> Specifies how the premake labels should be stored PointLabel Option<para> A reference to a new layer to store these labels in </para></summary>
		public GM_ExportOptsDXFLabels_t8 mLabelType;
		/// <summary>Specifies the DWG format version to export</summary>
		public GM_ExportOptsDWGVersion_t8 mDWGVersion;
		/// <summary>specifies more advanced export options. Normally just use ExportDXF_DefaultOpts</summary>
		public GM_ExportOptsDXFFlags_t32 mFlags;
		/// <summary>The type of CAD to export</summary>
		public GM_ExportOptsCADType_t8 mCADType;
		/// <summary>If not NULL specifies an attribute field name to use as the export layer name - only used if ExportOpts_UseLabelsForLayers is not set</summary>
		public string mLayerAttr;
	}

	/// <summary>
	/// Sequential mirror of the native PDF export options; order and field widths must stay exactly
	/// as the native struct declares them.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct GM_ExportOptsPDF_um
	{
		public GM_PDFExportFlags_t32	umFlags;
		/// <summary>
		/// Converted to a pointer to an ANSI copy for the call; the copy lives only for that call.
		/// </summary>
		public string					umPageSizeName;
		public UInt32					umDPI;
		public GM_Rectangle_um			umMarginRect;
		public string					umHeaderStr;
		/// <summary>
		/// Raw pointer, presumably to a font definition block; the caller owns that memory and must
		/// keep it valid while the export runs.
		/// </summary>
		public IntPtr					umHeaderFont;
		public string					umFooterStr;
		/// <summary>
		/// Raw pointer handled the same way as umHeaderFont.
		/// </summary>
		public IntPtr					umFooterFont;
		public double					umSymbolScale;
		/// <summary>
		/// The width here comes from GM_PenStyle_t16's base type. umBorderWidth after it is also 2
		/// bytes, so together they fill 4 bytes before the UInt32 color.
		/// </summary>
		public GM_PenStyle_t16			umBorderStyle;
		public UInt16					umBorderWidth;
		/// <summary>
		/// A 32-bit packed color value.
		/// </summary>
		public UInt32					umBorderColor;
	}

	/// <summary> The different types of vector feature types</summary>
	public enum GM_FeatureClassType_t8 : byte
	{
		/// <summary> Area/polygon type </summary>
		FeatureClass_Area,
		/// <summary> Line type </summary>
		FeatureClass_Line,
		/// <summary> Point type </summary>
		FeatureClass_Point,
		/// <summary> The feature is a textured mesh face </summary>
		FeatureClass_Mesh,
		/// <summary> The Feature is a Lidar point </summary>
		FeatureClass_Lidar,
		/// <summary> Number of feature types </summary>
		FeatureClass_NumTypes
	}

	/// <summary> Flags that specify the properties of features to find with the FindPoints... functions </summary>
	public enum GM_FindFlags_t32 : uint
	{
		/// <summary> Find areas </summary>
		FindFlags_FindAreas    = 0x00000001,
		/// <summary> Find lines </summary>
		FindFlags_FindLines    = 0x00000002,
		/// <summary> Find points </summary>
		FindFlags_FindPoints   = 0x00000004,
		/// <summary> If only one feature is found accept it even if the point isn't exactly on the feature </summary>
		FindFlags_GetAllFeatures	= 0x00000008,
		/// <summary> Don't return an incomplete point/line/area object if the specified point falls outside the view region  </summary>
		FindFlags_DoFullCropTest	= 0x00000010,
		/// <summary> Doesn't require the feature to be exactly at the specific point specified </summary>
		FindFlags_PartialOk	= 0x00000020,
		/// <summary> Find Lidar Points </summary>
		FindFlags_FindLidar		= 0x00000040,
		/// <summary> Find Meshes </summary>
		FindFlags_FindMeshes	= 0x00000080,
		/// <summary>
		/// Convenience mask of the three vector feature classes only; lidar points and meshes are
		/// left out.
		/// </summary>
		FindFlags_FindAll      = (FindFlags_FindAreas | FindFlags_FindLines | FindFlags_FindPoints),
		/// <summary>
		/// Superset of FindFlags_FindAll that also includes lidar points and meshes. Bits 0x1, 0x2,
		/// 0x4, 0x40 and 0x80 combine to 0xC7.
		/// </summary>
		FindFlags_FindAllEx	= (FindFlags_FindAll | FindFlags_FindLidar | FindFlags_FindMeshes),
	}

	/// <summary> Specifies how to fill in the area behind text</summary>
	public enum GM_FontBackground_t8 : byte
	{
		/// <summary> Fill in the area behind the text with the global font background color </summary>
		Font_BgAuto,
		/// <summary> Fill in the text character bounding rectangle EXACTLY with the background color, for removing JPEG artifacts </summary>
		Font_BgOpaque,
		/// <summary> Don't fill in anything behind the text </summary>
		Font_BgTransparent
	}

	/// <summary>
	/// CharSet.Ansi makes umFaceName marshal as a pointer to a single-byte character string. This
	/// struct is also embedded by value in GM_LineStyle_um, so its size feeds that layout.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	internal struct GM_FontDef_um
	{
		/// <summary>
		/// Face name pointer; a null reference is passed as a null pointer.
		/// </summary>
		public string             umFaceName;
		public UInt32             umColor;
		/// <summary>
		/// After the 2-byte weight come five single bytes and the 1-byte background mode. That
		/// makes 8 bytes from umWeight on, keeping umFixedHgt on a 4-byte boundary.
		/// </summary>
		public UInt16             umWeight;
		public byte               umPointSize;
		/// <summary>
		/// The style switches are single bytes rather than bool. A bool field in a struct marshals
		/// as a 4-byte Win32 BOOL by default, which would break the layout.
		/// </summary>
		public byte               umItalicize;
		public byte               umUnderline;
		public byte               umStrikeout;
		public byte               umCharset;
		/// <summary>
		/// One byte wide because GM_FontBackground_t8 is based on byte.
		/// </summary>
		public GM_FontBackground_t8    umBgMode;
		public float              umFixedHgt;
		/// <summary>
		/// One byte wide because GM_LabelPlacement_t8 is based on byte.
		/// </summary>
		public GM_LabelPlacement_t8   umPlacement;
		public byte               umHalo;
		/// <summary>
		/// umPlacement, umHalo and the two reserved bytes make exactly 4 bytes, so umAngle lands
		/// 4-byte aligned. Removing a reserved byte would misplace umAngle relative to the native
		/// struct.
		/// </summary>
		public byte               umReserved2;
		public byte               umReserved3;
		/// <summary>
		/// Last field; the struct's size is a multiple of 4 on 32-bit and of the pointer size on
		/// 64-bit because of the face-name pointer.
		/// </summary>
		public float              umAngle;
	}

	/// <summary>
	/// Results block filled by native code: a pointer to an array and a 64-bit count.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct GM_FoundFeatureResults_um
	{
		/// <summary>
		/// Points to umFeatureCount consecutive GM_FoundFeature_um records in native memory. Walk
		/// it with Marshal.SizeOf of that struct as the stride, and check for a zero pointer when
		/// the count is zero.
		/// </summary>
		public IntPtr umFeatureList;
		/// <summary>
		/// A 64-bit count; converting it to int for indexing can overflow on very large result
		/// sets.
		/// </summary>
		public UInt64 umFeatureCount;
	}

	/// <summary>
	/// Element layout for the array behind GM_FoundFeatureResults_um.umFeatureList. Its size,
	/// including padding, is the stride used to step through that array.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct GM_FoundFeature_um
	{
		/// <summary>
		/// Native layer handle, pointer-sized, so the struct is larger on 64-bit than on 32-bit.
		/// </summary>
		public IntPtr                   umLayer;
		/// <summary>
		/// A single byte followed by padding up to the 4-byte boundary of umFeatureIndex.
		/// </summary>
		public GM_FeatureClassType_t8   umFeatureClassType;
		public UInt32                   umFeatureIndex;
		public UInt32                   umDistance;
	}

	/// <summary> Defines flags that can be passed to the functions that fetch the type and coordinates of a feature</summary>
	public enum GM_GetFeatureFlags_t32 : UInt32
	{
		/// <summary> Coordinates are returned in the projection of the layer </summary>
		GetFeature_UseLayerProj = (1 << 0),
		/// <summary> Don't get the feature type and don't get the polyline coordinates (points and areas are not polylines so they're not retrieved either) </summary>
		DontGetPolylineCoords = 0x00000002,
	}

	/// <summary> An enumeration of the different interpolation methods that can be used when generating a grid</summary>
	public enum GM_GridAlg_t8 : byte
	{
		/// <summary> Create the grid by interpolating between input sample points - not valid for very large datasets</summary>
		GridAlg_TIN = 0,
		/// <summary> Grid cells are assigned the minimum value of all pixels that fall within that grid cells bounds </summary>
		GridAlg_BinMinimum = 1,
		/// <summary> Grid cells are assigned the average value of all pixels that fall within that grid cells bounds </summary>
		GridAlg_BinAverage = 2,
		/// <summary> Grid cells are assigned the maximum value of all pixels that fall within that grid cells bounds </summary>
		GridAlg_BinMaximum = 3,
		/// <summary> Grid cells are assigned the median value of all pixels that fall within that grid cells bounds </summary>
		GridAlg_BinMedian = 4,
		/// <summary> Grid cells are assigned the variance of values of all pixels that fall within that grid cells bounds </summary>
		GridAlg_BinVariance = 5,
		/// <summary> Grid cells are assigned the value of the pixel with the highest elevation that falls within that grid cells bounds </summary>
		GridAlg_BinFromMaxElev = 6,
		/// <summary> Grid cells are assigned the value of the pixel with the lowest elevation that falls within that grid cells bounds </summary>
		GridAlg_BinFromMinElev = 7,
		/// <summary> Number of defined gridding algorithm types</summary>
		GridAlg_NumTypes = 8,
		/// <summary> No gridding algorithm is to be used</summary>
		GridAlg_None = 0xFF,
		/// <summary> Defaults to GridAlg_BinAverage unless another supplier is available that offers more information</summary>
		GridAlg_Default = 0,
		/// <summary> Defaults to GridAlg_BinMinimum unless another supplier is available that offers more information</summary>
		GridAlg_DefaultLidar = 1

	}

	/// <summary> How gaps in the grid should be filled </summary>
	public enum GM_GridGapFillAlg_t8 : byte
	{
		/// <summary> Don't do any gap filling </summary>
		GapFillAlg_None = 0,
		/// <summary> Fill gaps by sampling the triangles generated using standard TIN interpolation </summary>
		GapFillAlg_TinSample,
		/// <summary> Fill gaps using the weighted distance of valid pixels in the area, using the "Inverse Distance Weighted" method</summary>
		GapFillAlg_IDW,
		/// <summary> Fill in the values with weighted distances of valid pixels in the area, using the "Kriging" geostatistical interpolation method, similar to IDW, except uses exponential weighting based upon global non-linear decrement of weights </summary>
		GapFillAlg_Kriging,
		/// <summary> Fill areas using the nearest neighbor method </summary>
		GapFillAlg_NearestNeighbor,
		/// <summary> Fill gaps using the weighted distance of valid pixels in the area, using the "Natural Neighbor" method, which only considers adjacent locations in the weighting equation </summary>
		GapFillAlg_NaturalNeighbor,
		/// <summary> The number of gap fill types defined </summary>
		GapFillAlg_NumTypes,
		/// <summary> The default gridding algorithm </summary>
		GapFillAlg_Default = GapFillAlg_IDW
	}

	/// <summary> Flags for the different grid generation options </summary>
	public enum GM_GridGenFlags_t32 : uint
	{
		/// <summary> Causes the interpolation TIN to not include the constraint lines that would normally be inserted to ensure an accurate smoothly varying output surface</summary>
		GridGen_NoConstraints = 0x00000001,
		/// <summary> Causes areas to all be grid at the same elevation specified by the area value</summary>
		GridGen_FlattenAreas = 0x00000002,
		/// <summary> Ensures that the grid fully covers the source data and only that area</summary>
		GridGen_FillToBounds = 0x00000004,
		/// <summary> Causes any elevations of zero to be treated as having no data</summary>
		GridGen_IgnoreZeroElevs = 0x00000008,
		/// <summary> Causes the output elevations to be the heights of the specified elevation data above the highest ground surface defined by ground vectors</summary>
		GridGen_HeightsRelative = 0x00000010,
		/// <summary> Causes the chopping of output grid values to areas that fall within defined vector areas if the area defines ALL areas to be within</summary>
		GridGen_CropToAreasIfAllAreas = 0x00000020,
		/// <summary> Causes any line features to be included in defining the ground surface</summary>
		GridGen_IncludeStreams = 0x00000040,
		/// <summary> Limits the grid to only include the selected areas</summary>
		GridGen_SelAreasOnly = 0x00000080,
		/// <summary> Causes only the area vertices to be used in defining ground height when creating a height relative output grid</summary>
		GridGen_AreaVertexRelativeOnly = 0x00000100,
		/// <summary> Causes the grid to be generated to be invalid everywhere that valid data does not exist. This option is typically always set when creating heights-relative grids.</summary>
		GridGen_RelativeRequireValid = 0x00000200,
		/// <summary> Causes the highest relative grid elevation to also be saved in the resulting grid at the ground level </summary>
		GridGen_SaveGroundHeight = 0x00000400,
		/// <summary> Generates an image in addition to the grid from any Lidar data sources used</summary>
		GridGen_CreateLidarImage = 0x00000800,
		/// <summary> Applies a clipping to data based upon any included breaklines defined for any Lidar data sources used to ensure erroneous elevations are not included</summary>
		GridGen_ApplyLidarBreaklines = 0x00040000,
		/// <summary> Ignore any file type filters when generating the grid</summary>
		GridGen_IgnoreTypeFilters = 0x00080000,
		/// <summary>When generating a TIN based grid, use triangles and not streams for insertion in TIN</summary>
		GridGen_TinAreasOnly = 0x00100000,
		/// <summary> Don't show any main GM windows when generating the grid </summary>
		GM_GridGen_HideProgress = 0x00200000
	}

	/// <summary>
	/// Sequential mirror of the native grid generation setup; the field order and every field width
	/// must match it.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct GM_GridGenSetup_um
	{
		/// <summary>
		/// Description marshaled as a pointer to an ANSI copy.
		/// </summary>
		public string umDesc;
		/// <summary>
		/// 4-byte flags word; GridGen_* values may be OR-ed together.
		/// </summary>
		public GM_GridGenFlags_t32 umFlags;
		public double                   umXRes;
		public double                   umYRes;
		public UNIT                 umElevUnits;
		/// <summary>
		/// umGridAlg, umLidarField, umBandType and umLidarBreaklineBinMult are all single bytes.
		/// Padding follows them before the pointer-aligned umBounds.
		/// </summary>
		public GM_GridAlg_t8			umGridAlg;
		/// <summary>
		/// One byte; valid values run from 0 to LidarGrid_NumTypes - 1.
		/// </summary>
		public GM_LidarGridField_t8		umLidarField;
		public GM_BandValType_t8        umBandType;
		public byte                     umLidarBreaklineBinMult;
		/// <summary>
		/// Raw pointer to a bounds block rather than an embedded rectangle; the memory it names
		/// must outlive the native call.
		/// </summary>
		public IntPtr                   umBounds;
		public double                   umTightnessMult;
		public double                   umGridBinMult;
		public double                   umTaperValue;
		/// <summary>
		/// The gap fill parameters are embedded by value, so their full layout sits inline at the
		/// end of this struct.
		/// </summary>
		public GM_FillGapsParams_t		umGapFillSetup;
	}

	/// <summary> Basic information about the layout of samples in a generic grid</summary>
	public struct GM_GridLayout_t
	{
		/// <summary> Options about how the grid should be stored/represented in the file</summary>
		public GM_RasterLayoutFlags_t32	mFlags;  
		/// <summary>  The projected coordinate of the top-left corner of the top-left most grid cell  </summary>
		public GM_Point_t				mTopLeft;
		/// <summary> The resolution of the grid in its native coordinate system's X dimension</summary>
		public double mXSpacing;
		/// <summary> The resolution of the grid in its native coordinate system's Y dimension</summary>
		public double mYSpacing;
		/// <summary> The number of columns in the grid array</summary>
		public Int32 mNumSamplesX;
		/// <summary> The number of rows in the grid array </summary>
		public Int32 mNumSamplesY;
		/// <summary> The number of bytes per row this grid should use if the flags indicate this byte width needs to be the same for every row</summary>
		public UInt32	mBytesPerRow;
		/// <summary> The no-data value used when creating the grid, if one was required</summary>
		public float mNoDataValue;
		/// <summary> The values represent elevations (values stored will not be changed based upon mElevUnit's setting) </summary>
		public GM_BandValType_t8 mValType;
		/// <summary> units of the elevations for either elevation or non-standard types </summary>
		public GM_ElevUnits_t8 mElevUnits;
		/// <summary> General purpose byte of memory because I'm not allowed to use wacky structure alignment </summary>
		public Byte mReserved1;
		/// <summary>General purpose byte of memory because I'm not allowed to use wacky structure alignment </summary>
		public Byte mReserved2;
	}

	/// <summary>The structure that defines a single ground control point (GCP) used when rectifying a raster layer</summary>
	public struct GM_GroundControlPoint_t
	{
		/// <summary> The rectified pixel X coordinate from the top-left corner</summary>
		public double PixelX;
		/// <summary> the rectified pixel Y coordinate from the top-left corner</summary>
		public double PixelY;
		/// <summary> The X coordinate of the corresponding location in the new projection</summary>
		public double GroundX;
		/// <summary> the Y coordinate of the corresponding location in the new projection</summary>
		public double GroundY;
	}

	/// <summary> Flags indicating general advanced properties to apply to the layer</summary>
	public enum GM_LabelPlacement_t8 : byte
	{
		/// <summary> No preference, will attempt to place in a reasonable location </summary>
		LABEL_AUTO = 0,
		/// <summary> Label should be centered on the icon </summary>
		LABEL_CENTER,
		/// <summary> Label should appear in the top-right corner of the icon </summary>
		LABEL_TOP_RIGHT,
		/// <summary> Label should appear just to the right of the icon </summary>
		LABEL_RIGHT,
		/// <summary> Label should appear in the bottom right corner of the icon </summary>
		LABEL_BOTTOM_RIGHT,
		/// <summary> Label should appear just below the icon </summary>
		LABEL_BOTTOM,
		/// <summary> Label should appear in the bottom left corner of the icon </summary>
		LABEL_BOTTOM_LEFT,
		/// <summary> Label should appear just to the left of the icon </summary>
		LABEL_LEFT,
		/// <summary> Label should appear in the top left corner of the icon </summary>
		LABEL_TOP_LEFT,
		/// <summary> Label should appear just above the icon </summary>
		LABEL_TOP,
		/// <summary> Number of placement options</summary>
		LABEL_NUM_PLACEMENTS
	};

	/// <summary>Flags that describe advanced properties that can be applied to a layer</summary>
	public enum GM_LayerFlags_t32 : uint
	{
		/// <summary> Only draws the outline of triangles in a mesh model</summary>
		LayerFlags_MeshWireframeOnly			= 0x00000001,
		/// <summary> Doesn't draw the outline of triangles in a mesh model, just the textures</summary>
		LayerFlags_MeshNoWireframe				= 0x00000002,
		/// <summary> Samples the nearest mesh texture instead of linearly interpolating</summary>
		LayerFlags_MeshDontInterpolateTextures	= 0x00000004,
		/// <summary> Enables animation rendering for the layer, for formats that support animation (e.g., full motion video)</summary>
		LayerFlags_Animate						= 0x00000008,
		/// <summary> Disables selection for vector features in this layer</summary>
		LayerFlags_DisableSelection				= 0x00000010,
		/// <summary> Disables vector feature editing in this layer</summary>
		LayerFlags_DisableEdit					= 0x00000020,
		/// <summary> Default, no advanced flags</summary>
		LayerFlags_Default						= 0x00000000
	}

	/// <summary> A struct containing detailed information about the layer</summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	internal struct GM_LayerInfo_um
	{
		/// <summary>
		/// Native-filled layer description. CharSet.Ansi makes every string field a pointer to a
		/// single-byte string, and field order must match the native layer info exactly.
		/// </summary>
		public string               umDescription;
		/// <summary>
		/// Rectangles are embedded by value, so each shifts the following offsets by its full size.
		/// </summary>
		internal GM_Rectangle_um    umNativeRect;
		internal GM_Rectangle_um    umGlobalRect;
		public UInt32               umPixelWidth;
		public UInt32               umPixelHeight;
		public GM_Projection_um     umNativeProj;
		/// <summary>
		/// Points to umNumGCPs control point records owned by the native side.
		/// </summary>
		public IntPtr               umControlPoints;
		/// <summary>
		/// Entry count for umControlPoints; zero means the pointer should not be read.
		/// </summary>
		public UInt32               umNumGCPs;
		public float                umMinElevation;
		public float                umMaxElevation;
		public UInt32               umNumAreas;
		public UInt32               umNumLines;
		public UInt32               umNumPoints;
		public double               umPixelSizeX;
		public double               umPixelSizeY;
		/// <summary>
		/// These four flags are single bytes read as 0 or non-zero. They are not bool, which would
		/// marshal as 4 bytes by default and shift the layout.
		/// </summary>
		public byte                 umHasRasterData;
		public byte                 umEnabled;
		public byte                 umHasVectorData;
		public byte                 umUsedDefaultPos;
		public string               umFilename;
		public string               umArchiveFilename;
		public string               umTypeName;
		public UInt32               umGlobalPixelWidth;
		public UInt32               umGlobalPixelHeight;
		/// <summary>
		/// Points to umMetadataListSize entries owned by native code.
		/// </summary>
		public IntPtr               umMetadataList;
		public UInt32               umMetadataListSize;
		public UInt32               umNumBands;
		public string               umExtraLoadFlags;
		/// <summary>
		/// Points to umPaletteSize palette entries owned by native code.
		/// </summary>
		public IntPtr               umPalette;
		public UInt32               umPaletteSize;
		public IntPtr               umUserData;
		/// <summary>
		/// One-byte enum; together with umBandValType it fills two bytes before the 2-byte
		/// umBandBitDepth.
		/// </summary>
		public GM_ElevUnits_t8      umElevUnits;
		public GM_BandValType_t8    umBandValType;
		public UInt16               umBandBitDepth;
		public GM_RasterTypeFlags_t32 umRasterTypeFlags;
		public string               umUserText;
		/// <summary>
		/// A 64-bit count and naturally 8-byte aligned, so padding may come before it depending on
		/// pointer size.
		/// </summary>
		public UInt64               umNumLidarPoints;
		/// <summary>
		/// Native handle of a parent layer; zero means there is none to follow.
		/// </summary>
		public IntPtr               umParentLayer;
		internal GM_Rectangle_um    umDfltViewGlobal;
		public int                  umCodePage;
		public string               umGroupName;
		/// <summary>
		/// A single byte flag followed by padding up to the 4-byte umLayerFlags.
		/// </summary>
		public byte                 umUsedDefaultProj;
		public GM_LayerFlags_t32    umLayerFlags;
		public UInt32               umNumMeshes;
	}

	/// <summary> Indicates the type of data that should be exported into the grid being generated</summary>
	public enum GM_LidarGridField_t8 : byte
	{
		/// <summary> Export lidar point elevations </summary>
		LidarGrid_Elevation = 0,
		/// <summary> Export lidar point intensity </summary>
		LidarGrid_Intensity = 1,
		/// <summary> Export height above ground for lidar point </summary> 
		LidarGrid_Height = 2,
		/// <summary> Export 3-band RGB image based upon lidar point colors </summary>
		LidarGrid_ColorRGB = 3,
		/// <summary> Export 4-band RGB-NIR image based upon lidar point colors </summary>
		LidarGrid_ColorRGBI_NIR = 4,
		/// <summary> Export 4-band RGBI image where I is intensity based upon lidar point colors </summary>
		LidarGrid_ColorRGBI_Intensity = 5,
		/// <summary> Export lidar point class</summary>
		LidarGrid_Class = 6,
		/// <summary> Export lidar point density</summary>
		LidarGrid_Density = 7,
		/// <summary> Export three band computed NDVI (Normalized Difference Vegetation Index)</summary>
		LidarGrid_NDVI = 8,
		/// <summary> Export three band computed NDWI (Normalized Difference Water Index)</summary>
		LidarGrid_NDWI = 9,
		/// <summary> Export lidar point red color</summary>
		LidarGrid_Red = 10, 
		/// <summary> Export lidar point green color</summary>
		LidarGrid_Green = 11,
		/// <summary> Export lidar point blue color</summary>
		LidarGrid_Blue = 12,
		/// <summary> Export near infrared band </summary>
		LidarGrid_NIR = 13,
		/// <summary> Export lidar point scan angle</summary>
		LidarGrid_ScanAngle = 14,
		/// <summary> Export lidar point status</summary>
		LidarGrid_PointSourceID = 15,
		/// <summary> Export lidar point user data</summary>
		LidarGrid_UserData = 16,
		/// <summary> Export lidar point scanner channel ID </summary>
		LidarGrid_ScannerChannel = 17,
		/// <summary> Export total number of points that fell in a grid cell </summary>
		LidarGrid_NumPointsInCell = 18,
		/// <summary> Export generic attribute value </summary>
		LidarGrid_Generic = 19,
		/// <summary> Export generic attribute uncertainty value </summary>
		LidarGrid_GenericUncertainty = 20,
		/// <summary> Number of elevation grid types that exist</summary>
		LidarGrid_NumTypes = 21
	}

	/// <summary>
	/// Sequential mirror of the native line style. It embeds GM_FontDef_um by value, so any change
	/// to the font struct also moves the fields after umFont here.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct GM_LineStyle_um
	{
		/// <summary>
		/// Width comes from GM_PenStyle_t16's underlying type. With umPenWidth it fills 4 bytes
		/// ahead of the 32-bit pen color.
		/// </summary>
		public GM_PenStyle_t16      umPenStyle;
		public UInt16               umPenWidth;
		public UInt32               umPenColor;
		/// <summary>
		/// The four label switches are single bytes, filling exactly 4 bytes before the embedded
		/// font.
		/// </summary>
		public byte                 umDrawLabel;
		public byte                 umDrawLabelAlways;
		public byte                 umDrawLabelOnLine;
		public byte                 umExtraStyleData;
		/// <summary>
		/// Embedded by value, not a pointer: the whole font block sits inline here.
		/// </summary>
		public GM_FontDef_um        umFont;
		public int                  umLabelSegment;
		public float                umFixedWidthMeters;
		public UInt16               umBgPenWidth;
		public UInt32               umBgPenColor;
	}

	/// <summary>
	/// Sequential mirror of the native line volume parameters.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct GM_LineVolumeParams_um
	{
		public UInt32	umSize;
		/// <summary>
		/// Raw pointer to umNumPoints point records; the caller keeps that memory valid during the
		/// call.
		/// </summary>
		public IntPtr	umPoints;
		/// <summary>
		/// Raw pointer to the cut heights; the caller owns this memory as well.
		/// </summary>
		public IntPtr	umCutHeights;
		public UInt32	umNumPoints;
		/// <summary>
		/// Single byte flag. Padding up to 8 bytes follows it before the doubles.
		/// </summary>
		public byte		umCutHeightsAbsolute;
		public double	umCorridorWidth;
		public double	umXSpacing;
		public double	umYSpacing;
	}

	/// <summary>Defines a linear distance unit</summary>
	/// <remarks> Note: Keep in sync with MapUtil.cpp, MapMath.cpp </remarks>
	public enum GM_LinearUnits_t8 : byte
	{
		/// <summary>Unit is metric, probably meters</summary>
		LINEAR_METRIC,
		/// <summary> Distance unit is nautical miles </summary>
		LINEAR_NAUTICAL,
		/// <summary>Unit is US Survey Feet</summary>
		LINEAR_STATUTE,
		/// <summary>Distance is in chains</summary>
		LINEAR_CHAINS,
		/// <summary>Distance is in yards</summary>
		LINEAR_YARDS,
		/// <summary>Distance is in international feet</summary>
		LINEAR_INTERNATIONAL_FEET,
		/// <summary>Distance is in vara</summary>
		LINEAR_VARAS,
		/// <summary>Distance is in rods</summary>
		LINEAR_RODS,
		/// <summary>Number of linear units that exist</summary>
		LINEAR_LINEAR_NUM_TYPES
	}

	/// <summary> Flags that specify additional options related to loading a file </summary>
	public enum GM_LoadFlags_t32 : uint
	{
		/// <summary> No flags </summary>
		LoadFlag_None = 0x00000000,
		/// <summary> Don't show the Loading progress dialog</summary>
		LoadFlags_HideProgress = 0x00000001,
		/// <summary> Don't prompt for a projection </summary>
		LoadFlags_NoProjPrompt = 0x00000002,
		/// <summary> Use the default projection for the active CS if the file doesn't specify a projection </summary>
		LoadFlags_UseDefaultProj = 0x00000004,
		/// <summary> Don't show warning messages while loading, such as incomplete loading of point attributes, etc. </summary>
		LoadFlags_HideWarnings = 0x00000008,
		/// <summary> Use default loading behavior when unable to determine file format </summary>
		LoadFlags_HideUnknownPrompt = 0x00000010,
		/// <summary> Position unknown files at the Data Default View without prompting</summary>
		LoadFlags_UseDefaultPos = 0x00000020,
		/// <summary> Don't show any load dialogs</summary>
		LoadFlags_HideAllPrompts = 0x00000040,
		/// <summary> Don't unload all layers before adding new layer</summary>
		LoadFlags_SkipUnloadAll = 0x00000080,
		/// <summary> Disables file existence check before loading</summary>
		LoadFlags_AssumeFileExists = 0x00000100,
		/// <summary> Only load metadata; defaults control if data is also loaded</summary>
		LoadFlags_LoadMetadataOnly = 0x00000200,
		/// <summary> Load layers that are marked hidden in the TOC (defined like this for LoadMapFile API calls only, otherwise use Set/GetHiddenLayers API)</summary>
		LoadFlags_UseHiddenLayers = 0x00000400,
		/// <summary> Force the rectification flag with a prompt</summary>
		LoadFlags_ForceRectify = 0x00000800,
		/// <summary> Indicates that this file is actually meant to be a 3D model</summary>
		LoadFlags_IsModelLoad = 0x00001000,
		/// <summary> Don't do any auto-registration of possible image bands</summary>
		LoadFlags_NoPicturePos = 0x00002000,
		/// <summary> If unable to determine normal load method, always prompt for DEM, without a cancel button. Ignored for TIN-based files.</summary>
		LoadFlags_LoadUnknownAsImage = 0x00004000,
		/// <summary> If unable to determine normal load method, always prompt for DEM, without a cancel button. Ignored for TIN-based files.</summary>
		LoadFlags_LoadUnknownAsGrid = 0x00008000,
		/// <summary> Prompt only for whether to position if it's a potential image file+DEM</summary>
		LoadFlags_OnlyPicturePos = 0x00010000,
		/// <summary> Disable error message if there is no data to visualize at the load location</summary>
		LoadFlags_NoEmptyError = 0x00020000,
		/// <summary> Disable rendeing of model (3d) features</summary>
		LoadFlags_No3dModels = 0x00040000,
		/// <summary> Use the specified default options (GlobalMapperProjPreferences.DefaultNewLayerLoadOpts) for the Load Options during any file load (if there are no UI prompts)</summary>
		LoadFlags_UseDefaultLoadOpts = 0x00080000,
		/// <summary> If this many pixels or larger the load auto-blending won't be permitted (but is still on by default in the GUI)</summary>
		LoadFlags_NoBlendAllowed = 0x00100000,
		/// <summary> Disable automatic file splitting </summary>
		LoadFlags_DisableSplit = 0x00200000,
		/// <summary> Don't prompt to download file from Amazon S3 server (skipped if loading with the C API and not specifying this flag)</summary>
		LoadFlags_NoWebDownload = 0x00400000
	}

	/// <summary>Defines how verbose a log should be generated</summary>
	public enum GM_LogLevel_t8 : byte
	{
		/// <summary>Only record very critical information</summary>
		Log_Critical,
		/// <summary>Only record errors and critical information</summary>
		Log_Error,
		/// <summary>Record anything important, may result in fair amounts of logging</summary>
		Log_Warning,
		/// <summary>Record anything of interest, including basic current operation information, may result in very large log</summary>
		Log_Status,
		/// <summary>Used for debugging new application features, should never be left on in a final product</summary>
		Log_Debug,
		/// <summary>Developer-only information that may cause performance problems</summary>
		Log_ExtremeDebug,
		/// <summary>Record timing of specified events</summary>
		Log_Timing = 100,      // special case
		
		/// <summary> Log level used for important status information</summary>
		Log_ImportantStatus = Log_Error,
		/// <summary>
		/// Alias for the most verbose ordinary level, 5. Log_Timing at 100 sits outside this range
		/// on purpose, so a level comparison against this value excludes it.
		/// </summary>
		Log_HighestLogLevel = Log_ExtremeDebug,
		/// <summary>
		/// 0xFD to 0xFF are sentinels at the top of the byte range, well above every real level, so
		/// they cannot be mistaken for a verbosity level.
		/// </summary>
		Log_DontLog = 0xFD,
		Log_Nothing = 0xFE,
		/// <summary>
		/// 0xFF is the largest byte value and stays clear of all real levels.
		/// </summary>
		Log_NotRead = 0xFF
	};

	/// <summary>
	/// Byte-sized values; MapCatalog_NumDisplayTypes is the count of display types (4), not a type.
	/// </summary>
	public enum GM_MapCatalogDisplayType_t8 : byte
	{
		MapCatalog_DisplayTypePercent,
		MapCatalog_DisplayTypePixelSize,
		MapCatalog_DisplayTypeScale,
		MapCatalog_DisplayTypeScaleRange,
		/// <summary>
		/// Keep this count last so it stays equal to the number of entries before it.
		/// </summary>
		MapCatalog_NumDisplayTypes
	}

	/// <summary>
	/// MapCatalog_NumMapOpts is a count (1), not an option.
	/// </summary>
	public enum GM_MapCatalogMapOpt_t8 : byte
	{
		MapCatalog_SetMapProjection,
		MapCatalog_NumMapOpts
	}

	/// <summary>
	/// MapLayout_NumPieceTypes is a count (3), not a piece type.
	/// </summary>
	public enum GM_MapLayoutPiece_t8 : byte
	{
		MapLayout_Scale,
		MapLayout_ElevLegend,
		MapLayout_MapLegend,
		MapLayout_NumPieceTypes
	}

	/// <summary>
	/// If an instance of this delegate is handed to native code, the managed side must hold a
	/// reference to it for as long as native code may call it. Otherwise the garbage collector can
	/// reclaim it and the callback pointer becomes invalid.
	/// </summary>
	public delegate void GM_MessageCallbackDef(String msg);


	/// <summary>
	/// 0 and 1 set a setting absolutely; 2 flips whatever the current state is, so applying Toggle
	/// twice returns the setting to where it started.
	/// </summary>
	public enum GM_MiscOptVal_t8 : byte
	{
		MiscOptVal_Off   = 0,
		MiscOptVal_On    = 1,
		MiscOptVal_Toggle = 2,
	}

	#endregion
} // end namespace GlobalMapper.Types
