/*
 * Declares the managed entry points into the native GlobalMapperInterface.dll so the rest of the
 * program can load layers, draw them, project coordinates, edit vector features, query terrain and
 * lidar data, track GPS and export results. Every declaration is a static extern stub: the runtime
 * binds it to the native export of the same name on first call, marshals the arguments and hands
 * back the native result. Native objects never cross as managed objects; layers, packages,
 * queries, catalogs and feature records travel as IntPtr handles, which calls here create and
 * later calls receive again. Most calls return a GM_Error_t32 status instead of throwing, so
 * success has to be checked on every returned value. Callbacks registered through the
 * Set...Callback imports are delegates the native side keeps and may call later.
 */
namespace GlobalMapper {
    using System.Runtime.InteropServices;
    using GlobalMapper.Database;
    using GlobalMapper.GM3D;
    using GlobalMapper.GPS;
    using GlobalMapper.Lidar;
    using GlobalMapper.Types;
    using System;
    using System.Text;

    /// <summary>
    /// Native handles returned by one import are only meaningful to other imports of this class.
    /// For example, the IntPtr written to aLayer by GM_LoadLayer is what GM_DrawLayer,
    /// GM_GetPixelColor or GM_CloseLayer expect as aLayer. Because the stubs do no checking of
    /// their own, a stale or already closed handle reaches native code unchanged. No call here
    /// throws on a failing status, so a GM_Error_t32 that is ignored lets execution continue with
    /// out values that may never have been written.
    /// </summary>
    internal class GM_DLLImports {
        /// <summary>
        /// Every DllImport in this class names this constant, so changing it retargets all entry
        /// points at once. The runtime resolves the library lazily on the first call through any
        /// stub. A missing file surfaces then as DllNotFoundException, and a missing export as
        /// EntryPointNotFoundException, rather than at startup.
        /// </summary>
        private const string DLLFileName = "GlobalMapperInterface.dll";
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_3DCloseViewWindow();
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_3DGetCameraPosition(out double aX, out double aY, out float aElev, out double aHeading,
            out double aPitch, out double aBank);
        [DllImport(DLLFileName)]
        public static extern byte GM_3DIsWindowOpen();
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_3DPositionCamera(double aX, double aY, float aElev, double aHeading, double aPitch,
            double aBank);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_3DSaveViewToFile(string aFilename, GM_RasterExportFormat_t32 aFormat, int aPixWidth,
            int aPixHeight);
        [DllImport(DLLFileName)]
        public static extern void GM_3DSetChangeViewCallback(UM_3DChangeViewCallbackFunc aCallbackFunc, IntPtr aUserData);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_3DSetView(IntPtr aLayerList, uint aLayerCount, GM_DrawFlags_t32 aDrawFlags,
            IntPtr aWorldBounds, IntPtr aPixelRect, uint aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_DBGetTableList(out IntPtr aTableList, string aConnectionInfo);
        [DllImport(DLLFileName)]
        public static extern byte GM_DBIsDatabaseFile(string aFileName);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_DBMakeConnectionString(StringBuilder aConnectionStr, uint aBufferLength,
            ref GM_DBConnectionParams_t aConnectionParams);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_DBSelectTable(out IntPtr aTableList, string aConnectionStr);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_DBSelectExportTable(StringBuilder aTable, uint aBufferLength,
            out byte aTableExists, string aConnectionStr);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_DBTestConnection(string aConnectionStr);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_DBTableList_Free(ref IntPtr aTableList);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_DBTableList_GetCount(out uint aCount, IntPtr aTableList);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_DBTableList_GetTableName(StringBuilder aTableName, uint aIndex, IntPtr aTableList);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GPSRenderVessel(IntPtr aDC, IntPtr aWorldBounds, IntPtr aPixelRect, uint aVesselHeight,
            uint aVesselWidth, uint aVesselColor);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GPSStartTrackingNMEAFile(string aFilename, GM_gps_nmea_flags_t32 aNmeaFlags,
            UM_GPSCallbackFunc aCallbackFunc, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GPSStartTrackingSerial(GM_gps_format_t8 aFormat, byte aPort, uint aBaud,
            UM_GPSCallbackFunc aCallbackFunc, uint aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GPSStartTrackingUSB(UM_GPSCallbackFunc aCallbackFunc, uint aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GPSStopTracking();
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GPSGetAltitude(out float aAltitude);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GPSGetBearing(out float aBearing);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GPSGetFixInfo(out float aHorzPosError, out float aVertPosError, out float aPDOP,
            out uint aNumSats);
        [DllImport(DLLFileName)]
        public static extern GM_gps_fix_t8 GM_GPSGetFixType();
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GPSGetLocation(out GM_Point_t aCurPos, byte aGetLatLon);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GPSGetTimeEx(out long aFixTime, out double aFractionalSeconds);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GPSGetVelocity(out float aVelocity);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_CloseLayer(IntPtr aLayer);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_ClosePackage(IntPtr aPackage);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_FlushLayerCache(IntPtr aLayer);
        /// <summary>
        /// The result is a bare pointer rather than a marshaled struct. Callers test it against
        /// IntPtr.Zero and then read it with Marshal.PtrToStructure into the matching layout type.
        /// </summary>
        [DllImport(DLLFileName)]
        public static extern IntPtr GM_GetLayerInfo(IntPtr aLayer);
        /// <summary>
        /// The return value points to an array of layer handles and aLayerCount tells how many
        /// there are. Entry i sits at offset i * IntPtr.Size. For example, with three layers in a
        /// 64-bit process the handles are read at offsets 0, 8 and 16.
        /// </summary>
        [DllImport(DLLFileName)]
        public static extern IntPtr GM_GetLoadedLayerList(out uint aLayerCount);
        /// <summary>
        /// Returns the current orientation value itself, not an error code.
        /// </summary>
        [DllImport(DLLFileName)]
        public static extern double GM_GetOrientation();
        [DllImport(DLLFileName)]
        public static extern IntPtr GM_GetPackageLayerList(IntPtr aPackage, out uint aLayerCount);
        [DllImport(DLLFileName, CharSet = CharSet.Ansi)]
        public static extern GM_Error_t32 GM_LoadGenericAsciiTextLayer([MarshalAs(UnmanagedType.LPStr)] string aFilename, out IntPtr aLayer, GM_LoadFlags_t32 aLoadFlags, IntPtr aFormatInfo, IntPtr aProj);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_LoadLayer(string aFilename, out IntPtr aLayer, GM_LoadFlags_t32 aLoadFlags);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_LoadLayerListEx(string aFilename, out IntPtr aLayerList, out uint aNumLoadedLayers,
            GM_LoadFlags_t32 aLoadFlags, string aExtraLoadOptions);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_LoadOnlineLayer(string aSourceName, IntPtr aLatLonRect, out IntPtr aLayer,
            string aExtraLoadOptions);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_LoadPackage(string aFilename, out IntPtr aPackage, GM_LoadFlags_t32 aLoadFlags);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_LoadRectifiedLayer(string aFilename, out IntPtr aLayer, GM_LoadFlags_t32 aLoadFlags,
            IntPtr aGCPList, uint aNumGCPs, ref GM_Projection_um aProj);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_RepositionLayer(IntPtr aLayer, IntPtr aGCPList, uint aNumGCPs, ref GM_Projection_um aProj);
        [DllImport(DLLFileName)]
        public static extern void GM_RestoreDefaultSettings();
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_RunScript(string aFilenameOrText, out IntPtr aLayerList, out uint aNumLoadedLayers,
            GM_LoadFlags_t32 aLoadFlags, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SaveWorkspaceEx(string aFilename, IntPtr aLayerList, uint aLayerCount, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern void GM_SetChildLayerOpCallback(UM_ChildLayerOpCallbackFunc aCallbackFunc, IntPtr aUserData);
        [DllImport(DLLFileName)]
        public static extern IntPtr GM_GetAvailableOnlineSourceList(out uint aSourceCnt);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GetOnlineLayerLocationMetadata(IntPtr aLayer, double aXCoord, double aYCoord, out string aOutFilename, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GetOnlineLayerZoomScale(IntPtr aLayer, IntPtr aWorldBounds, IntPtr aPixelRect,
            byte aForExport, string aExtraOpts, out uint aZoomScale, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GetOnlineSourceInfo(string aSourceName, IntPtr aSourceInfo, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_AddCustomShader(ref GM_CustomShader_um aShader, uint aReserved);
        [DllImport(DLLFileName)]
        public static extern uint GM_GetBackgroundColor();
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_DrawGridLinesEx(IntPtr aDC, byte aLatLonGrid, double aGridSpacing, IntPtr aWorldBounds,
            int aLeftPixel, int aTopPixel, int aPixelWidth, int aPixelHeight, IntPtr aMaxGridBounds);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_DrawLayer(IntPtr aDC, IntPtr aLayer, IntPtr aWorldBounds, int aLeftPixel,
            int aTopPixel, int aPixelWidth, int aPixelHeight);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_DrawLayerList(IntPtr aDC, IntPtr aLayerList, int aLayerCount, GM_DrawFlags_t32 aDrawFlags,
            IntPtr aWorldBounds, int aLeftPixel, int aTopPixel, int aPixelWidth, int aPixelHeight);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_DrawLayerListEx(IntPtr aDC, IntPtr aLayerList, int aLayerCount,
            GM_DrawFlags_t32 aDrawFlags, IntPtr aWorldBounds, int aLeftPixel, int aTopPixel, int aPixelWidth, int aPixelHeight, string aExtraOpts);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_DrawLayerListToMemory(IntPtr aLayerList, uint aLayerCount,
            GM_DrawFlags_t32 aDrawFlags, IntPtr aWorldBounds, GM_ColorFormat_t32 aColorFormat, int aPixelWidth, int aPixelHeight,
            IntPtr aDataBuf, int aRowWidthBytes);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_DrawPackageList(IntPtr aDC, IntPtr aPackageList, uint aPackageCount,
            GM_DrawFlags_t32 aDrawFlags, IntPtr aWorldBounds, int aLeftPixel, int aTopPixel, int aPixelWidth, int aPixelHeight);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GetElevationOverrides(IntPtr aLayer, IntPtr aOptions);
        [DllImport(DLLFileName)]
        public static extern IntPtr GM_GetElevationShaders(out uint aNumShaders, byte aCustomOnly);
        [DllImport(DLLFileName)]
        public static extern double GM_GetLastDrawnScale(IntPtr aDC);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GetRasterDisplayOptions(IntPtr aLayer, out GM_RasterDisplayOptions_um aOptions);
        [DllImport(DLLFileName)]
        public static extern IntPtr GM_GetShaderDisplayOptions();
        [DllImport(DLLFileName)]
        public static extern IntPtr GM_GetVerticalDisplayOptions();
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_LoadMapLayoutFile(string aFilename, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_RemoveCustomShader(string aShaderName);
        [DllImport(DLLFileName)]
        public static extern uint GM_SetBackgroundColor(uint aBgColor);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetElevationOverrides(IntPtr aLayer, ref GM_ElevationOverrides_t aOptions);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetLayerEnabled(IntPtr aLayer, byte aEnable);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetLayerPalette(IntPtr aLayer, IntPtr aNewPalette, uint aNumPalEntries, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetOrientation(double aOrientation);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetRasterDisplayOptions(IntPtr aLayer, ref GM_RasterDisplayOptions_um aOptions);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetShaderDisplayOptions(ref GM_ShaderOptions_t aOptions);
        [DllImport(DLLFileName)]
        public static extern float GM_SetVectorDrawScale(float aDrawScale);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetVerticalDisplayOptions(ref GM_VerticalDisplayOptions_t aVertDispOpts);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_ShowLayerOptionsDialog(IntPtr aLayerList, int aLayerCount);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_CalcBearing(double aFromX, double aFromY, double aToX, double aToY,
            GM_CalcBearingFlags_t8 aFlags, out double aBearing);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_CalcDistance(double aFromX, double aFromY, double aToX, double aToY, byte aLatLon,
            out double aDist);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_CalcEnclosedArea(IntPtr aPtList, uint aNumPoints, IntPtr aProj, out double aArea);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_CalcProjectedLocation(double aFromX, double aFromY, double aBearing, double aDist,
            out double aToX, out double aToY, byte aLatLon);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_CalcScaleRectangle(ref GM_Point_t aCenterPoint, double aScale, IntPtr aDC,
            int aPixWidth, int aPixHeight, out GM_Rectangle_um aScaleRect);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_CalcWorldRectSize(IntPtr aWorldBounds, out double aWidthMeters, out double aHeightMeters);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_ConvertCoordGroundToPixel(double aGroundX, double aGroundY,
            out int aPixelX, out int aPixelY, IntPtr aWorldBounds, IntPtr aPixelRect);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_ConvertCoordGroundToPixelDouble(double aGroundX, double aGroundY,
            out double aPixelX, out double aPixelY, IntPtr aWorldBounds, IntPtr aPixelRect);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_ConvertCoordGroundToPixelWithOrientation(double aGroundX, double aGroundY,
            out int aPixelX, out int aPixelY, IntPtr aWorldBounds, IntPtr aPixelRect, double aOrientation);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_ConvertCoordGroundToPixelWithOrientationDouble(double aGroundX, double aGroundY,
            out double aPixelX, out double aPixelY, IntPtr aWorldBounds, IntPtr aPixelRect, double aOrientation);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_ConvertCoordLayerGroundToPixel(IntPtr aLayer, double aGroundX, double aGroundY,
            out double aPixelX, out double aPixelY);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_ConvertCoordLayerPixelToGround(IntPtr aLayer, double aPixelX, double aPixelY,
            out double aGroundX, out double aGroundY);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_ConvertCoordPixelToGround(int aPixelX, int aPixelY, out double aGroundX,
            out double aGroundY, IntPtr aWorldBounds, IntPtr aPixelRect);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_ConvertCoordPixelToGroundDouble(double aPixelX, double aPixelY, out double aGroundX,
            out double aGroundY, IntPtr aWorldBounds, IntPtr aPixelRect);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_ConvertCoordPixelToGroundWithOrientation(int aPixelX, int aPixelY,
            out double aGroundX, out double aGroundY, IntPtr aWorldBounds, IntPtr aPixelRect, double aOrientation);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_ConvertCoordPixelToGroundWithOrientationDouble(double aPixelX, double aPixelY,
            out double aGroundX, out double aGroundY, IntPtr aWorldBounds, IntPtr aPixelRect, double aOrientation);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_AddCustomDatum(ref GM_DatumInfo_t aDatumInfo, out DATUM aDatumCode);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_AddCustomEllipsoid([MarshalAs(UnmanagedType.LPStr)] string aEllipsoidName,
            double aSemiMajor, double aSemiMinor);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_AreProjectionsEquivalent(ref GM_Projection_um aProj1, ref GM_Projection_um aProj2,
            out byte aEquivalent);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_DecodeMGRSCoordinates(string aMgrsStr, out double aX, out double aY,
            byte aLatLon);
        [DllImport(DLLFileName)]
        public static extern IntPtr GM_GetAvailableProjectionList(out uint aProjCnt);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GetDatumInfo(DATUM aDatumCode, IntPtr aDatumInfo);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GetMGRSCoordinates(double aX, double aY, byte aLatLon, StringBuilder aMgrsStr);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GetProjection(out GM_Projection_um aProj);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_LoadProjectionFile([MarshalAs(UnmanagedType.LPStr)] string aFilename,
            out GM_Projection_um aProj);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_LoadProjectionFromEPSGCode(uint aEpsgCode, out GM_Projection_um aProj);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_LoadProjectionFromWKTString(string aStr, out GM_Projection_um aProj);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_ProjectionGetBase(IntPtr aProjIn, out GM_Projection_um aProjBase);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_ProjectPoint(double aXIn, double aYIn, out double aXOut, out double aYOut, IntPtr aProjIn, IntPtr aProjOut);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_ProjectPointAtElev(double aXIn, double aYIn, out double aXOut, out double aYOut, IntPtr aProjIn,
            IntPtr aProjOut, double aElev);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_ProjectPointFromECEF(double aX, double aY, double aZ, out double aXOut, out double aYOut,
            out double aZOut, DATUM aDatum, IntPtr aProjOut);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_ProjectPointList(IntPtr aPointList, uint aNumPoints, IntPtr aElevList, IntPtr aProjIn, IntPtr aProjOut);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_ProjectPointToECEF(double aXIn, double aYIn, double aZIn, out double aX,
            out double aY, out double aZ, DATUM aDatum, IntPtr aProjIn);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_ProjectRectangle(ref GM_Rectangle_um aRectIn, out GM_Rectangle_um aRectOut, IntPtr aProjIn,
            IntPtr aProjOut);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SaveProjectionToFile(string aFilename, ref GM_Projection_um aProj, uint aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SaveProjectionToString(ref GM_Projection_um aProj, StringBuilder aStrBuf, uint aBufSize,
            uint aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SelectProjectionEx(out GM_Projection_um aSelProj, IntPtr aInitProj,
            IntPtr aDlgPos, GM_SelectProjFlags_t32 aFlags, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern void GM_SetQueryProjectionCallback(UM_QueryProjectionCallbackDef aCallbackFunc);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetProjectionEx(IntPtr aProj, IntPtr aLatLonRect, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_ExportElevationEx(string aFilename, GM_ElevationExportFormat_t32 aFormat,
            IntPtr aLayerList, uint aLayerCount, IntPtr aWorldBounds, int aPixelWidth, int aPixelHeight,
            GM_RasterExportFlags_t32 aFlags, GM_ElevUnits_t8 aElevUnits, [MarshalAs(UnmanagedType.LPStr)] string aExtraFlags);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_ExportGeoPackage(string aFilename, IntPtr aLayerList, uint aLayerCount, IntPtr aWorldBounds,
            IntPtr aExportOpts);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_ExportMapLayoutComponent(string aFilename, GM_MapLayoutPiece_t8 aPiece,
            IntPtr aWorldBounds, int aPixelWidth, int aPixelHeight, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_ExportPackage(string aFilename, IntPtr aLayerList, uint aLayerCount,
            IntPtr aWorldBounds, double aSimpThreshold, GM_PackageExportFlags_t32 aFlags);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_ExportPDF(string aFilename, IntPtr aLayerList, uint aLayerCount,
            IntPtr aWorldBounds, IntPtr aExportOpts);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_ExportRasterEx(string aFilename, GM_RasterExportFormat_t32 aFormat,
            IntPtr aLayerList, uint aLayerCount, IntPtr aWorldBounds, int aPixelWidth, int aPixelHeight,
            GM_RasterExportFlags_t32 aFlags, string aExtraFlags);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_ExportRasterFromBitmap(string aFilename, IntPtr aBitmap, IntPtr aDC,
            GM_RasterExportFormat_t32 aFormat, IntPtr aWorldBounds, GM_RasterExportFlags_t32 aFlags);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_ExportVectorList(string aFilename, GM_VectorExportFormat_t32 aFormat, IntPtr aLayerList,
            uint aLayerCount, IntPtr aWorldBounds, GM_VectorExportFlags_t32 aFlags, IntPtr aFormatOptions,
            string aExtraFlags, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_ExportWebFormat(string aFilename, GM_WebExportFormat_t32 aWebFormat, IntPtr aLayerList,
            uint aLayerCount, IntPtr aWorldBounds, ref GM_WebFormatExportOpts_um aExportOpts, string aExtraFlags);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetExportCropAreas(IntPtr aAreaList, uint aNumAreas, IntPtr aAreaProj);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GetLocationColor(IntPtr aLayer, double aXCoord, double aYCoord, out GM_Color_t aColor);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GetLocationElevation(IntPtr aLayer, double aXCoord, double aYCoord, out float aElev);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GetLocationElevationEx(IntPtr aLayerList, uint aLayerCount, double aXCoord, double aYCoord,
            out float aElev);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GetPixelBandValue(IntPtr aLayer, int aRow, int aCol, int aBand, IntPtr aVal);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GetPixelColor(IntPtr aLayer, int aRow, int aCol, out GM_Color_t aColor);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GetPixelColorRow(IntPtr aLayer, int aRow, IntPtr aColorRow, uint aInvalidVal);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GetPixelDataInRect(IntPtr aLayer, IntPtr aPixelRect, ref GM_RasterLayout_um aRasterLayout,
            IntPtr aDataBuf, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GetPixelElevation(IntPtr aLayer, int aRow, int aCol, IntPtr aElev);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GetPixelElevationRow(IntPtr aLayer, int aRow, IntPtr aElevRow, float aInvalidVal);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_FindFeaturesInArea(IntPtr aLayerList, uint aLayerCount, GM_FindFlags_t32 aFindFlags,
            ref GM_AreaFeature_um aAreaToSearch, ref GM_Projection_um aAreaProj, out GM_FoundFeatureResults_um aResults,
            IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_FindNearestAddress(ref GM_Point_t aSearchPt, IntPtr aLayerList, uint aLayerCount,
            StringBuilder aAddressStr, uint aMaxAddressLen, double aMaxDistMeters, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_FindNearestFeatures(ref GM_Point_t aPixelSearchPt, IntPtr aLayerList, uint aLayerCount,
            GM_FindFlags_t32 aFindFlags, IntPtr aWorldBounds, IntPtr aPixelRect, IntPtr aNearestFeatures,
            uint aMaxFeatures, out uint aFoundFeatureCnt, uint aMaxDistPixels);
        [DllImport(DLLFileName)]
        public static extern void GM_FreeAreaFeature(IntPtr aAreaFeature);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_FreeFeatureResultList(IntPtr aResultList);
        [DllImport(DLLFileName)]
        public static extern void GM_FreeLineFeature(IntPtr aLineFeature);
        [DllImport(DLLFileName)]
        public static extern void GM_FreePointFeature(IntPtr aPointFeature);
        [DllImport(DLLFileName)]
        public static extern IntPtr GM_GetAreaFeatureEx(IntPtr aLayer, uint aAreaIndex, GM_GetFeatureFlags_t32 aFlags, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GetFeatureElevation(IntPtr aLayer, GM_FeatureClassType_t8 aFeatureClassType,
            uint aFeatureIndex, out float aElev);
        [DllImport(DLLFileName)]
        public static extern IntPtr GM_GetLineFeatureEx(IntPtr aLayer, uint aLineIndex, GM_GetFeatureFlags_t32 aFlags, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern IntPtr GM_GetPointFeatureEx(IntPtr aLayer, uint aPointIndex, GM_GetFeatureFlags_t32 aFlags, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_DeleteFeature(IntPtr aLayer, GM_FeatureClassType_t8 aFeatureClassType,
            uint aFeatureIndex, byte aDelete);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_DeleteHoleInArea(IntPtr aLayer, uint aAreaIndex, uint aHoleIndex, byte aDelete);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_IsFeatureDeleted(IntPtr aLayer, GM_FeatureClassType_t8 aFeatureClassType,
            uint aFeatureIndex, out byte aIsDeleted);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_IsHoleInAreaDeleted(IntPtr aLayer, uint aAreaIndex, uint aHoleIndex, out byte aIsDeleted);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetAreaFeaturePointListEx(IntPtr aLayer, uint aAreaIndex, uint aHoleIndex,
            IntPtr aPointList, uint aPointCount, byte aPosInLayerCoords, IntPtr aElevList);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetFeatureAttrList(IntPtr aLayer, GM_FeatureClassType_t8 aFeatureClassType,
            uint aFeatureIndex, IntPtr aAttrList, ushort aNumAttrs);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetFeatureClass(IntPtr aLayer, GM_FeatureClassType_t8 aFeatureClassType,
            uint aFeatureIndex, ushort aFeatureClass);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetFeatureDescription(IntPtr aLayer, GM_FeatureClassType_t8 aFeatureClassType,
            uint aFeatureIndex, string aDesc);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetFeatureLabel(IntPtr aLayer, GM_FeatureClassType_t8 aFeatureClassType,
            uint aFeatureIndex, string aLabel);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetLayerCodePage(IntPtr aLayer, int aCodePage);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetLayerDescription(IntPtr aLayer, string aDesc);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetLayerElevationAttribute(IntPtr aLayer, string aAttrName, uint aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetLayerElevationUnits(IntPtr aLayer, GM_ElevUnits_t8 aElevUnits);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetLayerHeightAttribute(IntPtr aLayer, string aAttrName, uint aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetLayerHeightUnits(IntPtr aLayer, GM_ElevUnits_t8 aHeightUnits);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetLayerLabelAttribute(IntPtr aLayer, string aAttrName, uint aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetLayerUserData(IntPtr aLayer, IntPtr aUserData);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetLayerUserText(IntPtr aLayer, string aUserText);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetLineFeaturePointListEx(IntPtr aLayer, uint aLineIndex, IntPtr aPointList,
            uint aPointCount, byte aPosInLayerCoords, IntPtr aElevList);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetPointFeaturePosition(IntPtr aLayer, uint aPointIndex, ref GM_Point_t aPosition,
            byte aPosInLayerCoords);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_AddCustomAreaClass(string aName, ref GM_AreaStyle_um aStyle,
            out AreaFeatureClass_t16 aFeatureCode);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_AddCustomBrushStyle(string aImageFilename, string aStyleName,
            out GM_BrushStyle_t16 aStyleVal);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_AddCustomLineClass(string aName, ref GM_LineStyle_um aStyle,
            out LineFeatureClass_t16 aFeatureCode);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_AddCustomPointClass(string aName, ref GM_PointStyle_um aStyle,
            out PointFeatureClass_t16 aFeatureCode);
        [DllImport(DLLFileName, CharSet = CharSet.Ansi)]
        public static extern GM_Error_t32 GM_AddCustomSymbol(string aSymbolFilename, string aSymbolName);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GetAreaFeatureClassDrawStyle(AreaFeatureClass_t16 aFeatureClass, IntPtr aAreaStyle);
        [DllImport(DLLFileName)]
        public static extern IntPtr GM_GetAvailableSymbolNames(out uint aNumSymbols);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GetLineFeatureClassDrawStyle(LineFeatureClass_t16 aFeatureClass, IntPtr aLineStyle);
        [DllImport(DLLFileName, CharSet = CharSet.Ansi)]
        public static extern GM_Error_t32 GM_GetPointFeatureClassDrawStyle(PointFeatureClass_t16 aFeatureClass, IntPtr aPointStyle);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_RemoveCustomBrushStyle(string aBrushName);
        [DllImport(DLLFileName, CharSet = CharSet.Ansi)]
        public static extern GM_Error_t32 GM_RemoveCustomSymbol(string aSymbolName);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SelectAreaStyle(IntPtr aAreaStyle);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SelectFont(IntPtr aFont);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SelectLineStyle(IntPtr aLineStyle);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetAreaFeatureClassDrawStyle(AreaFeatureClass_t16 aFeatureClass, IntPtr aAreaStyle);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetAreaFeatureDrawStyle(IntPtr aLayer, uint aAreaIndex, IntPtr aAreaStyle);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetLineFeatureClassDrawStyle(LineFeatureClass_t16 aFeatureClass, IntPtr aLineStyle);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetLineFeatureDrawStyle(IntPtr aLayer, uint aLineIndex, IntPtr aLineStyle);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetPointFeatureClassDrawStyle(PointFeatureClass_t16 aFeatureClass, IntPtr aPointStyle);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetPointFeatureDrawStyle(IntPtr aLayer, uint aPointIndex, IntPtr aPointStyle);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GetFeatureClassInfo(ushort aFeatureClass, GM_FeatureClassType_t8 aFeatureClassType,
            IntPtr aFeatureClassInfo);
        [DllImport(DLLFileName)]
        public static extern byte GM_SetFeatureClassEnabled(ushort aFeatureClass, GM_FeatureClassType_t8 aFeatureClassType,
            byte aEnable);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_CalcAreaElevStats(IntPtr aLayerList, uint aLayerCount, out GM_AreaElevStats_t aElevStats,
            IntPtr aAreaPoints, uint aNumPoints, double aXSpacing, double aYSpacing, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_CalcViewShed(IntPtr aLayer, IntPtr aViewShedParams, out IntPtr aViewShedLayer);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_CalcVolumeAlongLine(IntPtr aLayer, IntPtr aVolumeParams, out double aCutVolume,
            out double aFillVolume);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_CalcVolumeOfArea(IntPtr aLayer, IntPtr aVolumeParams, out double aCutVolume,
            out double aFillVolume);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_CombineTerrainLayers(ref GM_GridCombineSetup_t aSetup, out IntPtr aCombinedLayer,
            IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GenerateAreasFromEqualValues(IntPtr aLayer, IntPtr aSetup, out IntPtr aCreatedLayer);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GenerateContoursEx(IntPtr aLayerList, uint aLayerCount,
            ref GM_ContourParams_t aContourParams, out IntPtr aContourLayer);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GenerateDensityGrid(IntPtr aPointLayer, IntPtr aGridParams, out IntPtr aGridLayer);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GenerateElevationGrid(IntPtr aLayerList, uint aLayerCount, ref GM_GridGenSetup_um aGridSetup,
            out IntPtr aGridLayer, IntPtr aTinLayer);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GenerateRoughnessGrid(IntPtr aLandCoverLayer, ref GM_RoughnessGridParams_um aGridParams,
            out IntPtr aGridLayer, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GenerateWatershed(IntPtr aLayerList, uint aLayerCount,
            ref GM_WatershedParams_t aWatershedParams, out IntPtr aStreamLayer, out IntPtr aDrainageAreaLayer, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GetPathProfile(IntPtr aLayer, double aStartX, double aStartY, double aEndX,
            double aEndY, IntPtr aElevList, uint aListSize, float aDfltElev);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GetPathProfileLOS(IntPtr aLayer, IntPtr aParams);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GetPathProfileLOSEx(IntPtr aLayerList, uint aLayerCount, IntPtr aParams);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_MapCatalogAddFile(IntPtr aCatalogLayer, string aFilename);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_MapCatalogAddLayer(IntPtr aCatalogLayer, IntPtr aMapLayer);
        [DllImport(DLLFileName)]
        public static extern IntPtr GM_MapCatalogCreate(string aDescription, IntPtr aProj);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_MapCatalogDisableMap(IntPtr aCatalogLayer, uint aMapIndex, byte aDisable);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_MapCatalogGetInfo(IntPtr aCatalogLayer, out GM_MapCatalogInfo_t aCatalogInfo);
        [DllImport(DLLFileName)]
        public static extern IntPtr GM_MapCatalogGetMapInfo(IntPtr aCatalogLayer, uint aMapIndex);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_MapCatalogChangeMapOrder(IntPtr aCatalogLayer, uint aCurMapIndex, uint aNewMapIndex,
            int aNumMapsToMove, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_MapCatalogRemoveMap(IntPtr aCatalogLayer, uint aMapIndex);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_MapCatalogSave(IntPtr aCatalogLayer, string aFilename);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_MapCatalogSetDisplayInfo(IntPtr aCatalogLayer, GM_MapCatalogDisplayType_t8 aDisplayType,
            double aDisplayValue, double aDisplayValue2, byte aHideBounds);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_MapCatalogSetMapOption(IntPtr aCatalogLayer, uint aMapIndex,
            GM_MapCatalogMapOpt_t8 aMapOpt, IntPtr aMapProj);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_AddAreaToVectorLayer(IntPtr aLayer, ref GM_AreaFeature_um aArea,
            GM_AddFeatureFlags_t8 aFlags);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_AddHoleInArea(IntPtr aLayer, uint aAreaIndex, ref GM_HoleInArea_t aNewHoleDef,
            byte aCheckHoleInParent);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_AddLineToVectorLayer(IntPtr aLayer, ref GM_LineFeature_um aLine,
            GM_AddFeatureFlags_t8 aFlags);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_AddPointToVectorLayer(IntPtr aLayer, ref GM_PointFeature_um aPoint,
            GM_AddFeatureFlags_t8 aFlags);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_CombineAreas(IntPtr aAreaList, uint aNumAreas, IntPtr aAreaProj,
            IntPtr aNewAreaLayer);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_CreateBufferArea(IntPtr aFeatureLayer, GM_FeatureClassType_t8 aFeatureClassType,
            uint aFeatureIndex, double aBufferDistance, IntPtr aBufferLayer);
        [DllImport(DLLFileName)]
        public static extern IntPtr GM_CreateCustomElevGridLayerEx([MarshalAs(UnmanagedType.LPStr)] string aDescription,
            ref GM_Projection_um aProj, ref GM_GridLayout_t aGridLayout, IntPtr aElevGrid, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern IntPtr GM_CreateCustomRasterLayer(string aDescription, ref GM_Projection_um aProj,
            ref GM_RasterLayout_um aRasterLayout, IntPtr aDataBuf);
        [DllImport(DLLFileName)]
        public static extern IntPtr GM_CreateCustomVectorLayer(string aDescription, ref GM_Projection_um aProj);
        [DllImport(DLLFileName)]
        public static extern IntPtr GM_CreateVectorLayerFromFindResults([MarshalAs(UnmanagedType.LPStr)] string aDescription,
            ref GM_Projection_um aProj, ref GM_FoundFeatureResults_um aResultList);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_CreateS63UserPermitFile(string aFilename);
        [DllImport(DLLFileName)]
        public static extern IntPtr GM_GetFilterString();
        [DllImport(DLLFileName)]
        public static extern IntPtr GM_GetMACAddress();
        [DllImport(DLLFileName)]
        public static extern IntPtr GM_GetMiscOption(GM_MiscOpt_t32 aOpt, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern uint GM_GetSDKBuildDate();
        [DllImport(DLLFileName)]
        public static extern uint GM_GetSDKVersion();
        [DllImport(DLLFileName)]
        public static extern byte GM_IsRegistered();
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_LogMessage(GM_LogLevel_t8 level, string message);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SelectFile(StringBuilder aFilename, string aFilterStr, string aInitialDir, IntPtr aParentWnd);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetLicenseKey(string aXmlKeyStr, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern void GM_SetMessageCallback(GM_MessageCallbackDef aCallBackFunc);
        [DllImport(DLLFileName)]
        public static extern void GM_SetMessageCallbackEx(GM_MessageCallbackDef aCallBackFunc, byte aThreadLocal, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern byte GM_SetMiscOption(GM_MiscOpt_t32 aOpt, byte aNewValue);
        [DllImport(DLLFileName)]
        public static extern IntPtr GM_SetMiscOptionEx(GM_MiscOpt_t32 aOpt, IntPtr aNewValue, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern IntPtr GM_SetMiscOptionEx(GM_MiscOpt_t32 aOpt, [MarshalAs(UnmanagedType.LPStr)] String aNewValue, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern void GM_SetProgressCallback(GM_ProgressCallbackFunc aCallbackFunc);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetProgressCallbackThread(GM_ProgressCallbackFunc aCallbackFunc);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetQuickPDFUnlockCode(string aUnlockCode);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetRegistryKey(string aKeyName);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetSettingsFilePath(string aPathName);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_UpdatePyUsage();
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GetLayerLidarStats(IntPtr aLayer, IntPtr aLidarStats, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GetLidarPoint(IntPtr aLayer, ulong aPointIndex, out GM_LidarPoint_t aLidarPoint,
            GM_GetFeatureFlags_t32 aFlags, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetLidarPoint(IntPtr aLayer, ulong aPointIndex, ref GM_LidarPoint_t aLidarPoint,
            IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GetLidarClassFilter(IntPtr aClassFilter);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GetLidarClassInfo(GM_LidarClass_t8 aLidarClass, IntPtr aClassInfo, byte aGetDefault);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_LidarClassFilter_EnableGroups([In, Out] GM_LidarClassFilter_t aClassFilter,
            GM_LidarClassGroup_t16 aGroupMask, bool aMatchAny);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_LidarClassFilter_Init([In, Out] GM_LidarClassFilter_t aClassFilter, bool aEnableAll);
        [DllImport(DLLFileName)]
        public static extern byte GM_LidarClassFilter_IsClassEnabled(IntPtr aClassFilter, GM_LidarClass_t8 aClass);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_LidarClassFilter_SetClassEnabled(IntPtr aClassFilter, GM_LidarClass_t8 aClass, byte aEnable);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetLidarClassFilter(IntPtr aClassFilter);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SetLidarClassInfo(GM_LidarClass_t8 aLidarClass, IntPtr aClassInfo);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_AddLidarQueryToQuery(IntPtr aAddToLidarQuery, IntPtr aAddFromLidarQuery, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_AddRemovePointToLidarQuery(IntPtr aLidarQuery, IntPtr aLayer, ulong aPointIndex,
            byte aAddPoint);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_CreateEmptyLidarQuery(out IntPtr aLidarQuery);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_CreateLidarQuery(IntPtr aLayerList, uint aLayerCount, IntPtr aWorldBounds,
            IntPtr aFilter, out IntPtr aLidarQuery, out ulong aQueryPoints);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_FreeLidarQuery(IntPtr aLidarQuery);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GetLidarQueryInfo(IntPtr aLidarQuery, out GM_LidarQueryInfo_um aQueryInfo);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_GetNextLidarQueryPoints(IntPtr aLidarQuery, IntPtr aPointList, uint aListSize,
            GM_GetFeatureFlags_t32 aFlags, out uint aNumPointsRead, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_InitLidarQueryFilter(ref GM_LidarQueryFilter_um aFilter, byte aEmptyClassFilter);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_UpdateLidarQueryPoints(IntPtr aLidarQuery, GM_LidarFieldMask_t32 aValidFields,
            ref GM_LidarPoint_t aNewPointData, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_LidarClassifyBuildingVeg(IntPtr aLayerList, uint aLayerCount,
            ref GM_ClassifyNonGroundSetup_t aSettings, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_LidarClassifyBuildingVegFromQuery(IntPtr aLidarQuery,
            ref GM_ClassifyNonGroundSetup_t aSettings, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_LidarClassifyGraph(IntPtr aLayerList, uint aLayerCount,
            ref GM_ClassifyGraphSetup_t aSettings, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_LidarClassifyGraphFromQuery(IntPtr aLidarQuery, ref GM_ClassifyGraphSetup_t aSettings,
            IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_LidarClassifyGround(IntPtr aLayerList, uint aLayerCount, ref GM_ClassifyGroundSetup_t aSettings,
            IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_LidarClassifyGroundFromQuery(IntPtr aLidarQuery,
            ref GM_ClassifyGroundSetup_t aSettings, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_LidarClassifyNoise(IntPtr aLayerList, uint aLayerCount,
            ref GM_ClassifyNoiseSetup_t aSettings, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_LidarClassifyNoiseFromQuery(IntPtr aLidarQuery, ref GM_ClassifyNoiseSetup_t aSettings,
            IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_LidarClassifyPolePower(IntPtr aLayerList, uint aLayerCount,
            ref GM_ClassifyPolePowerSetup_t aSettings, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_LidarClassifyPolePowerFromQuery(IntPtr aLidarQuery,
            ref GM_ClassifyPolePowerSetup_t aSettings, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_LidarExtractFeatures(IntPtr aLayerList, uint aLayerCount,
            ref GM_LidarExtractSetup_t aExtractOpts, [In, Out] IntPtr[] aOutput, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_LidarExtractFeaturesFromQuery(IntPtr aLidarQuery,
            ref GM_LidarExtractSetup_t aExtractOpts, [In, Out] IntPtr[] aOutput, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_PixelsToPoints(ref GM_P2PSetup_um aSetup, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_PixelsToPointsInitSetup(ref GM_P2PSetup_um aSetup);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_CreateSwathSeparationImage(string aOutputImageFilename, IntPtr aSetup,
            ref IntPtr aOutputLayer, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_LidarColorize(IntPtr aLidarLayer, IntPtr aImageLayers, uint aNumImageLayers,
            [In, Out] GM_LidarColorizeSetup_t aSetup, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_LidarColorizeQuery(IntPtr aLidarQuery, IntPtr aImageLayers, uint aNumImageLayers,
            [In, Out] GM_LidarColorizeSetup_t aSetup, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_LidarCompare(IntPtr aLayersToCompareTo, uint aNumLayersToCompareTo, IntPtr aLayersToCompare,
            uint aNumLayersToCompare, ref GM_LidarCompareSetup_um aSetup, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_LidarCompareQuery(IntPtr aQueryCompareTo, IntPtr aQueryCompare,
            ref GM_LidarCompareSetup_um aSetup, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_LidarThin(IntPtr aLayer, ref GM_LidarSpatialThinSetup_um aSetup, IntPtr aReserved);
        [DllImport(DLLFileName)]
        public static extern void GM_SpatialOpsParameterInit(ref GM_SpatialOps_Params_um aParams);
        [DllImport(DLLFileName)]
        public static extern void GM_DistanceInit(ref GM_Distance_um aParams);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SpatialOperation(GM_SpatialOperations_t8 aOperation, IntPtr aLayer1, IntPtr aLayer2,
            ref GM_SpatialOps_Params_um aParams);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SpatialUnion(IntPtr aLayer1, IntPtr aLayer2, ref GM_SpatialOps_Params_um aParams);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SpatialUnionSingle(IntPtr aLayer1, ref GM_SpatialOps_Params_um aParams);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SpatialIntersection(IntPtr aLayer1, IntPtr aLayer2, ref GM_SpatialOps_Params_um aParams);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SpatialDifference(IntPtr aLayer1, IntPtr aLayer2, ref GM_SpatialOps_Params_um aParams);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SpatialSymmetricDifference(IntPtr aLayer1, IntPtr aLayer2,
            ref GM_SpatialOps_Params_um aParams);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SpatialPredicate(GM_SpatialPredicates_t16 aPredicate, IntPtr aLayer1, IntPtr aLayer2,
            ref GM_SpatialOps_Params_um aParams);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SpatialIntersects(IntPtr aLayer1, IntPtr aLayer2, ref GM_SpatialOps_Params_um aParams);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SpatialOverlaps(IntPtr aLayer1, IntPtr aLayer2, ref GM_SpatialOps_Params_um aParams);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SpatialTouches(IntPtr aLayer1, IntPtr aLayer2, ref GM_SpatialOps_Params_um aParams);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SpatialContains(IntPtr aLayer1, IntPtr aLayer2, IntPtr aParams);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SpatialEquals(IntPtr aLayer1, IntPtr aLayer2, ref GM_SpatialOps_Params_um aParams);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SpatialWithin(IntPtr aLayer1, IntPtr aLayer2, ref GM_SpatialOps_Params_um aParams);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SpatialDisjoint(IntPtr aLayer1, IntPtr aLayer2, ref GM_SpatialOps_Params_um aParams);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SpatialRelate(IntPtr aLayer1, IntPtr aLayer2, ref GM_SpatialOps_Params_um aParams,
            [MarshalAs(UnmanagedType.LPStr)] string aStr);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SpatialTransform(GM_SpatialTransforms_t16 aTransform, IntPtr aLayer,
            ref GM_SpatialOps_Params_um aParams, GM_FeatureGrouping_t8 aGrouping, [MarshalAs(UnmanagedType.LPStr)] string aStr);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SpatialMBR(IntPtr aLayer, ref GM_SpatialOps_Params_um aParams,
            GM_FeatureGrouping_t8 aGrouping, [MarshalAs(UnmanagedType.LPStr)] string aStr);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SpatialCentroid(IntPtr aLayer, ref GM_SpatialOps_Params_um aParams,
            GM_FeatureGrouping_t8 aGrouping, [MarshalAs(UnmanagedType.LPStr)] string aStr);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SpatialCenter(IntPtr aLayer, ref GM_SpatialOps_Params_um aParams,
            GM_FeatureGrouping_t8 aGrouping, [MarshalAs(UnmanagedType.LPStr)] string aStr);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SpatialCircle(IntPtr aLayer, ref GM_SpatialOps_Params_um aParams,
            GM_Distance_t aDistance, GM_FeatureGrouping_t8 aGrouping, [MarshalAs(UnmanagedType.LPStr)] string aStr);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SpatialBuffer(IntPtr aLayer, ref GM_SpatialOps_Params_um aParams, GM_Distance_t aDistance,
            GM_FeatureGrouping_t8 aGrouping, [MarshalAs(UnmanagedType.LPStr)] string aStr);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SpatialConvexHull(IntPtr aLayer, ref GM_SpatialOps_Params_um aParams,
            GM_FeatureGrouping_t8 aGrouping, [MarshalAs(UnmanagedType.LPStr)] string aStr);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SpatialConcaveHull(IntPtr aLayer, ref GM_SpatialOps_Params_um aParams, double aSmoothing,
            GM_FeatureGrouping_t8 aGrouping, [MarshalAs(UnmanagedType.LPStr)] string aStr);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_SpatialDissolve(IntPtr aLayer, ref GM_SpatialOps_Params_um aParams,
            GM_FeatureGrouping_t8 aGrouping, [MarshalAs(UnmanagedType.LPStr)] string aStr);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_RunSpatialScript(string aStr);
        [DllImport(DLLFileName)]
        public static extern void GM_SetMemoryLimit(uint aMemoryLimit);
        [DllImport(DLLFileName)]
        public static extern GM_Error_t32 GM_WindsimGetArtifacts(ref GM_WindsimArtifactSetup_t aSetup, ref GM_Rectangle_um aLatLongRect,
             ref GM_Projection_um aExportProj);
    }
}
