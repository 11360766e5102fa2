/*
 * Carries the inputs and results of a path-profile and line-of-sight query between a start point
 * and an end point. ToUMParams copies the inputs into the unmanaged struct and allocates an
 * uninitialised details-string buffer and elevation buffer. After the native call, GetOutputs
 * copies the clearance results, the blocked positions, the details string and the elevations back,
 * then frees those buffers. The internal constructor reads and frees them in the same way. Result
 * members are properties with private setters, so only this class fills them.
 */
using System;
using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
	public class GM_PathProfileLOSParams_t
	{
		public GM_PathProfileLOSFlags_t32 mFlags;
		public double mStartX;
		public double mStartY;
		public double mEndX;
		public double mEndY;
		public uint mListSize;
		public float mDfltElev;
		public uint mDetailsStrMaxLen;
		public double mAtmosphericCorr;
		public float mLOSFromHeight;
		public float mLOSToHeight;
		public double mFresnelFreq;
		public double mFresnelPctClear;

		public string mDetailsStr { get; private set; }

		public float[] mElevList { get; private set; }

		public float mLOSMinClearance { get; private set; }

		public GM_Point_t mLOSMinClearancePos { get; private set; }

		public GM_Point_t mLOSFirstBlockedPos { get; private set; }

		public GM_Point_t mLOSLastBlockedPos { get; private set; }

		public GM_PathProfileLOSParams_t()
		{
			mFlags = GM_PathProfileLOSFlags_t32.LOS_DEFAULT;
			mStartX = 0;
			mStartY = 0;
			mEndX = 0;
			mEndY = 0;
			mElevList = null;
			mListSize = 0;
			mDfltElev = 0;
			mDetailsStr = "";
			mDetailsStrMaxLen = 0;
			mAtmosphericCorr = 0;
			mLOSFromHeight = 0;
			mLOSToHeight = 0;
			mLOSMinClearance = 0;
			mLOSMinClearancePos = new GM_Point_t();
			mFresnelFreq = 0;
			mFresnelPctClear = 0;
			mLOSFirstBlockedPos = new GM_Point_t();
			mLOSLastBlockedPos = new GM_Point_t();
		}

		internal GM_PathProfileLOSParams_t(GM_PathProfileLOSParams_um umParams)
		{
			mFlags = umParams.umFlags;
			mStartX = umParams.umStartX;
			mStartY = umParams.umStartY;
			mEndX = umParams.umEndX;
			mEndY = umParams.umEndY;
			mListSize = umParams.umListSize;
			mDfltElev = umParams.umDfltElev;
			mDetailsStrMaxLen = umParams.umDetailsStrMaxLen;
			mAtmosphericCorr = umParams.umAtmosphericCorr;
			mLOSFromHeight = umParams.umLOSFromHeight;
			mLOSToHeight = umParams.umLOSToHeight;
			mLOSMinClearance = umParams.umLOSMinClearance;
			mLOSMinClearancePos = umParams.umLOSMinClearancePos;
			mFresnelFreq = umParams.umFresnelFreq;
			mFresnelPctClear = umParams.umFresnelPctClear;
			mLOSFirstBlockedPos = umParams.umLOSFirstBlockedPos;
			mLOSLastBlockedPos = umParams.umLOSLastBlockedPos;
			// A null pointer yields an empty string. Otherwise the ANSI text is read and the
			// buffer freed, so this constructor takes ownership of it.
			if (umParams.umDetailsStr == IntPtr.Zero)
			{
				mDetailsStr = "";
			}
			else
			{
				mDetailsStr = Marshal.PtrToStringAnsi(umParams.umDetailsStr);
				Marshal.FreeCoTaskMem(umParams.umDetailsStr);
			}
			// A zero count returns early with a null list; on this path the elevation pointer is
			// neither read nor freed.
			if (umParams.umListSize == 0)
			{
				mElevList = null;
				return;
			}
			if (umParams.umElevList != IntPtr.Zero)
			{
				mElevList = new float[mListSize];
				for (int i = 0; i < mListSize; i++)
				{
					// Floats are read at i*4 bytes; index 10 is at byte 40. The array length comes
					// from mListSize, which was copied from umListSize above.
					IntPtr ptr = GM_Constants.PointerAdd(umParams.umElevList, i * Marshal.SizeOf(typeof(float)));
					mElevList[i] = (float)Marshal.PtrToStructure(ptr, typeof(float));
				}
				Marshal.FreeCoTaskMem(umParams.umElevList);
			}
		}

		internal GM_PathProfileLOSParams_um ToUMParams()
		{
			GM_PathProfileLOSParams_um umParams = new GM_PathProfileLOSParams_um();

			// umSize records the marshalled size of the unmanaged struct itself.
			umParams.umSize = SizeOf();
			umParams.umFlags = mFlags;
			umParams.umStartX = mStartX;
			umParams.umStartY = mStartY;
			umParams.umEndX = mEndX;
			umParams.umEndY = mEndY;
			umParams.umListSize = mListSize;
			umParams.umDfltElev = mDfltElev;
			umParams.umDetailsStrMaxLen = mDetailsStrMaxLen;
			umParams.umAtmosphericCorr = mAtmosphericCorr;
			umParams.umLOSFromHeight = mLOSFromHeight;
			umParams.umLOSToHeight = mLOSToHeight;
			umParams.umLOSMinClearance = mLOSMinClearance;
			umParams.umLOSMinClearancePos = mLOSMinClearancePos;
			umParams.umFresnelFreq = mFresnelFreq;
			umParams.umFresnelPctClear = mFresnelPctClear;
			umParams.umLOSFirstBlockedPos = mLOSFirstBlockedPos;
			umParams.umLOSLastBlockedPos = mLOSLastBlockedPos;
			// A zero maximum length sends a null pointer, so no details buffer exists.
			if (mDetailsStrMaxLen == 0)
			{
				umParams.umDetailsStr = IntPtr.Zero;
			}
			else
			{
				// Marshal.SizeOf(typeof(char)) is the marshalled char size, one byte, so a maximum
				// length of 256 gives a 256-byte block. This matches the ANSI read in GetOutputs.
				umParams.umDetailsStr = Marshal.AllocCoTaskMem((int)mDetailsStrMaxLen * Marshal.SizeOf(typeof(char)));
			}
			if (mListSize == 0)
			{
				umParams.umElevList = IntPtr.Zero;
				return umParams;
			}

			// Sized for mListSize floats, so 100 points give 400 bytes. The block is left
			// uninitialised and is read and freed by GetOutputs.
			umParams.umElevList = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(float)) * (int)mListSize);
			return umParams;
		}

		private static uint SizeOf()
		{
			return (uint)Marshal.SizeOf(typeof(GM_PathProfileLOSParams_um));
		}

		/// <summary>
		/// Call once, with the struct returned by ToUMParams after the native call has filled it.
		/// This method frees the buffers that struct points to, so a second call would free them
		/// again.
		/// </summary>
		internal void GetOutputs(GM_PathProfileLOSParams_um umParams)
		{
			mLOSMinClearance = umParams.umLOSMinClearance;
			mLOSMinClearancePos = umParams.umLOSMinClearancePos;
			mLOSFirstBlockedPos = umParams.umLOSFirstBlockedPos;
			mLOSLastBlockedPos = umParams.umLOSLastBlockedPos;
			if (umParams.umDetailsStr == IntPtr.Zero)
			{
				mDetailsStr = "";
			}
			else
			{
				mDetailsStr = Marshal.PtrToStringAnsi(umParams.umDetailsStr);
				Marshal.FreeCoTaskMem(umParams.umDetailsStr);
			}
			// A zero count or a null pointer both give a null elevation list.
			if (umParams.umListSize == 0)
			{
				mElevList = null;
			}
			else if (umParams.umElevList == IntPtr.Zero)
			{
				mElevList = null;
			}
			else
			{
                // The array length uses the managed mListSize, not the count in umParams.
                mElevList = new float[mListSize];
				for (int i = 0; i < mListSize; i++)
				{
					IntPtr ptr = GM_Constants.PointerAdd(umParams.umElevList, i * Marshal.SizeOf(typeof(float)));
					mElevList[i] = (float)Marshal.PtrToStructure(ptr, typeof(float));
				}
			}
			// The elevation buffer is freed whenever it is non-null, including when the count was
			// zero and nothing was read.
			if (umParams.umElevList != IntPtr.Zero)
			{
				Marshal.FreeCoTaskMem(umParams.umElevList);
			}
		}
	}
}
