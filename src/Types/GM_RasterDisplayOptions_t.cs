/*
 * Holds raster display settings and converts them to and from the unmanaged struct the native side
 * uses: contrast, sampling, blending, translucency, transparency, per-channel adjustment, band
 * mapping and colour grading. Booleans travel as bytes and colours travel as packed ABGR values
 * through GM_Utility. The transparent colour list is a CoTaskMem array of 32-bit values. ToUMOpts
 * allocates that array, and the internal constructor reads it and frees it.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
	public class GM_RasterDisplayOptions_t
	{
		public GM_ContrastMode_t8 mContrastMode;
		public bool mAutoClipCollar;
		public byte mColorIntensity;
		public GM_SamplingMethod_t8 mSamplingMethod;
		public bool mTextureMap;
		public GM_BlendMode_t8 mBlendMode;
		public UInt16 mTranslucency;
		public bool mTransparent;
		public Color mTransparentColor;
		public byte mTransparentColorDist;
		/// <summary>
		/// Signed bytes, so each adjustment percent is limited to -128..127 by its type.
		/// </summary>
		public SByte mRedAdjustPercent;
		public SByte mGreenAdjustPercent;
		public SByte mBlueAdjustPercent;
		public bool mBandLayoutValid;
		public byte mBandIdxRed;
		public byte mBandIdxGreen;
		public byte mBandIdxBlue;
		public double mContrastNumStdDev;
		public bool mContrastShared;
		public bool mColorGradeValid;
		public byte mColorGradeRedInMin;
		public byte mColorGradeRedInMax;
		public byte mColorGradeRedOutMin;
		public byte mColorGradeRedOutMax;
		public byte mColorGradeBlueInMin;
		public byte mColorGradeBlueInMax;
		public byte mColorGradeBlueOutMin;
		public byte mColorGradeBlueOutMax;
		public byte mColorGradeGreenInMin;
		public byte mColorGradeGreenInMax;
		public byte mColorGradeGreenOutMin;
		public byte mColorGradeGreenOutMax;
		public float mColorGradeSaturation;
		/// <summary>
		/// Null means no list. ToUMOpts then sends a zero size and a null pointer.
		/// </summary>
		public Color[] mTransparentColorList;

		public GM_RasterDisplayOptions_t()
		{
			mContrastMode = GM_ContrastMode_t8.Contrast_None;
			mAutoClipCollar = false;
			mColorIntensity = 0;
			mSamplingMethod = GM_SamplingMethod_t8.SAMPLING_NEAREST_NEIGHBOR;
			mTextureMap = false;
			mBlendMode = GM_BlendMode_t8.BlendMode_None;
			mTranslucency = 0;
			mTransparent = false;
			// The default transparent colour has every ARGB component at zero.
			mTransparentColor = Color.FromArgb(0, 0, 0, 0);
			mTransparentColorDist = 0;
			mRedAdjustPercent = 0;
			mGreenAdjustPercent = 0;
			mBlueAdjustPercent = 0;
			mBandLayoutValid = false;
			mBandIdxRed = 0;
			mBandIdxGreen = 0;
			mBandIdxBlue = 0;
			mContrastNumStdDev = 0.0;
			mContrastShared = false;
			mColorGradeValid = false;
			mColorGradeRedInMin = 0;
			mColorGradeRedInMax = 0;
			mColorGradeRedOutMin = 0;
			mColorGradeRedOutMax = 0;
			mColorGradeBlueInMin = 0;
			mColorGradeBlueInMax = 0;
			mColorGradeBlueOutMin = 0;
			mColorGradeBlueOutMax = 0;
			mColorGradeGreenInMin = 0;
			mColorGradeGreenInMax = 0;
			mColorGradeGreenOutMin = 0;
			mColorGradeGreenOutMax = 0;
			mColorGradeSaturation = 0;
			mTransparentColorList = null;
		}

		/// <summary>
		/// Builds the managed options from an unmanaged struct. This constructor also takes
		/// ownership of, and frees, that struct's transparent colour list.
		/// </summary>
		internal GM_RasterDisplayOptions_t(GM_RasterDisplayOptions_um umOpts)
		{
			mContrastMode = umOpts.umContrastMode;
			// Convert.ToBoolean on a numeric byte treats any nonzero value as true, so 2 becomes
			// true.
			mAutoClipCollar = Convert.ToBoolean(umOpts.umAutoClipCollar);
			mColorIntensity = umOpts.umColorIntensity;
			mSamplingMethod = umOpts.umSamplingMethod;
			mTextureMap = Convert.ToBoolean(umOpts.umTextureMap);
			mBlendMode = umOpts.umBlendMode;
			mTranslucency = umOpts.umTranslucency;
			mTransparent = Convert.ToBoolean(umOpts.umTransparent);
			mTransparentColor = GM_Utility.AbgrToColor(umOpts.umTransparentColor);
			mTransparentColorDist = umOpts.umTransparentColorDist;
			mRedAdjustPercent = umOpts.umRedAdjustPercent;
			mGreenAdjustPercent = umOpts.umGreenAdjustPercent;
			mBlueAdjustPercent = umOpts.umBlueAdjustPercent;
			mBandLayoutValid = Convert.ToBoolean(umOpts.umBandLayoutValid);
			mBandIdxRed = umOpts.umBandIdxRed;
			mBandIdxGreen = umOpts.umBandIdxGreen;
			mBandIdxBlue = umOpts.umBandIdxBlue;
			mContrastNumStdDev = umOpts.umContrastNumStdDev;
			mContrastShared = Convert.ToBoolean(umOpts.umContrastShared);
			mColorGradeValid = Convert.ToBoolean(umOpts.umColorGradeValid);
			mColorGradeRedInMin = umOpts.umColorGradeRedInMin;
			mColorGradeRedInMax = umOpts.umColorGradeRedInMax;
			mColorGradeRedOutMin = umOpts.umColorGradeRedOutMin;
			mColorGradeRedOutMax = umOpts.umColorGradeRedOutMax;
			mColorGradeBlueInMin = umOpts.umColorGradeBlueInMin;
			mColorGradeBlueInMax = umOpts.umColorGradeBlueInMax;
			mColorGradeBlueOutMin = umOpts.umColorGradeBlueOutMin;
			mColorGradeBlueOutMax = umOpts.umColorGradeBlueOutMax;
			mColorGradeGreenInMin = umOpts.umColorGradeGreenInMin;
			mColorGradeGreenInMax = umOpts.umColorGradeGreenInMax;
			mColorGradeGreenOutMin = umOpts.umColorGradeGreenOutMin;
			mColorGradeGreenOutMax = umOpts.umColorGradeGreenOutMax;
			mColorGradeSaturation = umOpts.umColorGradeSaturation;
			mTransparentColorList = null;
			// Only the pointer is tested; the length comes from umTransparentColorListSize. A zero
			// size with a non-null pointer gives an empty array, and the pointer is still freed.
			if (umOpts.umTransparentColorList != IntPtr.Zero)
			{
				mTransparentColorList = new Color[umOpts.umTransparentColorListSize];
				for (int i = 0; i < umOpts.umTransparentColorListSize; i++)
				{
					// Each entry is a 4-byte value at offset i*4; entry 2 is at byte 8.
					int color = Marshal.ReadInt32(umOpts.umTransparentColorList, i * Marshal.SizeOf(typeof(uint)));
					mTransparentColorList[i] = GM_Utility.AbgrToColor(color);
				}
				// Freed right after reading, so the caller must not use umTransparentColorList
				// afterwards.
				Marshal.FreeCoTaskMem(umOpts.umTransparentColorList);
			}
		}

		/// <summary>
		/// Builds the unmanaged struct. Any transparent colour list it allocates is not freed in
		/// this method.
		/// </summary>
		internal GM_RasterDisplayOptions_um ToUMOpts()
		{
			GM_RasterDisplayOptions_um umOpts = new GM_RasterDisplayOptions_um();

			// umSize records the marshalled size of the unmanaged struct itself.
			umOpts.umSize = Convert.ToUInt32(Marshal.SizeOf(typeof(GM_RasterDisplayOptions_um)));
			umOpts.umContrastMode = mContrastMode;
			// Convert.ToByte on a bool gives 1 for true and 0 for false.
			umOpts.umAutoClipCollar = Convert.ToByte(mAutoClipCollar);
			umOpts.umColorIntensity = mColorIntensity;
			umOpts.umSamplingMethod = mSamplingMethod;
			umOpts.umTextureMap = Convert.ToByte(mTextureMap);
			umOpts.umBlendMode = mBlendMode;
			umOpts.umTranslucency = mTranslucency;
			umOpts.umTransparent = Convert.ToByte(mTransparent);
			umOpts.umTransparentColor = GM_Utility.ColorToAbgr(mTransparentColor, true);
			umOpts.umTransparentColorDist = mTransparentColorDist;
			umOpts.umRedAdjustPercent = mRedAdjustPercent;
			umOpts.umGreenAdjustPercent = mGreenAdjustPercent;
			umOpts.umBlueAdjustPercent = mBlueAdjustPercent;
			umOpts.umBandLayoutValid = Convert.ToByte(mBandLayoutValid);
			umOpts.umBandIdxRed = mBandIdxRed;
			umOpts.umBandIdxGreen = mBandIdxGreen;
			umOpts.umBandIdxBlue = mBandIdxBlue;
			umOpts.umContrastNumStdDev = mContrastNumStdDev;
			umOpts.umContrastShared = Convert.ToByte(mContrastShared);
			umOpts.umColorGradeValid = Convert.ToByte(mColorGradeValid);
			umOpts.umColorGradeRedInMin = mColorGradeRedInMin;
			umOpts.umColorGradeRedInMax = mColorGradeRedInMax;
			umOpts.umColorGradeRedOutMin = mColorGradeRedOutMin;
			umOpts.umColorGradeRedOutMax = mColorGradeRedOutMax;
			umOpts.umColorGradeBlueInMin = mColorGradeBlueInMin;
			umOpts.umColorGradeBlueInMax = mColorGradeBlueInMax;
			umOpts.umColorGradeBlueOutMin = mColorGradeBlueOutMin;
			umOpts.umColorGradeBlueOutMax = mColorGradeBlueOutMax;
			umOpts.umColorGradeGreenInMin = mColorGradeGreenInMin;
			umOpts.umColorGradeGreenInMax = mColorGradeGreenInMax;
			umOpts.umColorGradeGreenOutMin = mColorGradeGreenOutMin;
			umOpts.umColorGradeGreenOutMax = mColorGradeGreenOutMax;
			umOpts.umColorGradeSaturation = mColorGradeSaturation;
			// Reset first, so that a null managed list reaches the native side as an empty list.
			umOpts.umTransparentColorList = IntPtr.Zero;
			umOpts.umTransparentColorListSize = 0;
			if (mTransparentColorList != null)
			{
				umOpts.umTransparentColorListSize = Convert.ToUInt32(mTransparentColorList.Length);
				// Four bytes per colour: 3 colours give a 12-byte block.
				umOpts.umTransparentColorList = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(uint)) * mTransparentColorList.Length);
				for (int i = 0; i < mTransparentColorList.Length; i++)
				{
					// Offsets are i*Marshal.SizeOf(int), which matches the 4-byte uint stride of
					// the allocation. Three colours are written at bytes 0, 4 and 8.
					Marshal.WriteInt32(umOpts.umTransparentColorList, i * Marshal.SizeOf(typeof(int)), GM_Utility.ColorToAbgrInt32(mTransparentColorList[i], true));
				}
			}
			return umOpts;
		}
	}
}
