using System;
using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
    /// <summary>
    /// Name and parameters describing a datum
    /// </summary>
    public struct GM_DatumInfo_t
    {
      /// <summary>
      /// Datum transformation method
      /// </summary>
      public GM_DatumXForm_t32 mMethod;

      /// <summary>
      /// Name of the datum
      /// </summary>
      public string mDatumName;

      /// <summary>
      /// Name of the ellipsoid used by the datum
      /// </summary>
      public string mEllipsoidName;

      /// <summary>
      /// Delta X shift
      /// </summary>
      public double mDeltaX;

      /// <summary>
      /// Delta Y shift
      /// </summary>
      public double mDeltaY;

      /// <summary>
      /// Delta Z shift
      /// </summary>
      public double mDeltaZ;

      /// <summary>
      /// Scale factor
      /// </summary>
      public double mScale;

      /// <summary>
      /// Rotation about the X axis
      /// </summary>
      public double mRotX;

      /// <summary>
      /// Rotation about the Y axis
      /// </summary>
      public double mRotY;

      /// <summary>
      /// Rotation about the Z axis
      /// </summary>
      public double mRotZ;

      /// <summary>
      /// Prime meridian
      /// </summary>
      public double mPrimeMeridian;

      /// <summary>
      /// Name of the prime meridian
      /// </summary>
      public string mPrimeMeridianName;

      /// <summary>
      /// Semi-major axis
      /// </summary>
      public double mSemiMajor;

      /// <summary>
      /// Semi-minor axis
      /// </summary>
      public double mSemiMinor;

      /// <summary>
      /// Converts an unmanaged datum information structure to a managed object.
      /// </summary>
      /// <param name="umInfo">Unmanaged datum information structure</param>
      internal GM_DatumInfo_t(GM_DatumInfo_um umInfo)
      {
        mMethod = umInfo.umMethod;
        mDeltaX = umInfo.umDeltaX;
        mDeltaY = umInfo.umDeltaY;
        mDeltaZ = umInfo.umDeltaZ;
        mScale = umInfo.umScale;
        mRotX = umInfo.umRotX;
        mRotY = umInfo.umRotY;
        mRotZ = umInfo.umRotZ;
        mPrimeMeridian = umInfo.umPrimeMeridian;
        mSemiMajor = umInfo.umSemiMajor;
        mSemiMinor = umInfo.umSemiMinor;

        // Names default to empty strings, so a null native pointer gives "" rather than null.
        mDatumName = "";
        mEllipsoidName = "";
        mPrimeMeridianName = "";

        // Any failure while reading one of the strings is swallowed, and the names not yet read
        // keep "". Only the numeric fields are certain to come through.
        try
        {
          if (umInfo.umDatumName != IntPtr.Zero)
            mDatumName = Marshal.PtrToStringAnsi(umInfo.umDatumName);

          if (umInfo.umEllipsoidName != IntPtr.Zero)
            mEllipsoidName = Marshal.PtrToStringAnsi(umInfo.umEllipsoidName);

          if (umInfo.umPrimeMeridianName != IntPtr.Zero)
            mPrimeMeridianName = Marshal.PtrToStringAnsi(umInfo.umPrimeMeridianName);
        }
        catch
        {
        }
      }

      /// <summary>
      /// Converts to an unmanaged datum information structure.
      /// </summary>
      /// <returns>Unmanaged datum information structure representing the object.</returns>
      internal GM_DatumInfo_um ToUMInfo()
      {
        GM_DatumInfo_um umInfo = new GM_DatumInfo_um();

        umInfo.umMethod = mMethod;
        umInfo.umDeltaX = mDeltaX;
        umInfo.umDeltaY = mDeltaY;
        umInfo.umDeltaZ = mDeltaZ;
        umInfo.umScale = mScale;
        umInfo.umRotX = mRotX;
        umInfo.umRotY = mRotY;
        umInfo.umRotZ = mRotZ;
        umInfo.umPrimeMeridian = mPrimeMeridian;
        umInfo.umSemiMajor = mSemiMajor;
        umInfo.umSemiMinor = mSemiMinor;
        umInfo.umDatumName = IntPtr.Zero;
        umInfo.umEllipsoidName = IntPtr.Zero;
        umInfo.umPrimeMeridianName = IntPtr.Zero;

        // Each non-null name is copied to its own ANSI CoTaskMem block that the caller owns. A
        // null name is sent as a zero pointer.
        try
        {
          if (mDatumName != null)
            umInfo.umDatumName = Marshal.StringToCoTaskMemAnsi(mDatumName);

          if (mEllipsoidName != null)
            umInfo.umEllipsoidName = Marshal.StringToCoTaskMemAnsi(mEllipsoidName);

          if (mPrimeMeridianName != null)
            umInfo.umPrimeMeridianName = Marshal.StringToCoTaskMemAnsi(mPrimeMeridianName);
        }
        catch
        {
        }

        return umInfo;
      }
    }
}
