using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
  using UINT32 = System.UInt32;

  /// <summary>
  /// Type containing raster layout information.
  /// </summary>
  public class GM_RasterLayout_t
  {
    /// <summary>
    /// Flags indicating what fields in the GM_RasterLayout_t structure are valid.
    /// </summary>
    public GM_RasterLayoutFlags_t32 mFlags;

    /// <summary>
    /// Corner of raster (bottom left or top left depending on value of GM_RASTER_LAYOUT_PIXELS_BOTTOM_UP flag)
    /// </summary>
    public GM_Point_t mTopLeft;

    /// <summary>
    /// Pixel Size in projected X the coordinate system
    /// </summary>
    public double mXPixelSize;

    /// <summary>
    /// Pixel Size in projected Y the coordinate system
    /// </summary>
    public double mYPixelSize;

    /// <summary>
    /// Pixel Width of raster
    /// </summary>
    public int mPixelWidth;

    /// <summary>
    /// Pixel Height of raster
    /// </summary>
    public int mPixelHeight;

    /// <summary>
    /// Number of raster bands.
    /// </summary>
    public UINT32 mNumBands;

    /// <summary>
    /// Bits per pixel of raster.
    /// </summary>
    public UINT32 mBitsPerBand;

    /// <summary>
    /// Bytes per row in any scanline padded to 32 bit boundary.
    /// </summary>
    public UINT32 mBytesPerRow;

    /// <summary>
    /// Palette entries, or null when the raster has no palette. The native side stores them as
    /// 32-bit ABGR values, one per entry.
    /// </summary>
    public Color[] mPalette;

    /// <summary>
    /// Alpha Channel band index in the raster. 0 not used
    /// </summary>
    public UINT32 mAlphaBandIdx;

    /// <summary>
    /// GM_BandValType_t8 of data in band used in calling GM_Export.
    /// </summary>
    public GM_BandValType_t8 mValType;

    /// <summary>
    /// Type of values in Alpha Channel Band, used in calling GM_Export
    /// </summary>
    public GM_BandValType_t8 mAlphaValType;

    /// <summary>
    /// Construct an empty GM_RasterLayout_t structure
    /// </summary>
    public GM_RasterLayout_t()
    {
      mFlags = 0;
      mTopLeft = new GM_Point_t();
      mXPixelSize = 0;
      mYPixelSize = 0;
      mPixelWidth = 0;
      mPixelHeight = 0;
      mNumBands = 0;
      mBitsPerBand = 0;
      mBytesPerRow = 0;
      mPalette = null;
      mAlphaBandIdx = 0;
      // VAL_NUM_TYPES is the count of value types rather than a real type, so it marks the value
      // type as not yet set.
      mValType = GM_BandValType_t8.VAL_NUM_TYPES;
      mAlphaValType = GM_BandValType_t8.VAL_NUM_TYPES;
    }

    /// <summary>
    /// Converts an unmanaged raster layout structure to a managed object.
    /// </summary>
    /// <param name="umLayout">Unmanaged raster layout structure</param>
    internal GM_RasterLayout_t(GM_RasterLayout_um umLayout)
    {
      mFlags = umLayout.umFlags;
      mTopLeft = umLayout.umTopLeft;
      mXPixelSize = umLayout.umXPixelSize;
      mYPixelSize = umLayout.umYPixelSize;
      mPixelWidth = umLayout.umPixelWidth;
      mPixelHeight = umLayout.umPixelHeight;
      mNumBands = umLayout.umNumBands;
      mBitsPerBand = umLayout.umBitsPerBand;
      mBytesPerRow = umLayout.umBytesPerRow;
      mAlphaBandIdx = umLayout.umAlphaBandIdx;
      mValType = umLayout.umValType;
      mAlphaValType = umLayout.umAlphaValType;
      // Stays null unless the native side supplied both a nonzero count and a non-null pointer.
      mPalette = null;

      // convert 32-bit ABGR palette to System.Colors
      if ((umLayout.umPaletteSize != 0) && (umLayout.umPalette != IntPtr.Zero))
      {
        mPalette = new Color[umLayout.umPaletteSize];

        // Each entry is one Int32, so entry x sits at byte offset x * 4. For example, entry 3 is
        // read from offset 12.
        for (int x = 0; x < umLayout.umPaletteSize; x++)
          mPalette[x] = GM_Utility.AbgrToColor(Marshal.ReadInt32(umLayout.umPalette, x * Marshal.SizeOf(typeof(Int32))));

        // The palette block is freed here once it has been copied, so the unmanaged struct must
        // not be read for its palette again and must not be freed a second time.
        Marshal.FreeCoTaskMem(umLayout.umPalette);
      }
    }

    /// <summary>
    /// Converts to an unmanaged raster layout structure.
    /// </summary>
    /// <returns>Unmanaged raster layout structure representing the object.</returns>
    internal GM_RasterLayout_um ToUMLayout()
    {
      GM_RasterLayout_um umLayout = new GM_RasterLayout_um();

      umLayout.umFlags = mFlags;
      umLayout.umTopLeft = mTopLeft;
      umLayout.umXPixelSize = mXPixelSize;
      umLayout.umYPixelSize = mYPixelSize;
      umLayout.umPixelWidth = mPixelWidth;
      umLayout.umPixelHeight = mPixelHeight;
      umLayout.umNumBands = mNumBands;
      umLayout.umBitsPerBand = mBitsPerBand;
      umLayout.umBytesPerRow = mBytesPerRow;
      umLayout.umAlphaBandIdx = mAlphaBandIdx;
      umLayout.umValType = mValType;
      umLayout.umAlphaValType = mAlphaValType;
      // Starts with no palette so that a null mPalette goes out as a zero pointer with size 0.
      umLayout.umPalette = IntPtr.Zero;
      umLayout.umPaletteSize = 0;

      if (mPalette != null)
      {
        // One 4-byte slot per Color. A 256-entry palette takes 1024 bytes of CoTaskMem, which the
        // caller frees after the native call.
        umLayout.umPalette = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(UInt32)) * mPalette.Length);

        for (int x = 0; x < mPalette.Length; x++)
          Marshal.WriteInt32(umLayout.umPalette, (x * Marshal.SizeOf(Int32.MaxValue)), GM_Utility.ColorToAbgrInt32(mPalette[x], true));

        // The count is written only after every entry is filled. An empty array still allocates a
        // block but sends a size of 0.
        umLayout.umPaletteSize = Convert.ToUInt32(mPalette.Length);
      }

      return umLayout;
    }
  }
}
