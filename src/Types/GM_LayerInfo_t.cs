using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
  /// <summary>
  /// Detailed information about a layer, copied out of the engine's layer info structure. The
  /// lists it points to stay owned by the engine; they are copied here and never freed.
  /// </summary>
  public class GM_LayerInfo_t
  {
    public string mDescription;
    public GM_Rectangle_t mNativeRect;
    public GM_Rectangle_t mGlobalRect;
    public UInt32 mPixelWidth;
    public UInt32 mPixelHeight;
    public GM_Projection_t mNativeProj;
    /// <summary>
    /// Control points of the layer, or null when it has none.
    /// </summary>
    public GM_GroundControlPoint_t[] mControlPoints;
    public float mMinElevation;
    public float mMaxElevation;
    public UInt32 mNumAreas;
    public UInt32 mNumLines;
    public UInt32 mNumPoints;
    public double mPixelSizeX;
    public double mPixelSizeY;
    public bool mHasRasterData;
    public bool mEnabled;
    public bool mHasVectorData;
    public bool mUsedDefaultPos;
    public string mFilename;
    public string mArchiveFilename;
    public string mTypeName;
    public UInt32 mGlobalPixelWidth;
    public UInt32 mGlobalPixelHeight;
    /// <summary>
    /// Metadata name and value pairs, or null when there are none.
    /// </summary>
    public GM_AttrValue_t[] mMetadataList;
    public UInt32 mNumBands;
    public string mExtraLoadFlags;
    /// <summary>
    /// Palette entries, or null when the layer has no palette.
    /// </summary>
    public Color[] mPalette;
    public IntPtr mUserData;
    public GM_ElevUnits_t8 mElevUnits;
    public GM_BandValType_t8 mBandValType;
    public UInt16 mBandBitDepth;
    public GM_RasterTypeFlags_t32 mRasterTypeFlags;
    public string mUserText;
    public UInt64 mNumLidarPoints;
    /// <summary>
    /// The parent layer, wrapped without ownership, or null when there is none.
    /// </summary>
    public GM_Layer_t mParentLayer;
    public GM_Rectangle_t mDfltViewGlobal;
    public int mCodePage;
    public string mGroupName;
    public bool mUsedDefaultProj;
    public GM_LayerFlags_t32 mLayerFlags;
    public UInt32 mNumMeshes;

    /// <summary>
    /// Converts an unmanaged layer info structure to a managed object.
    /// </summary>
    /// <param name="umInfo">Unmanaged layer info structure</param>
    internal GM_LayerInfo_t(GM_LayerInfo_um umInfo)
    {
      mDescription = umInfo.umDescription;
      mNativeRect = new GM_Rectangle_t(umInfo.umNativeRect);
      mGlobalRect = new GM_Rectangle_t(umInfo.umGlobalRect);
      mPixelWidth = umInfo.umPixelWidth;
      mPixelHeight = umInfo.umPixelHeight;
      mNativeProj = new GM_Projection_t(umInfo.umNativeProj);
      mControlPoints = null;
      if ((umInfo.umNumGCPs != 0) && (umInfo.umControlPoints != IntPtr.Zero))
      {
        mControlPoints = new GM_GroundControlPoint_t[umInfo.umNumGCPs];
        for (int x = 0; x < umInfo.umNumGCPs; x++)
          mControlPoints[x] = (GM_GroundControlPoint_t)Marshal.PtrToStructure(GM_Constants.PointerAdd(umInfo.umControlPoints, x * Marshal.SizeOf(typeof(GM_GroundControlPoint_t))), typeof(GM_GroundControlPoint_t));
      }
      mMinElevation = umInfo.umMinElevation;
      mMaxElevation = umInfo.umMaxElevation;
      mNumAreas = umInfo.umNumAreas;
      mNumLines = umInfo.umNumLines;
      mNumPoints = umInfo.umNumPoints;
      mPixelSizeX = umInfo.umPixelSizeX;
      mPixelSizeY = umInfo.umPixelSizeY;
      mHasRasterData = Convert.ToBoolean(umInfo.umHasRasterData);
      mEnabled = Convert.ToBoolean(umInfo.umEnabled);
      mHasVectorData = Convert.ToBoolean(umInfo.umHasVectorData);
      mUsedDefaultPos = Convert.ToBoolean(umInfo.umUsedDefaultPos);
      mFilename = umInfo.umFilename;
      mArchiveFilename = umInfo.umArchiveFilename;
      mTypeName = umInfo.umTypeName;
      mGlobalPixelWidth = umInfo.umGlobalPixelWidth;
      mGlobalPixelHeight = umInfo.umGlobalPixelHeight;
      mMetadataList = null;
      if ((umInfo.umMetadataListSize != 0) && (umInfo.umMetadataList != IntPtr.Zero))
      {
        mMetadataList = new GM_AttrValue_t[umInfo.umMetadataListSize];
        for (int x = 0; x < umInfo.umMetadataListSize; x++)
          mMetadataList[x] = (GM_AttrValue_t)Marshal.PtrToStructure(GM_Constants.PointerAdd(umInfo.umMetadataList, x * Marshal.SizeOf(typeof(GM_AttrValue_t))), typeof(GM_AttrValue_t));
      }
      mNumBands = umInfo.umNumBands;
      mExtraLoadFlags = umInfo.umExtraLoadFlags;
      mPalette = null;
      if ((umInfo.umPaletteSize != 0) && (umInfo.umPalette != IntPtr.Zero))
      {
        mPalette = new Color[umInfo.umPaletteSize];
        for (int x = 0; x < umInfo.umPaletteSize; x++)
          mPalette[x] = GM_Utility.AbgrToColor(Marshal.ReadInt32(umInfo.umPalette, x * Marshal.SizeOf(typeof(Int32))));
      }
      mUserData = umInfo.umUserData;
      mElevUnits = umInfo.umElevUnits;
      mBandValType = umInfo.umBandValType;
      mBandBitDepth = umInfo.umBandBitDepth;
      mRasterTypeFlags = umInfo.umRasterTypeFlags;
      mUserText = umInfo.umUserText;
      mNumLidarPoints = umInfo.umNumLidarPoints;
      mParentLayer = (umInfo.umParentLayer == IntPtr.Zero) ? null : new GM_Layer_t(umInfo.umParentLayer, false);
      mDfltViewGlobal = new GM_Rectangle_t(umInfo.umDfltViewGlobal);
      mCodePage = umInfo.umCodePage;
      mGroupName = umInfo.umGroupName;
      mUsedDefaultProj = Convert.ToBoolean(umInfo.umUsedDefaultProj);
      mLayerFlags = umInfo.umLayerFlags;
      mNumMeshes = umInfo.umNumMeshes;
    }
  }
}
