using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
  using UINT32 = System.UInt32;

  /// <summary>
  /// Contains type descriptions used to represent projection information. 
  ///
  /// To find out what map projection a loaded layer is currently using, 
  /// use the GM_GetLayerInfo function and examine the mDisplayProjInfo 
  /// member of the GM_LayerInfo_t structure. This member is a GM_Projection_t 
  /// structure that has been initialized with some internal projection 
  /// information. 
  /// 
  /// The following function can be used to get a GM_Projection_t structure:
  /// GetProjection(out GM_Projection_t aProj) 
  /// 
  /// Note:
  /// You should not make changes to a GM_Projection_t structure obtained 
  /// from the GM_GetLayerInfo function; instead, use the documented 
  /// functions for making changes to that layer's projection.
  /// 
  /// Note:
  /// WKT recognition is intended to support codes corresponding to EPSG, 
  /// which is described on this website:
  /// http://www.epsg.org/UsingEPSGDataset.html 
  /// 
  /// Also, as an alternative, the WKT string may be passed to MapInfo webservices 
  /// to decode, using the format specified in the URL listed below. This may be 
  /// helpful if your projection is not a standard EPSG projection and you would 
  /// like to translate it to Mapinfo parameters where it may be sufficiently 
  /// recognized.
  /// http://webservices.mapinfo.com/ProjectionService/Service.asmx?op=GetMapinfoProj
  /// </summary>
  public class GM_Projection_t
  {
      /// <summary> 
      /// Projection system (datum, projection name, and units).
      /// </summary>
      public PROJSYS mProjSys;

      /// <summary>
      /// Projection datum code.
      /// </summary>
      public DATUM mDatum;

      /// <summary>
      /// Projection units (degrees, meters, etc.)
      /// </summary>
      public UNIT mUnit;

      /// <summary>
      /// The number of projection attributes determines the number of valid attributes in 
      /// the array. Array is projection-specific and should be set to 0.0 for unused values. 
      /// List of attributes for each projection can be obtained from the software development
      /// documentation, as well as the maximum value for each attribute
      /// Accepts values of up to 16, normally though projections only have around six attributes.
      /// </summary>
      public List<GM_ProjAttrValue_t> mAttr = new List<GM_ProjAttrValue_t>(16);

      /// <summary>
      /// Get the details for a datum
      /// </summary>
      /// <param name="aDatumCode">Datum to get details of</param>
      /// <param name="aDatumInfo">Name and parameters for datum</param>
      /// <returns>GM_Error_t32</returns>
      public static GM_Error_t32 GetDatumInfo(DATUM aDatumCode, out GM_DatumInfo_t aDatumInfo)
      {
          return GM_Utility.GetDatumInfo(aDatumCode, out aDatumInfo);
      }

      /// <summary>
      /// Function to set the query projection callback function.
      /// If this is set, any time that a new layer is opened that does
      /// not have a defined projection, the provided callback function
      /// will be called during the call to GM_OpenVectorLayer(),
      /// GM_OpenRasterLayer(), or any of the GM_Discover() calls 
      /// to get the projection information. An alternative way this callback
      /// may be used is to help those using the GDAL plugin (such as to open
      /// GeoTIFF and several other formats) where the projection 
      /// information is not available since those raster layers aren't 
      /// opened directly as part of the plugin.
      ///  ALERT: this function is NOT threadsafe and must NEVER run on a different
      /// thread than the one critical functions in the program run.
      /// It has the potential to cause the program to crash if misused.
      /// </summary>
      /// <param name="aCallbackFunc">Callback function for query projection</param>
      public static void SetQueryProjectionCallback(GM_QueryProjectionCallbackDef aCallbackFunc)
      {
          GM_Utility.SetQueryProjectionCallback(aCallbackFunc);
      }

      /// <summary>
      /// Function to get the projection currently used for DISPLAY.
      /// </summary>
      /// <param name="aProj">Projection currently being used for display.</param>
      /// <returns>GM_Error_t32</returns>
      public static GM_Error_t32 GetProjection(out GM_Projection_t aProj)
      {
          return GM_Utility.GetProjection(out aProj);
      }

      /// <summary>
      /// Function to change the projection for DISPLAY.
      /// </summary>
      /// <param name="aProj">Projection to use for display.</param>
      /// <returns>GM_Error_t32</returns>
      public static GM_Error_t32 SetProjection(GM_Projection_t aProj)
      {
          return GM_Utility.SetProjectionEx(aProj, null, null);
      }

      /// <summary>
      /// Same as GM_SetProjection() call, except that a projection window is opened
      /// automatically focused on the provided aLatLonRect if it is not NULL
      /// or is focused on the currently displayed projection window center if 
      /// aLatLonRect is NULL. Both the GM_Projection_t structure and the optional 
      /// GM_Rectangle_t structure can either both be specified in radians (Longitude 
      /// Range -pi to +pi, Latitude Range -pi/2 to +pi/2), or can alternately be specified
      /// in the initial projection units.
      /// </summary>
      /// <param name="aProj">Projection to use for display.</param>
      /// <param name="aLatLonRect">Optional latitude/longitude bounds in radians for projection window
      /// (aLatLonRect.mMinY &lt; aLatLonRect.mMaxY, wraps if aLatLonRect.mMinX &gt; aLatLonRect.mMaxX)</param>
      /// <param name="aReserved">Reserved for future use. Set to null.</param>
      /// <returns>GM_Error_t32</returns>
      public static GM_Error_t32 SetProjectionEx(GM_Projection_t aProj, GM_Rectangle_t aLatLonRect, object aReserved)
      {
          return GM_Utility.SetProjectionEx(aProj, aLatLonRect, aReserved);
      }

      /// <summary>
      /// Load a projection from a .PRJ projection file such as a shapefile uses.
      /// </summary>
      /// <param name="aFilename">Filename of .PRJ projection file to load</param>
      /// <param name="aProj">Projection information read in from the file.</param>
      /// <returns>GM_Error_t32</returns>
      public static GM_Error_t32 LoadProjectionFile(string aFilename, out GM_Projection_t aProj)
      {
          return GM_Utility.LoadProjectionFile(aFilename, out aProj);
      }

      /// <summary>
      /// Load the projection corresponding to an EPSG projection code
      /// </summary>
      /// <param name="aEpsgCode">EPSG code for the projection</param>
      /// <param name="aProj">Projection for the specified EPSG code</param>
      /// <returns>GM_Error_t32</returns>
      public static GM_Error_t32 LoadProjectionFromEPSGCode(UINT32 aEpsgCode, out GM_Projection_t aProj)
      {
          return GM_Utility.LoadProjectionFromEPSGCode(aEpsgCode, out aProj);
      }

      /// <summary>
      /// Decode and parse the provided WKT string identifying a projection.
      /// Currently recognized codes are the EPSG style codes available online at:
      /// http://spatialreference.org/ref/epsg/
      /// </summary>
      /// <param name="aStr">String containing WKT projection information</param>
      /// <param name="aProj">Projection information read in from the string</param>
      /// <returns>GM_Error_t32</returns>
      public static GM_Error_t32 LoadProjectionFromWKTString(string aStr, out GM_Projection_t aProj)
      {
          return GM_Utility.LoadProjectionFromWKTString(aStr, out aProj);
      }

      /// <summary>
      /// Get the most generic base projection used as the basis for this one.
      /// It could be the same as input if there are no higher level projections.
      /// </summary>
      /// <param name="aProjIn">Projection to start from</param>
      /// <param name="aProjBase">Base projection used as the basis for this one</param>
      /// <returns>GM_Error_t32</returns>
      public static GM_Error_t32 GetBaseProjection(GM_Projection_t aProjIn, out GM_Projection_t aProjBase)
      {
          return GM_Utility.GetBaseProjection(aProjIn, out aProjBase);
      }

      /// <summary>
      /// Saves a projection to a .PRJ file that can be read by
      /// GM_LoadProjectionFile(), and also loaded automatically along with some raster formats.
      /// </summary>
      /// <param name="aFilename">Filename to save .PRJ file to</param>
      /// <param name="aProj">Projection information to save to the .PRJ file</param>
      /// <param name="aReserved">Reserved for future use. Set to 0.</param>
      /// <returns>GM_Error_t32</returns>
      public static GM_Error_t32 SaveProjectionToFile(string aFilename, GM_Projection_t aProj, UINT32 aReserved)
      {
          return GM_Utility.SaveProjectionToFile(aFilename, aProj, aReserved);
      }

      /// <summary>
      /// Saves a projection to a string that can be read by GM_LoadProjectionFromWKTString.
      /// </summary>
      /// <param name="aProj">Projection information to save to the string</param>
      /// <param name="aProjStr">String to store projection information in</param>
      /// <param name="aMaxLength">Max output string length to store (accepted range of 64-32768 bytes)</param>
      /// <param name="aReserved">Reserved for future use. Set to 0.</param>
      /// <returns>GM_Error_t32</returns>
      public static GM_Error_t32 SaveProjectionToString(GM_Projection_t aProj, out string aProjStr, UINT32 aMaxLength, UINT32 aReserved)
      {
          return GM_Utility.SaveProjectionToString(aProj, out aProjStr, aMaxLength, aReserved);
      }

      /// <summary>
      /// Function to add a custom datum to the list of those available.
      /// </summary>
      /// <param name="aDatumInfo">Struct containing datum name and parameters.</param>
      /// <param name="aDatumCode">Code value for new datum if added successfully</param>
      /// <returns>GM_Error_t32</returns>
      public static GM_Error_t32 AddCustomDatum(ref GM_DatumInfo_t aDatumInfo, out DATUM aDatumCode)
      {
          return GM_Utility.AddCustomDatum(ref aDatumInfo, out aDatumCode);
      }

      /// <summary>
      /// Add a custom ellipsoid to be associated with a new scratch datum, used in GM_AddCustomDatum 
      /// with matching name via the GM_DatumInfo_t.mEllipsoidName member and either a valid Semi 
      /// Major or Semi Minor axis length (aSemiMinor will be calculated if not specified). 
      /// </summary>
      /// <param name="aEllipsoidName">Ellipsoid name</param>
      /// <param name="aSemiMajor">Semi-major axis</param>
      /// <param name="aSemiMinor">Semi-minor axis</param>
      /// <returns>GM_Error_t32</returns>
      public static GM_Error_t32 AddCustomEllipsoid(string aEllipsoidName, double aSemiMajor, double aSemiMinor)
      {
          return GM_Utility.AddCustomEllipsoid(aEllipsoidName, aSemiMajor, aSemiMinor);
      }

      /// <summary>
      /// Returns true if the two projections <paramref name="aProj1"/> and <paramref name="aProj2"/> are equivalent.
      /// This will also be true if the two projections are almost identical, almost being defined by a threshold 
      /// smaller than one global mapper display pixel in the data area on Earth.
      /// </summary>
      /// <param name="aProj1">Projection 1 to compare</param>
      /// <param name="aProj2">Projection 2 to compare</param>
      /// <param name="aEquivalent">Set to true if projections are equivalent</param>
      /// <returns>GM_Error_t32</returns>
      public static GM_Error_t32 AreProjectionsEquivalent(GM_Projection_t aProj1, GM_Projection_t aProj2, out bool aEquivalent)
      {
          return GM_Utility.AreProjectionsEquivalent(aProj1, aProj2, out aEquivalent);
      }

      /// <summary>
      /// This function decodes the input MGRS string mgrsStr, determines if it 
      /// is for a zone that canot be uniquely determined, and if not, fills in 
      /// the provided x,y value with the lat/lon position (in radians, if 
      /// aLatLon is TRUE) or the 
      /// current projected x,y value if mgrsStr corresponds to a valid coordinate 
      /// and the appropriate zone can be uniquely determined. In cases wher the 
      /// zone cannot be uniquely determined it returns GM_WRONG_VALUE_ERROR=7.
      /// </summary>
      /// <param name="aMgrsStr">MGRS string to decode</param>
      /// <param name="aX">X coordinate of position to get</param>
      /// <param name="aY">Y coordinate of position to get</param>
      /// <param name="aLatLon">False for projected coordinates, True for lat/lon LatLon</param>
      /// <returns>GM_Error_t32</returns>
      public static GM_Error_t32 DecodeMGRSCoordinates(string aMgrsStr, out Double aX, out Double aY, bool aLatLon)
      {
          return GM_Utility.DecodeMGRSCoordinates(aMgrsStr, out aX, out aY, aLatLon);
      }

      /// <summary>
      /// Get the list of projections currently supported
      /// </summary>
      /// <returns>List of the currently supported projections</returns>
      public static GM_ProjectionInfo_t[] GetAvailableProjectionList()
      {
          return GM_Utility.GetAvailableProjectionList();
      }

      /// <summary>
      /// This function decodes the input position x,y into an MGRS string
      /// if possible, which is safe to then pass to GM_DecodeMGRSCoordinates
      /// and get the exact same x,y back. Set aLatLon to TRUE if you're passing
      /// in an x,y that is lat/lon LatLon, or FALSE if it is a position in
      /// the currently defined projection units and datum (see GM_GetProjection() ).
      /// </summary>
      /// <param name="aX">X coordinate of position to get</param>
      /// <param name="aY">Y coordinate of position to get</param>
      /// <param name="aLatLon">False for projected coordinates, True for lat/lon LatLon</param>
      /// <param name="aMgrsStr">String containing MGRS coordinates of the given x/y positoin.</param>
      /// <returns>GM_Error_t32</returns>
      public static GM_Error_t32 GetMGRSCoordinates(Double aX, Double aY, bool aLatLon, out string aMgrsStr)
      {
          return GM_Utility.GetMGRSCoordinates(aX, aY, aLatLon, out aMgrsStr);
      }

      /// <summary>
      /// Function to popup a dialog to ask the user to select a projection based on the initial projection information.
      /// </summary>
      /// <param name="aSelProj">Selected projection after applying changes</param>
      /// <param name="aInitProj">Initial projection for the dialog</param>
      /// <returns>GM_Error_t32</returns>
      public static GM_Error_t32 SelectProjection(out GM_Projection_t aSelProj, GM_Projection_t aInitProj)
      {
          return GM_Utility.SelectProjection(out aSelProj, aInitProj);
      }

      /// <summary>
      /// Function to popup a dialog to ask the user to select a projection based on the initial projection information.
      /// </summary>
      /// <param name="aSelProj">Selected projection after applying changes</param>
      /// <param name="aInitProj">Initial projection for the dialog</param>
      /// <param name="aDlgPos">Dialog position. Set to null to place dialogs as during the last GM_GetMapOptions(), or (-1,-1) to automatically position in the middle of the primary monitor. Set to (-2,-2) to keep the x position and only update the y.</param>
      /// <param name="aFlags">Flags that control the availability of other options in the projection dialog.
      /// The flags only makes the options not available, not forcing selection.</param>
      /// <param name="aReserved">Reserved for future use, set to null.</param>
      /// <returns>GM_Error_t32</returns>
      public static GM_Error_t32 SelectProjectionEx(out GM_Projection_t aSelProj, GM_Projection_t aInitProj, Point aDlgPos, GM_SelectProjFlags_t32 aFlags, object aReserved)
      {
          return GM_Utility.SelectProjectionEx(out aSelProj, aInitProj, aDlgPos, aFlags, aReserved);
      }


      /// <summary>
      /// Function to get the base projection.
      /// </summary>
      /// <param name="aProjBase">Base projection for this projection instance.</param>
      /// <returns>GM_Error_t32</returns>
      public GM_Error_t32 GetBase(out GM_Projection_t aProjBase)
      {
          return GM_Utility.GetBaseProjection(this, out aProjBase);
      }

      /// <summary>
      /// Function to change the projection for DISPLAY.
      /// </summary>
      /// <param name="aLatLonRect">Optional latitude/longitude bounds for projection window</param>
      /// <returns>GM_Error_t32</returns>
      public GM_Error_t32 SetAsProjection(GM_Rectangle_t aLatLonRect = null)
      {
          return GM_Utility.SetProjectionEx(this, aLatLonRect, null);
      }

      /// <summary>
      /// Saves a projection to a .PRJ file that can be read by GM_Projection_t.LoadProjectionFile() 
      /// or RasterTool.Document.LoadProjectionFile, and also loaded automatically along with some 
      /// raster formats.
      /// </summary>
      /// <param name="aFilename">Filename of .PRJ projection file to load</param>
      /// <param name="aReserved">Reserved for future use. Set to 0.</param>
      /// <returns>GM_Error_t32</returns>
      public GM_Error_t32 SaveToFile(string aFilename, UINT32 aReserved)
      {
          return GM_Utility.SaveProjectionToFile(aFilename, this, aReserved);
      }

      /// <summary>
      /// Saves a projection to a string that can be read by GM_Projection_t.LoadProjectionFromWKTString
      /// or RasterTool.Document.LoadProjectionFromWKTString.
      /// </summary>
      /// <param name="aProjStr">String to store projection information in</param>
      /// <param name="aMaxLength">Max output string length to store (accepted range of 64-32768 bytes)</param>
      /// <param name="aReserved">Reserved for future use. Set to 0.</param>
      /// <returns>GM_Error_t32</returns>
      public GM_Error_t32 SaveToString(out string aProjStr, UINT32 aMaxLength, UINT32 aReserved)
      {
          return GM_Utility.SaveProjectionToString(this, out aProjStr, aMaxLength, aReserved);
      }

    /// <summary>
    /// Construct an empty GM_Projection_t structure
    /// </summary>
    public GM_Projection_t()
    {
      // The default is geographic WGS 84 in radians with no attributes.
      mProjSys = PROJSYS.PRJ_GEO;
      mDatum = DATUM.DATUM_WGS_84;
      mUnit = UNIT.PRJ_UNIT_RADIANS;
    }

    /// <summary>
    /// Converts an unmanaged projection structure to a managed object.
    /// </summary>
    /// <param name="umProjection">Unmanaged projection structure</param>
    internal GM_Projection_t(GM_Projection_um umProjection)
    {
      mProjSys = umProjection.umProjSys;
      mDatum = umProjection.umDatum;
      mUnit = umProjection.umUnit;

      // Attributes are inserted at index 0 from the highest down, so mAttr ends up in order
      // umAttr1..umAttrN. For example, a count of 3 inserts Attr3, then Attr2, then Attr1, giving
      // [Attr1, Attr2, Attr3].
      switch (umProjection.umNumAttrs)
      { // intentional fallthrough from 16 down to 1
        case 16:
          mAttr.Insert(0, umProjection.umAttr16);
          goto case 15;
        case 15:
          mAttr.Insert(0, umProjection.umAttr15);
          goto case 14;
        case 14:
          mAttr.Insert(0, umProjection.umAttr14);
          goto case 13;
        case 13:
          mAttr.Insert(0, umProjection.umAttr13);
          goto case 12;
        case 12:
          mAttr.Insert(0, umProjection.umAttr12);
          goto case 11;
        case 11:
          mAttr.Insert(0, umProjection.umAttr11);
          goto case 10;
        case 10:
          mAttr.Insert(0, umProjection.umAttr10);
          goto case 9;
        case 9:
          mAttr.Insert(0, umProjection.umAttr9);
          goto case 8;
        case 8:
          mAttr.Insert(0, umProjection.umAttr8);
          goto case 7;
        case 7:
          mAttr.Insert(0, umProjection.umAttr7);
          goto case 6;
        case 6:
          mAttr.Insert(0, umProjection.umAttr6);
          goto case 5;
        case 5:
          mAttr.Insert(0, umProjection.umAttr5);
          goto case 4;
        case 4:
          mAttr.Insert(0, umProjection.umAttr4);
          goto case 3;
        case 3:
          mAttr.Insert(0, umProjection.umAttr3);
          goto case 2;
        case 2:
          mAttr.Insert(0, umProjection.umAttr2);
          goto case 1;
        case 1:
          mAttr.Insert(0, umProjection.umAttr1);
          break;
      }
    }

    /// <summary>
    /// Converts to an unmanaged projection structure.
    /// </summary>
    /// <returns>Unmanaged projection structure representing the object.</returns>
    internal GM_Projection_um ToUMProj()
    {
      GM_Projection_um umProjection = new GM_Projection_um();

      umProjection.umProjSys = mProjSys;
      umProjection.umDatum = mDatum;
      umProjection.umUnit = mUnit;
      // The count is taken before the 16 cap below. A list of 20 reports 20 attributes even though
      // only 16 slots are filled.
      umProjection.umNumAttrs = Convert.ToUInt32(mAttr.Count);

      int numAttrs = mAttr.Count;

      // The unmanaged struct has fixed fields umAttr1..umAttr16, so list entries past index 15 are
      // dropped.
      if (numAttrs > 16)      // Fixed number of 16 in unmanaged structure
        numAttrs = 16;

      switch (numAttrs)
      { // intentional fallthrough from 16 down to 1
        case 16:
          umProjection.umAttr16 = mAttr[(int)15];
          goto case 15;
        case 15:
          umProjection.umAttr15 = mAttr[(int)14];
          goto case 14;
        case 14:
          umProjection.umAttr14 = mAttr[(int)13];
          goto case 13;
        case 13:
          umProjection.umAttr13 = mAttr[(int)12];
          goto case 12;
        case 12:
          umProjection.umAttr12 = mAttr[(int)11];
          goto case 11;
        case 11:
          umProjection.umAttr11 = mAttr[(int)10];
          goto case 10;
        case 10:
          umProjection.umAttr10 = mAttr[(int)9];
          goto case 9;
        case 9:
          umProjection.umAttr9 = mAttr[(int)8];
          goto case 8;
        case 8:
          umProjection.umAttr8 = mAttr[(int)7];
          goto case 7;
        case 7:
          umProjection.umAttr7 = mAttr[(int)6];
          goto case 6;
        case 6:
          umProjection.umAttr6 = mAttr[(int)5];
          goto case 5;
        case 5:
          umProjection.umAttr5 = mAttr[(int)4];
          goto case 4;
        case 4:
          umProjection.umAttr4 = mAttr[(int)3];
          goto case 3;
        case 3:
          umProjection.umAttr3 = mAttr[(int)2];
          goto case 2;
        case 2:
          umProjection.umAttr2 = mAttr[(int)1];
          goto case 1;
        case 1:
          umProjection.umAttr1 = mAttr[(int)0];
          break;
      }

      return umProjection;
    }
  }
}
