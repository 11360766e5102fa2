/*
 * Holds the options for a web-format export and converts them to the unmanaged struct. The tile
 * count is an output. ToUMOpts always allocates a 4-byte block for it. After the native call,
 * GetOutputs reads the count from that block and frees it. The internal constructor reads and
 * frees the block in the same way.
 */
using System;
using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
	public class GM_WebFormatExportOpts_t
	{
		public string mMapName;
		public Int32 mMaxZoomLevel;
		public uint mNumZoomLevels;
		public GM_RasterExportFormat_t32 mFormat;
		public GM_WebExportFlags_t32 mFlags;
		public string mApiKey;
		public string mBgMapName;
		public double mTranslucency;
		public double mXRes;
		public double mYRes;
		public string mWWTilePath;
		/// <summary>
		/// An output only: ToUMOpts does not send this value.
		/// </summary>
		public uint mTileCount;
		public string mCustomTileFName;
		public string mMapDescription;
		public string mMapType;
		public uint mTileSize;

		public GM_WebFormatExportOpts_t()
		{
			mMapName = "";
			mMaxZoomLevel = 0;
			mNumZoomLevels = 0;
			mFormat = GM_RasterExportFormat_t32.Export_GeoTIFF;
			mFlags = GM_WebExportFlags_t32.DEFAULT_WEB_EXPORT;
			mApiKey = "";
			mBgMapName = "";
			mTranslucency = 0;
			mXRes = 0;
			mYRes = 0;
			mWWTilePath = "";
			mTileCount = 0;
			mCustomTileFName = "";
			mMapDescription = "";
			mMapType = "";
			mTileSize = 0;
		}

		internal GM_WebFormatExportOpts_t(GM_WebFormatExportOpts_um umOpts)
		{
			mMapName = umOpts.umMapName;
			mMaxZoomLevel = umOpts.umMaxZoomLevel;
			mNumZoomLevels = umOpts.umNumZoomLevels;
			mFormat = umOpts.umFormat;
			mFlags = umOpts.umFlags;
			mApiKey = umOpts.umApiKey;
			mBgMapName = umOpts.umBgMapName;
			mTranslucency = umOpts.umTranslucency;
			mXRes = umOpts.umXRes;
			mYRes = umOpts.umYRes;
			mWWTilePath = umOpts.umWWTilePath;
			mCustomTileFName = umOpts.umCustomTileFName;
			mMapDescription = umOpts.umMapDescription;
			mMapType = umOpts.umMapType;
			mTileSize = umOpts.umTileSize;
			// A null tile-count pointer gives 0, and nothing is freed.
			if (umOpts.umTileCount == IntPtr.Zero)
			{
				mTileCount = 0;
				return;
			}
			// Convert.ToUInt32 throws OverflowException for a negative Int32. GetOutputs instead
			// uses a cast, which in the default unchecked context turns -1 into 4294967295.
			mTileCount = Convert.ToUInt32(Marshal.ReadInt32(umOpts.umTileCount));
			Marshal.FreeCoTaskMem(umOpts.umTileCount);
		}

		internal GM_WebFormatExportOpts_um ToUMOpts()
		{
			// umTileCount is allocated on every call. It is not freed here; GetOutputs or the
			// internal constructor frees it.
			GM_WebFormatExportOpts_um umOpts = new GM_WebFormatExportOpts_um()
			{
				umMapName = mMapName,
				umMaxZoomLevel = mMaxZoomLevel,
				umNumZoomLevels = mNumZoomLevels,
				umFormat = mFormat,
				umFlags = mFlags,
				umApiKey = mApiKey,
				umBgMapName = mBgMapName,
				umTranslucency = mTranslucency,
				umXRes = mXRes,
				umYRes = mYRes,
				umWWTilePath = mWWTilePath,
				umCustomTileFName = mCustomTileFName,
				umMapDescription = mMapDescription,
				umMapType = mMapType,
				umTileSize = mTileSize,
				umTileCount = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(uint)))
			};
            return umOpts;
		}

		/// <summary>
		/// Call once, with the struct from ToUMOpts after the native call. The method frees the
		/// tile-count block, so the pointer must not be used afterwards.
		/// </summary>
		internal void GetOutputs(GM_WebFormatExportOpts_um umOpts)
		{
			if (umOpts.umTileCount == IntPtr.Zero)
			{
				mTileCount = 0;
				return;
			}
			mTileCount = (uint)Marshal.ReadInt32(umOpts.umTileCount);
			Marshal.FreeCoTaskMem(umOpts.umTileCount);
		}
	}
}
