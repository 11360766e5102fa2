/*
 * Holds the settings for a viewshed analysis around a centre point and converts them to and from
 * the unmanaged struct. Optional values (the receiver angle, the receiver end angle, the filter
 * rectangle and the vector layer list) travel as pointers. ToUMParams allocates a CoTaskMem block
 * for each one that is non-null. The internal constructor reads each non-null pointer and then
 * frees it. Vector layers are passed as an array of layer handles.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
	public class GM_ViewShedParams_t
	{
		public float mAngleEnd;
		public float mAngleStart;
		public double mAtmosphericCorr;
		public GM_Point_t mCenterPoint;
		public Color mColor;
		public string mDesc;
		public double mRadius;
		/// <summary>
		/// Nullable: null is sent as a null pointer, and a value is sent as a pointer to an
		/// allocated double.
		/// </summary>
		public double? mReceiverAngle;
		public float mReceiverHeight;
		public bool mReceiverHeightAbs;
		public bool mShowHiddenPoints;
		public bool mShowProgress;
		public bool mGenCoveragePolys;
		public float mTransmitterHeight;
		public bool mTransmitterHeightAbs;
		public bool mUseEarthCurvature;
		public bool mVectorElevsAbs;
		public GM_LayerList_t mVectorLayerList;
		/// <summary>
		/// ToUMParams sends this count as it stands while writing mVectorLayerList.Count handles,
		/// so the two must agree.
		/// </summary>
		public uint mVectorLayerListCnt;
		public double mXSpacing;
		public double mYSpacing;
		public GM_Rectangle_t mFilterRect;
		public double? mReceiverAngleEnd;
		public double mFresnelFreq;
		public double mFresnelPctClear;

		public GM_ViewShedParams_t()
		{
			mAngleEnd = 0;
			mAngleStart = 0;
			// The default atmospheric correction is 4/3, about 1.333.
			mAtmosphericCorr = 4.0 / 3.0;
			mCenterPoint = new GM_Point_t();
			// Color.FromArgb with three arguments sets alpha to 255, so the default is opaque red.
			mColor = System.Drawing.Color.FromArgb(255, 0, 0);
			mDesc = "";
			mRadius = 0;
			// The default is 0.0 rather than null, so ToUMParams allocates a double for this angle
			// unless it is set to null. The same holds for mReceiverAngleEnd.
			mReceiverAngle = 0.0;
			mReceiverHeight = 0;
			mReceiverHeightAbs = false;
			mShowHiddenPoints = false;
			mShowProgress = false;
			mGenCoveragePolys = false;
			mTransmitterHeight = 0.0f;
			mTransmitterHeightAbs = false;
			mUseEarthCurvature = false;
			mVectorElevsAbs = false;
			mVectorLayerList = null;
			mVectorLayerListCnt = 0;
			mXSpacing = 0;
			mYSpacing = 0;
			// A null filter rectangle is sent as a null pointer.
			mFilterRect = null;
			mReceiverAngleEnd = 0.0;
			mFresnelFreq = 0;
			mFresnelPctClear = 0;
		}

		internal GM_ViewShedParams_t(GM_ViewShedParams_um umParams)
		{
			mAngleEnd = umParams.umAngleEnd;
			mAngleStart = umParams.umAngleStart;
			mAtmosphericCorr = umParams.umAtmosphericCorr;
			mCenterPoint = umParams.umCenterPoint;
			mColor = GM_Utility.AbgrToColor(umParams.umColor);
			mDesc = umParams.umDesc;
			mRadius = umParams.umRadius;
			mReceiverHeight = umParams.umReceiverHeight;
			mReceiverHeightAbs = Convert.ToBoolean(umParams.umReceiverHeightAbs);
			mShowHiddenPoints = Convert.ToBoolean(umParams.umShowHiddenPoints);
			mShowProgress = Convert.ToBoolean(umParams.umShowProgress);
			mGenCoveragePolys = Convert.ToBoolean(umParams.umGenCoveragePolys);
			mTransmitterHeight = umParams.umTransmitterHeight;
			mTransmitterHeightAbs = Convert.ToBoolean(umParams.umTransmitterHeightAbs);
			mUseEarthCurvature = Convert.ToBoolean(umParams.umUseEarthCurvature);
			mVectorElevsAbs = Convert.ToBoolean(umParams.umVectorElevsAbs);
			mVectorLayerListCnt = umParams.umVectorLayerListCnt;
			mXSpacing = umParams.umXSpacing;
			mYSpacing = umParams.umYSpacing;
			mFresnelFreq = umParams.umFresnelFreq;
			mFresnelPctClear = umParams.umFresnelPctClear;
			// A null pointer gives null; otherwise the double is read and its block freed.
			if (umParams.umReceiverAngle == IntPtr.Zero)
			{
				mReceiverAngle = null;
			}
			else
			{
				mReceiverAngle = (double)Marshal.PtrToStructure(umParams.umReceiverAngle, typeof(double));
				Marshal.FreeCoTaskMem(umParams.umReceiverAngle);
			}
			if (umParams.umReceiverAngleEnd == IntPtr.Zero)
			{
				mReceiverAngleEnd = null;
			}
			else
			{
				mReceiverAngleEnd = (double)Marshal.PtrToStructure(umParams.umReceiverAngleEnd, typeof(double));
				Marshal.FreeCoTaskMem(umParams.umReceiverAngleEnd);
			}
			if (umParams.umFilterRect == IntPtr.Zero)
			{
				mFilterRect = null;
			}
			else
			{
				// The native rectangle is copied into a managed GM_Rectangle_t before its block is
				// freed.
				mFilterRect = new GM_Rectangle_t((GM_Rectangle_um)Marshal.PtrToStructure(umParams.umFilterRect, typeof(GM_Rectangle_um)));
				Marshal.FreeCoTaskMem(umParams.umFilterRect);
			}
			// A zero count returns early, before the layer list pointer is read; it is still freed.
			if (umParams.umVectorLayerListCnt == 0)
			{
				mVectorLayerList = null;
				Marshal.FreeCoTaskMem(umParams.umVectorLayerList);
				return;
			}
			// With a nonzero count and a non-null pointer, the method reads count handles at
			// i*IntPtr.Size. On a 64-bit process the third handle is at byte 16.
			if (umParams.umVectorLayerList != IntPtr.Zero)
			{
				mVectorLayerList = new GM_LayerList_t(Convert.ToInt32(umParams.umVectorLayerListCnt));
				for (int i = 0; i < umParams.umVectorLayerListCnt; i++)
					mVectorLayerList.Add(new GM_Layer_t(Marshal.ReadIntPtr(umParams.umVectorLayerList, i * IntPtr.Size), false));
				Marshal.FreeCoTaskMem(umParams.umVectorLayerList);
			}
		}

		internal GM_ViewShedParams_um ToUMParams()
		{
			GM_ViewShedParams_um umParams = new GM_ViewShedParams_um();

			// umSize records the marshalled size of the unmanaged struct itself.
			umParams.umSize = SizeOf();
			umParams.umAngleEnd = mAngleEnd;
			umParams.umAngleStart = mAngleStart;
			umParams.umAtmosphericCorr = mAtmosphericCorr;
			umParams.umCenterPoint = mCenterPoint;
			umParams.umColor = GM_Utility.ColorToAbgr(mColor, true);
			umParams.umDesc = mDesc;
			umParams.umRadius = mRadius;
			umParams.umReceiverHeight = mReceiverHeight;
			umParams.umReceiverHeightAbs = Convert.ToByte(mReceiverHeightAbs);
			umParams.umShowHiddenPoints = Convert.ToByte(mShowHiddenPoints);
			umParams.umShowProgress = Convert.ToByte(mShowProgress);
			umParams.umGenCoveragePolys = Convert.ToByte(mGenCoveragePolys);
			umParams.umTransmitterHeight = mTransmitterHeight;
			umParams.umTransmitterHeightAbs = Convert.ToByte(mTransmitterHeightAbs);
			umParams.umUseEarthCurvature = Convert.ToByte(mUseEarthCurvature);
			umParams.umVectorElevsAbs = Convert.ToByte(mVectorElevsAbs);
			umParams.umVectorLayerListCnt = mVectorLayerListCnt;
			umParams.umXSpacing = mXSpacing;
			umParams.umYSpacing = mYSpacing;
			umParams.umFresnelFreq = mFresnelFreq;
			umParams.umFresnelPctClear = mFresnelPctClear;
			if (mReceiverAngle == null)
			{
				umParams.umReceiverAngle = IntPtr.Zero;
			}
			else
			{
				// Allocates eight bytes, the size of a double, and writes the value into them. The
				// block is not freed here.
				umParams.umReceiverAngle = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(double)));
				Marshal.StructureToPtr(mReceiverAngle.Value, umParams.umReceiverAngle, false);
			}
			if (mReceiverAngleEnd == null)
			{
				umParams.umReceiverAngleEnd = IntPtr.Zero;
			}
			else
			{
				umParams.umReceiverAngleEnd = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(double)));
				Marshal.StructureToPtr(mReceiverAngleEnd.Value, umParams.umReceiverAngleEnd, false);
			}
			if (mFilterRect == null)
			{
				umParams.umFilterRect = IntPtr.Zero;
			}
			else
			{
				umParams.umFilterRect = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
				// The managed rectangle is converted with ToUMRectangle before it is written into
				// the allocated block.
				Marshal.StructureToPtr(mFilterRect.ToUMRectangle(), umParams.umFilterRect, false);
			}
			// The early return comes after every other optional pointer has been set, so only the
			// layer array is skipped.
			if (mVectorLayerList == null)
			{
				umParams.umVectorLayerList = IntPtr.Zero;
				return umParams;
			}

			// One pointer-sized slot per layer, filled with each layer's Handle. Three layers on a
			// 64-bit process take 24 bytes, at offsets 0, 8 and 16.
			umParams.umVectorLayerList = Marshal.AllocCoTaskMem(IntPtr.Size * mVectorLayerList.Count);
			for (int i = 0; i < mVectorLayerList.Count; i++)
				Marshal.WriteIntPtr(umParams.umVectorLayerList, IntPtr.Size * i, mVectorLayerList[i].Handle);
			return umParams;
		}

		private static uint SizeOf()
		{
			return (uint)Marshal.SizeOf(typeof(GM_ViewShedParams_um));
		}
	}
}
