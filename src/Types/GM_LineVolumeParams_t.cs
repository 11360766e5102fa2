using System;
using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
  using UINT32 = System.UInt32;

    /// <summary>
    /// Params to the GM_CalcLineVolume function
    /// </summary>
    public class GM_LineVolumeParams_t
    {
      /// <summary>
      /// min 2 points on line
      /// </summary>
      public GM_Point_t[] mPoints;

      /// <summary>
      /// required: 1 per point
      /// </summary>
      public Single[] mCutHeights;

      /// <summary>
      /// true=absolute, false=relative
      /// </summary>
      public bool mCutHeightsAbsolute;

      /// <summary>
      /// left + right distance (diameter)
      /// </summary>
      public Double mCorridorWidth;

      /// <summary>
      /// set both to 0 to use raster resolution
      /// </summary>
      public Double mXSpacing, mYSpacing;

      /// <summary>
      /// Construct an empty GM_LineVolumeParams_t structure
      /// </summary>
      public GM_LineVolumeParams_t()
      {
        // Both arrays start null. Per the field notes, the engine wants at least 2 points and one
        // cut height per point.
        mPoints = null;
        mCutHeights = null;
        mCutHeightsAbsolute = false;
        mCorridorWidth = 0;
        mXSpacing = 0;
        mYSpacing = 0;
      }

      /// <summary>
      /// Converts an unmanaged line volume parameters structure to a managed object.
      /// </summary>
      /// <param name="umParams">Unmanaged line volume parameters structure</param>
      internal GM_LineVolumeParams_t(GM_LineVolumeParams_um umParams)
      {
        mCutHeightsAbsolute = Convert.ToBoolean(umParams.umCutHeightsAbsolute);
        mCorridorWidth = umParams.umCorridorWidth;
        mXSpacing = umParams.umXSpacing;
        mYSpacing = umParams.umYSpacing;

        mPoints = null;

        // Points are copied only when both the count and the pointer are nonzero.
        if ((umParams.umNumPoints != 0) && (umParams.umPoints != IntPtr.Zero))
        {
          mPoints = new GM_Point_t[umParams.umNumPoints];

          for (int x = 0; x < umParams.umNumPoints; x++)
            mPoints[x] = (GM_Point_t)Marshal.PtrToStructure(GM_Constants.PointerAdd(umParams.umPoints, x * Marshal.SizeOf(typeof(GM_Point_t))), typeof(GM_Point_t));

          // This frees the native point block after it is copied.
          Marshal.FreeCoTaskMem(umParams.umPoints);
        }

        mCutHeights = null;

        // There is no separate native cut-height count, so umNumPoints also sets how many heights
        // are read. That count must match the heights block.
        if ((umParams.umNumPoints != 0) && (umParams.umCutHeights != IntPtr.Zero))
        {
          mCutHeights = new float[umParams.umNumPoints];

          for (int x = 0; x < umParams.umNumPoints; x++)
            mCutHeights[x] = (float)Marshal.PtrToStructure(GM_Constants.PointerAdd(umParams.umCutHeights, x * Marshal.SizeOf(typeof(float))), typeof(float));

          // This frees the native cut-height block after it is copied, so the struct's pointers
          // must not be used afterwards.
          Marshal.FreeCoTaskMem(umParams.umCutHeights);
        }
      }

      /// <summary>
      /// Converts to an unmanaged line volume parameters structure.
      /// </summary>
      /// <returns>Unmanaged line volume parameters structure representing the object.</returns>
      internal GM_LineVolumeParams_um ToUMParams()
      {
        GM_LineVolumeParams_um umParams = new GM_LineVolumeParams_um();

        umParams.umSize = SizeOf();
        umParams.umCutHeightsAbsolute = Convert.ToByte(mCutHeightsAbsolute);
        umParams.umCorridorWidth = mCorridorWidth;
        umParams.umXSpacing = mXSpacing;
        umParams.umYSpacing = mYSpacing;

        umParams.umPoints = IntPtr.Zero;
        umParams.umNumPoints = 0;

        if (mPoints != null)
        {
          umParams.umPoints = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Point_t)) * mPoints.Length);

          for (int x = 0; x < mPoints.Length; x++)
            Marshal.StructureToPtr(mPoints[x], GM_Constants.PointerAdd(umParams.umPoints, x * Marshal.SizeOf(typeof(GM_Point_t))), false);

          // umNumPoints is the only count sent, and it is taken from mPoints. The engine therefore
          // reads mPoints.Length cut heights, so mCutHeights must be at least that long.
          umParams.umNumPoints = Convert.ToUInt32(mPoints.Length);
        }

        umParams.umCutHeights = IntPtr.Zero;

        if (mCutHeights != null)
        {
          // One 4-byte float slot per height. A null array is sent as a zero pointer.
          umParams.umCutHeights = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(Single)) * mCutHeights.Length);

          for (int x = 0; x < mCutHeights.Length; x++)
            Marshal.StructureToPtr(mCutHeights[x], GM_Constants.PointerAdd(umParams.umCutHeights, x * Marshal.SizeOf(typeof(Single))), false);
        }

        return umParams;
      }

      /// <summary>
      /// Calculates the size of the unmanaged object.
      /// </summary>
      /// <returns>Size of the unmanaged object.</returns>
      private static UINT32 SizeOf()
      {
        return (UINT32)Marshal.SizeOf(typeof(GM_LineVolumeParams_um));
      }
    }
}
