using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
  using UINT32 = System.UInt32;

    /// <summary>
    /// Params to the GM_CalcAreaVolume function
    /// </summary>
    public class GM_AreaVolumeParams_t
    {
      /// <summary>
      /// min 3 points in polygon
      /// </summary>
      public GM_Point_t[] mPoints;

      /// <summary>
      /// to calculate min/avg/max fills
      /// </summary>
      public Single mCutHeight;

      /// <summary>
      /// set both to 0 to use raster resolution
      /// </summary>
      public Double mXSpacing, mYSpacing;

      /// <summary>
      /// if true, interpolates elevation from triangles
      /// </summary>
      public bool mFillGaps;

      /// <summary>
      /// Construct an empty GM_AreaVolumeParams_t structure
      /// </summary>
      public GM_AreaVolumeParams_t()
      {
        // Null points are sent as a zero pointer with a count of 0. Per the field note, the engine
        // expects at least 3 points.
        mPoints = null;
        mCutHeight = 0f;
        mXSpacing = 0;
        mYSpacing = 0;
        mFillGaps = false;
      }

      /// <summary>
      /// Converts an unmanaged area volume parameters structure to a managed object.
      /// </summary>
      /// <param name="umParams">Unmanaged area volume parameters structure</param>
      internal GM_AreaVolumeParams_t(GM_AreaVolumeParams_um umParams)
      {
        mCutHeight = umParams.umCutHeight;
        mXSpacing = umParams.umXSpacing;
        mYSpacing = umParams.umYSpacing;
        // The native flag is a byte, and any nonzero value reads as true.
        mFillGaps = Convert.ToBoolean(umParams.umFillGaps);

        mPoints = null;

        // Points are copied only when both the count and the pointer are nonzero.
        if ((umParams.umNumPoints != 0) && (umParams.umPoints != IntPtr.Zero))
        {
          mPoints = new GM_Point_t[umParams.umNumPoints];

          for (int x = 0; x < umParams.umNumPoints; x++)
            mPoints[x] = (GM_Point_t)Marshal.PtrToStructure(GM_Constants.PointerAdd(umParams.umPoints, x * Marshal.SizeOf(typeof(GM_Point_t))), typeof(GM_Point_t));

          // The point block is freed after it is copied, so the unmanaged struct's umPoints
          // pointer is dangling after this constructor runs.
          Marshal.FreeCoTaskMem(umParams.umPoints);
        }
      }

      /// <summary>
      /// Converts to an unmanaged area volume parameters structure.
      /// </summary>
      /// <returns>Unmanaged area volume parameters structure representing the object.</returns>
      internal GM_AreaVolumeParams_um ToUMParams()
      {
        GM_AreaVolumeParams_um umParams = new GM_AreaVolumeParams_um();

        // umSize carries the marshalled size of the struct itself, and it must track
        // GM_AreaVolumeParams_um if fields are added to that struct.
        umParams.umSize = SizeOf();
        umParams.umCutHeight = mCutHeight;
        umParams.umXSpacing = mXSpacing;
        umParams.umYSpacing = mYSpacing;
        // true becomes 1 and false becomes 0.
        umParams.umFillGaps = Convert.ToByte(mFillGaps);

        umParams.umPoints = IntPtr.Zero;
        umParams.umNumPoints = 0;

        if (mPoints != null)
        {
          // Each point takes one marshalled GM_Point_t slot. The caller owns this block.
          umParams.umPoints = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Point_t)) * mPoints.Length);

          for (int x = 0; x < mPoints.Length; x++)
            Marshal.StructureToPtr(mPoints[x], GM_Constants.PointerAdd(umParams.umPoints, x * Marshal.SizeOf(typeof(GM_Point_t))), false);

          umParams.umNumPoints = Convert.ToUInt32(mPoints.Length);
        }

        return umParams;
      }

      /// <summary>
      /// Calculates the size of the unmanaged object.
      /// </summary>
      /// <returns>Size of the unmanaged object.</returns>
      private static UINT32 SizeOf()
      {
        return (UINT32)Marshal.SizeOf(typeof(GM_AreaVolumeParams_um));
      }
    }
}
