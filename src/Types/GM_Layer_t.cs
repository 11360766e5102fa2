/*
 * Wraps a native layer handle from GM_DLLImports in a disposable managed object and relays layer
 * operations to it. Static factories load, rectify, fetch online or build layers. They copy
 * managed arguments into CoTaskMem blocks or by-ref unmanaged structs, call the native function
 * and free those blocks. On failure they throw GM_Exception or return null; otherwise they wrap
 * the new handle. Instance members pass the shared _handle to the native call and return its error
 * code, moving arrays and pixel rows in and out the same way. Close releases the handle at most
 * once, and equality and hashing follow the handle value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using GlobalMapper.Lidar;

namespace GlobalMapper.Types
{
/// <summary>
/// Holds one native layer handle, which it either owns or borrows. The constructor decides, through
/// _disposed, whether Close will ever release it.
/// </summary>
public class GM_Layer_t : IDisposable
{
    /// <summary>
    /// When true, Close skips the native close. A borrowed handle starts out true, so its real
    /// owner stays responsible for closing it.
    /// </summary>
    private bool _disposed = false;

    /// <summary>
    /// Allocates a block the size of GM_OnlineSourceInfo_um and lets the native side fill it for
    /// aSourceName. It copies the block into a managed struct, converts it and frees the block.
    /// aSourceInfo is built from the block whatever err says, so callers should check err before
    /// trusting it. The native reserved slot always receives IntPtr.Zero.
    /// </summary>
    public static GM_Error_t32 GetOnlineSourceInfo(string aSourceName, out GM_OnlineSourceInfo_t aSourceInfo, object aReserved)
    {
        IntPtr umInfo = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_OnlineSourceInfo_um)));
        GM_Error_t32 err = GM_DLLImports.GM_GetOnlineSourceInfo(aSourceName, umInfo, IntPtr.Zero);

        // The managed copy must be taken here, before FreeCoTaskMem below releases the block it is
        // read from.
        GM_OnlineSourceInfo_um umSourceInfo = (GM_OnlineSourceInfo_um)(Marshal.PtrToStructure(umInfo, typeof(GM_OnlineSourceInfo_um)));
        aSourceInfo = new GM_OnlineSourceInfo_t(umSourceInfo);

        Marshal.FreeCoTaskMem(umInfo);

        return err;
    }

    /// <summary>
    /// Moves the layer onto new ground control points in the given projection. A null projection
    /// returns Error_InvalidParam before anything is allocated. A null point list reaches the
    /// native call as a zero pointer with count 0.
    /// </summary>
    public GM_Error_t32 RepositionLayer(GM_GroundControlPoint_t[] aGCPList, GM_Projection_t aProj)
    {
        if (aProj == null)
        {
            return GM_Error_t32.Error_InvalidParam;
        }

        // The projection goes by ref as a local unmanaged copy, so no block needs freeing for it.
        GM_Projection_um proj = aProj.ToUMProj();
        IntPtr gcpPtr = IntPtr.Zero;
        uint count = 0;

        if (aGCPList != null)
        {
            count = Convert.ToUInt32(aGCPList.Length);

            // The points are packed back to back in one block. With a struct size of S, three
            // points take 3*S bytes at offsets 0, S and 2*S.
            gcpPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_GroundControlPoint_t)) * aGCPList.Length);

            for (int i = 0; i < count; i++)
            {
                IntPtr entryPtr = GM_Constants.PointerAdd(gcpPtr, Marshal.SizeOf(typeof(GM_GroundControlPoint_t)) * i);
                // fDeleteOld is false because the block is fresh memory. Passing true would make
                // the marshaler try to release whatever garbage sits there.
                Marshal.StructureToPtr(aGCPList[i], entryPtr, false);
            }

        }

        // The point block is freed as soon as this call returns, so the native side cannot keep
        // the pointer afterwards.
        GM_Error_t32 err = GM_DLLImports.GM_RepositionLayer(_handle, gcpPtr, count, ref proj);

        if (aGCPList != null)
        {
            Marshal.FreeCoTaskMem(gcpPtr);
        }

        return err;
    }

    /// <summary>
    /// Zero means no live layer, which Closed reports. The constructors set it, and Close clears it
    /// for owned handles.
    /// </summary>
    private IntPtr _handle = IntPtr.Zero;

    /// <summary>
    /// Lets other wrappers and the static helpers here hand this layer's handle to native calls.
    /// </summary>
    internal IntPtr Handle { get { return _handle; } }

    public bool Closed { get { return (_handle == IntPtr.Zero); } }

    /// <summary>
    /// Every factory in this class passes aDisposable as true, so each layer they return is
    /// released by Close or Dispose.
    /// </summary>
    internal GM_Layer_t(IntPtr aLayerHandle, bool aDisposable = true)
    {
        _handle = aLayerHandle;

        // If the handle is just a reference and not one that should be cleaned up when the object is destoryed / closed
        // don't allow it to be disposed, since the closing of the handle is handled externally by another object
        _disposed = !aDisposable;
    }

    /// <summary>
    /// Loads a layer from a file by calling GM_LoadLayer, which writes the handle directly into
    /// _handle. An empty filename first opens a file picker, and a picker error throws
    /// GM_Exception.
    /// </summary>
    public GM_Layer_t(string aFilename, GM_LoadFlags_t32 aLoadFlags = GM_LoadFlags_t32.LoadFlag_None)
    {
        GM_Error_t32 err = GM_Error_t32.Error_None;

        // Only the empty string opens the picker. A null filename fails this comparison and goes
        // straight to the native load.
        if (aFilename == "")
        {
            err = GM_Utility.SelectFile(out aFilename, "", "", IntPtr.Zero);

            if (err != GM_Error_t32.Error_None)
            {
                throw new GM_Exception(err.ToString());
            }
        }

        err = GM_DLLImports.GM_LoadLayer(aFilename, out _handle, aLoadFlags);
    }

    /// <summary>
    /// Same picker behaviour as the constructor, but a GM_LoadLayer error throws GM_Exception here.
    /// On success it returns a wrapper that owns the handle.
    /// </summary>
    public static GM_Layer_t LoadLayer(string aFilename, GM_LoadFlags_t32 aLoadFlags = GM_LoadFlags_t32.LoadFlag_None)
    {
        GM_Error_t32 err = GM_Error_t32.Error_None;

        if (aFilename == "")
        {
            err = GM_Utility.SelectFile(out aFilename, "", "", IntPtr.Zero);

            if (err != GM_Error_t32.Error_None)
            {
                throw new GM_Exception(err);
            }
        }

        IntPtr layerHandle;
        err = GM_DLLImports.GM_LoadLayer(aFilename, out layerHandle, aLoadFlags);
        if (err != GM_Error_t32.Error_None)
        {
            throw new GM_Exception(err);
        }

        return new GM_Layer_t(layerHandle, true);
    }

    /// <summary>
    /// Loads a delimited text file. A null format description or projection reaches the native call
    /// as a zero pointer. Every buffer built for the call is released before the result is checked,
    /// and a load error then throws.
    /// </summary>
    public static GM_Layer_t LoadGenericAsciiTextLayer(string aFilename, GM_LoadFlags_t32 aLoadFlags, GM_AsciiFormatInfo_t aFormatInfo, GM_Projection_t aProj)
    {
        GM_Error_t32 err = GM_Error_t32.Error_None;

        if (aFilename == "")
        {
            err = GM_Utility.SelectFile(out aFilename, "", "", IntPtr.Zero);

            if (err != GM_Error_t32.Error_None)
            {
                throw new GM_Exception(err);
            }
        }

        IntPtr formatInfo = IntPtr.Zero;
        IntPtr colIdxList = IntPtr.Zero; // We store this here so we can free it

        if (aFormatInfo != null)
        {
            // The conversion yields a struct whose umBreakOnColumnIdx field points to a separate
            // block. That block must be freed by hand after the call, because freeing the struct
            // block does not release it.
            GM_AsciiFormatInfo_um formatInfoUM = aFormatInfo.ToUMFormatInfo();
            colIdxList = formatInfoUM.umBreakOnColumnIdx;
            // The struct is copied into its own block, since the native function takes a pointer
            // that may be zero rather than a by-ref struct.
            formatInfo = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_AsciiFormatInfo_um)));
            Marshal.StructureToPtr(formatInfoUM, formatInfo, false);
        }

        IntPtr projection = IntPtr.Zero;
        if (aProj != null)
        {
            GM_Projection_um projectionUM = aProj.ToUMProj();
            projection = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Projection_um)));
            Marshal.StructureToPtr(projectionUM, projection, false);
        }

        IntPtr layerHandle;
        err = GM_DLLImports.GM_LoadGenericAsciiTextLayer(aFilename, out layerHandle, aLoadFlags, formatInfo, projection);

        // Cleanup runs before the error check, so the buffers are also released on a failed load,
        // ahead of the throw.
        if (aFormatInfo != null)
        {
            // The column list is freed only when the conversion produced one. A zero pointer here
            // means there is nothing to release.
            if (colIdxList != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(colIdxList);
            }
            Marshal.FreeCoTaskMem(formatInfo);
        }
        if (aProj != null)
        {
            Marshal.FreeCoTaskMem(projection);
        }

        if (err != GM_Error_t32.Error_None)
        {
            throw new GM_Exception(err);
        }

        return new GM_Layer_t(layerHandle, true);
    }

    /// <summary>
    /// Opens a layer from a named online source. A null rectangle is passed as a zero pointer. A
    /// native error throws, but a success that comes back with a zero handle returns null instead
    /// of a wrapper.
    /// </summary>
    public static GM_Layer_t LoadOnlineLayer(string aSourceName, GM_Rectangle_t aLatLonRect, string aExtraLoadOptions)
    {
        GM_Error_t32 err = GM_Error_t32.Error_None;

        IntPtr latLonRectPtr = IntPtr.Zero;
        if (aLatLonRect != null)
        {

            GM_Rectangle_um latLonRectUM = aLatLonRect.ToUMRectangle();
            // SizeOf on the instance gives the same byte count as SizeOf on its type.
            latLonRectPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(latLonRectUM));
            Marshal.StructureToPtr(latLonRectUM, latLonRectPtr, false);
        }
        IntPtr layerHandle;
        err = GM_DLLImports.GM_LoadOnlineLayer(aSourceName, latLonRectPtr, out layerHandle, aExtraLoadOptions);

        if (aLatLonRect != null)
        {
            Marshal.FreeCoTaskMem(latLonRectPtr);
        }

        if (err != GM_Error_t32.Error_None)
        {
            throw new GM_Exception(err);
        }

        GM_Layer_t newLayer = null;
        // This guard is what turns the zero-handle case into a null return rather than a wrapper
        // that is already closed.
        if (layerHandle != IntPtr.Zero)
        {
            newLayer = new GM_Layer_t(layerHandle, true);
        }

        return newLayer;
    }

    /// <summary>
    /// Loads an image and rectifies it with the given ground control points, packing them exactly
    /// as RepositionLayer does. Unlike RepositionLayer, a null projection throws GM_Exception with
    /// Error_InvalidParam rather than returning the code.
    /// </summary>
    public static GM_Layer_t LoadRectifiedLayer(string aFilename, GM_LoadFlags_t32 aLoadFlags, GM_GroundControlPoint_t[] aGCPList, GM_Projection_t aProj)
    {

        if (aProj == null)
        {
            throw new GM_Exception(GM_Error_t32.Error_InvalidParam);
        }

        GM_Projection_um proj = aProj.ToUMProj();
        IntPtr gcpPtr = IntPtr.Zero;
        uint count = 0;

        if (aGCPList != null)
        {
            count = Convert.ToUInt32(aGCPList.Length);

            gcpPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_GroundControlPoint_t)) * aGCPList.Length);

            for (int i = 0; i < count; i++)
            {
                IntPtr entryPtr = GM_Constants.PointerAdd(gcpPtr, Marshal.SizeOf(typeof(GM_GroundControlPoint_t)) * i);
                Marshal.StructureToPtr(aGCPList[i], entryPtr, false);
            }
        }

        IntPtr layerHandle;
        GM_Error_t32 err = GM_DLLImports.GM_LoadRectifiedLayer(aFilename, out layerHandle, aLoadFlags, gcpPtr, count, ref proj);

        // The point block is freed before the error check, so it is released whether or not the
        // load succeeded.
        if (aGCPList != null)
        {
            Marshal.FreeCoTaskMem(gcpPtr);
        }

        if (err != GM_Error_t32.Error_None)
        {
            throw new GM_Exception(err);
        }

        return new GM_Layer_t(layerHandle, true);
    }

    // Returns null if there is an error, otherwise layer object
    public static GM_Layer_t CreateCustomVectorLayer(string aDescription, GM_Projection_t aProj)
    {
        // A null projection returns null without calling into the native library.
        if (aProj == null)
        {
            return null;
        }

        GM_Projection_um umProj = aProj.ToUMProj();
        // The native call reports failure only through a zero handle, so callers get null and no
        // error code.
        IntPtr handle = GM_DLLImports.GM_CreateCustomVectorLayer(aDescription, ref umProj);

        if (handle == IntPtr.Zero)
        {
            return null;
        }

        return new GM_Layer_t(handle, true);
    }

    /// <summary>
    /// Builds a raster layer over aDataBuf, which is passed through untouched and stays owned by
    /// the caller. A null projection or layout returns null.
    /// </summary>
    public static GM_Layer_t CreateCustomRasterLayer(string aDescription, GM_Projection_t aProj, GM_RasterLayout_t aRasterLayout, IntPtr aDataBuf)
    {
        if (aProj == null)
        {
            return null;
        }

        GM_Projection_um umProj = aProj.ToUMProj();

        if (aRasterLayout == null)
        {
            return null;
        }

        // The layout conversion may allocate a palette block referenced by umPalette. That block
        // is released right after the native call.
        GM_RasterLayout_um layoutUM = aRasterLayout.ToUMLayout();

        IntPtr handle = GM_DLLImports.GM_CreateCustomRasterLayer(aDescription, ref umProj, ref layoutUM, aDataBuf);

        // Free the memory allocated if the Color List
        if (layoutUM.umPalette != IntPtr.Zero)
        {
            Marshal.FreeCoTaskMem(layoutUM.umPalette);
            // Resetting the field keeps the local layout from holding a pointer that has already
            // been freed.
            layoutUM.umPalette = IntPtr.Zero;
        }

        if (handle == IntPtr.Zero)
        {
            return null;
        }

        return new GM_Layer_t(handle, true);
    }

    /// <summary>
    /// Returns null at once when the projection is null or the grid pointer is zero. aGridLayout is
    /// a by-value parameter, so anything the native side writes through ref changes only this local
    /// copy. The Ex entry point receives IntPtr.Zero in its last slot, whatever aReserved holds.
    /// </summary>
    public static GM_Layer_t CreateCustomElevGridLayer(string aDescription, GM_Projection_t aProj, GM_GridLayout_t aGridLayout, IntPtr aElevGrid, object aReserved)
    {
        if (aProj == null || aElevGrid == IntPtr.Zero)
        {
            return null;
        }

        GM_Projection_um umProj = aProj.ToUMProj();

        IntPtr handle = GM_DLLImports.GM_CreateCustomElevGridLayerEx(aDescription, ref umProj, ref aGridLayout, aElevGrid, IntPtr.Zero);

        if (handle == IntPtr.Zero)
        {
            return null;
        }

        return new GM_Layer_t(handle, true);
    }

    /// <summary>
    /// Builds a vector layer from earlier find results by copying their unmanaged _results struct
    /// and passing it by ref. The returned handle is wrapped without a check, so a zero handle
    /// yields a wrapper whose Closed is already true.
    /// </summary>
    public static GM_Layer_t CreateVectorLayerFromFindResults(string aDescription, GM_Projection_t aProj, GM_FoundFeatureResults_t aResultList)
    {
        if (aProj == null)
        {
            return null;
        }

        GM_Projection_um umProj = aProj.ToUMProj();

        GM_FoundFeatureResults_um resultUM = aResultList._results;

        return new GM_Layer_t(GM_DLLImports.GM_CreateVectorLayerFromFindResults(aDescription, ref umProj, ref resultUM), true);
    }

    /// <summary>
    /// Merges terrain layers as set up in aSetup. The method throws if the native call fails or
    /// returns a zero handle. In the second case the exception carries Error_None.
    /// </summary>
    public static GM_Layer_t CombineTerrainLayers(GM_GridCombineSetup_t aSetup, object aReserved)
    {
        GM_Error_t32 err;

        IntPtr handle;

        err = GM_DLLImports.GM_CombineTerrainLayers(ref aSetup, out handle, IntPtr.Zero);

        if (err != GM_Error_t32.Error_None || handle == IntPtr.Zero)
        {
            throw new GM_Exception(err);
        }

        return new GM_Layer_t(handle, true);
    }

    /// <summary>
    /// Safe to call repeatedly: only the first call on an owned handle reaches GM_CloseLayer, and
    /// later calls return Error_None. A borrowed handle is never closed here and is not zeroed, so
    /// Closed stays false for it.
    /// </summary>
    public GM_Error_t32 Close()
    {
        GM_Error_t32 err = GM_Error_t32.Error_None;

        // We don't want to try to dispose multiple times
        if (false == _disposed)
        {
            // Close our handle
            err = GM_DLLImports.GM_CloseLayer(_handle);

            // Zero out the handle
            _handle = IntPtr.Zero;
            _disposed = true;
        }

        return err;
    }

    // Implement IDisposable.
    // Do not make this method virtual.
    // A derived class should not be able to override this method.
    public void Dispose()
    {
        // The error code from Close is discarded, because Dispose cannot return it.
        Close();
    }

    /// <summary>
    /// Copies the native layer description into a managed GM_LayerInfo_t. A zero pointer from the
    /// native side gives null. The native block is only read here, never freed.
    /// </summary>
    public GM_LayerInfo_t GetLayerInfo()
    {
        IntPtr infoPtr = GM_DLLImports.GM_GetLayerInfo(_handle);

        if (infoPtr != IntPtr.Zero)
        {
            return new GM_LayerInfo_t((GM_LayerInfo_um)Marshal.PtrToStructure(infoPtr, typeof(GM_LayerInfo_um)));
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Passes this layer's handle straight to the native cache flush and returns its error code.
    /// </summary>
    public GM_Error_t32 FlushCache()
    {
        return GM_DLLImports.GM_FlushLayerCache(_handle);
    }

    /// <summary>
    /// Draws into the device context aDC at the given pixel rectangle. A null aWorldBounds is sent
    /// as a zero pointer. Otherwise the bounds are copied into a temporary block that is freed
    /// right after the draw.
    /// </summary>
    public GM_Error_t32 Draw(IntPtr aDC, GM_Rectangle_t aWorldBounds, int aLeftPixel, int aTopPixel, int aPixelWidth, int aPixelHeight)
    {
        IntPtr worldUMPtr = IntPtr.Zero;
        if (aWorldBounds != null)
        {
            GM_Rectangle_um worldUM = aWorldBounds.ToUMRectangle();
            worldUMPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
            Marshal.StructureToPtr(worldUM, worldUMPtr, false);
        }

        GM_Error_t32 err = GM_DLLImports.GM_DrawLayer(aDC, _handle, worldUMPtr, aLeftPixel, aTopPixel, aPixelWidth, aPixelHeight);

        if (aWorldBounds != null)
        {
            Marshal.FreeCoTaskMem(worldUMPtr);
        }

        return err;
    }

    /// <summary>
    /// The native dialog takes a list of layer handles plus a count. This method builds a
    /// one-element list in a pointer-sized block and passes 1.
    /// </summary>
    public GM_Error_t32 ShowOptionsDialog()
    {
        IntPtr layerHandlePtr = Marshal.AllocCoTaskMem(IntPtr.Size);
        Marshal.StructureToPtr(_handle, layerHandlePtr, false);

        GM_Error_t32 err = GM_DLLImports.GM_ShowLayerOptionsDialog(layerHandlePtr, 1);

        Marshal.FreeCoTaskMem(layerHandlePtr);

        return err;
    }
    /// <summary>
    /// Convert.ToByte turns true into 1 and false into 0, because the native flag is a byte.
    /// </summary>
    public GM_Error_t32 SetLayerEnabled(bool aEnable)
    {
        return GM_DLLImports.GM_SetLayerEnabled(_handle, Convert.ToByte(aEnable));
    }

    public GM_Error_t32 SetLayerDescription(string aDesc)
    {
        return GM_DLLImports.GM_SetLayerDescription(_handle, aDesc);
    }

    /// <summary>
    /// The point is converted to its unmanaged form and passed by ref. The flags go through
    /// unchanged.
    /// </summary>
    public GM_Error_t32 AddPointToVectorLayer(GM_PointFeature_t aPoint, GM_AddFeatureFlags_t8 aFlags)
    {
        GM_PointFeature_um umPoint = aPoint.ToUMPoint();
        return GM_DLLImports.GM_AddPointToVectorLayer(_handle, ref umPoint, aFlags);
    }

    /// <summary>
    /// Although this is an instance method, it acts on aLayer's handle and not on this wrapper's
    /// own. A null aLayer returns Error_InvalidParam.
    /// </summary>
    public GM_Error_t32 AddHoleInArea(GM_Layer_t aLayer, uint aAreaIndex, ref GM_HoleInArea_t aNewHoleDef, bool aCheckHoleInParent)
    {
        if (aLayer == null)
        {
            return GM_Error_t32.Error_InvalidParam;
        }

        // aCheckHoleInParent is sent as a byte, 1 or 0.
        byte checkHoleInParent = Convert.ToByte(aCheckHoleInParent);

        return GM_DLLImports.GM_AddHoleInArea(aLayer.Handle, aAreaIndex, ref aNewHoleDef, checkHoleInParent);
    }

  public GM_Error_t32 AddLineToVectorLayer(GM_LineFeature_t aLine, GM_AddFeatureFlags_t8 aFlags)
    {
        // Same pattern as AddPointToVectorLayer: convert the line, then pass the unmanaged copy by
        // ref.
        GM_LineFeature_um umLine = aLine.ToUMLine();
        return GM_DLLImports.GM_AddLineToVectorLayer(_handle, ref umLine, aFlags);
    }

    public GM_Error_t32 AddAreaToVectorLayer(GM_AreaFeature_t aArea, GM_AddFeatureFlags_t8 aFlags)
    {

        GM_AreaFeature_um umArea = aArea.ToUMArea();
        return GM_DLLImports.GM_AddAreaToVectorLayer(_handle, ref umArea, aFlags);
    }

    /// <summary>
    /// The feature is addressed by class type plus index within that class, as in the other feature
    /// setters below.
    /// </summary>
    public GM_Error_t32 SetFeatureDescription(GM_FeatureClassType_t8 aFeatureClassType, UInt32 aFeatureIndex, string aDesc)
    {
        return GM_DLLImports.GM_SetFeatureDescription(_handle, aFeatureClassType, aFeatureIndex, aDesc);
    }

    public GM_Error_t32 SetFeatureLabel(GM_FeatureClassType_t8 aFeatureClassType, UInt32 aFeatureIndex, string aLabel)
    { 
        return GM_DLLImports.GM_SetFeatureLabel(_handle, aFeatureClassType, aFeatureIndex, aLabel);
    }

    /// <summary>
    /// A null aLayer returns Error_InvalidParam. aDelete is sent as a byte, 1 or 0.
    /// </summary>
    public static GM_Error_t32 DeleteHoleInArea(GM_Layer_t aLayer, uint aAreaIndex, uint aHoleIndex, bool aDelete)
    {
        if (aLayer == null)
        {
            return GM_Error_t32.Error_InvalidParam;
        }

        byte delete = Convert.ToByte(aDelete);
        return GM_DLLImports.GM_DeleteHoleInArea(aLayer.Handle, aAreaIndex, aHoleIndex, delete);
    }

    /// <summary>
    /// Any nonzero byte from the native side becomes true. aIsDeleted is set even when err reports
    /// a failure.
    /// </summary>
    public GM_Error_t32 IsFeatureDeleted(GM_FeatureClassType_t8 aFeatureClassType, UInt32 aFeatureIndex, out bool aIsDeleted)
    {
        byte isDeleted;
        GM_Error_t32 err = GM_DLLImports.GM_IsFeatureDeleted(_handle, aFeatureClassType, aFeatureIndex, out isDeleted);

        aIsDeleted = Convert.ToBoolean(isDeleted);
        return err;
    }

    public static GM_Error_t32 IsHoleInAreaDeleted(GM_Layer_t aLayer, uint aAreaIndex, uint aHoleIndex, out bool aIsDeleted)
    {
        // Assigned first so the out parameter has a value on the null-layer return path.
        aIsDeleted = false;
        if (aLayer == null)
        {
            return GM_Error_t32.Error_InvalidParam;
        }

        // This starting value is overwritten, because the native call writes isDeleted through
        // out.
        byte isDeleted = Convert.ToByte(aIsDeleted);
        GM_Error_t32 err = GM_DLLImports.GM_IsHoleInAreaDeleted(aLayer.Handle, aAreaIndex, aHoleIndex, out isDeleted);

        aIsDeleted = Convert.ToBoolean(isDeleted);
        return err;
    }

    /// <summary>
    /// Sends 1 for Delete true and 0 for false. The same native call serves both cases.
    /// </summary>
    public GM_Error_t32 SetFeatureDelete(GM_FeatureClassType_t8 aFeatureClassType, UInt32 aFeatureIndex, bool Delete)
    {
        byte del = Convert.ToByte(Delete);
        return GM_DLLImports.GM_DeleteFeature(_handle, aFeatureClassType, aFeatureIndex, del);
    }

    /// <summary>
    /// Packs the attribute values back to back into one block and passes its count as a UInt16.
    /// More than 65535 entries makes Convert.ToUInt16 throw OverflowException before the native
    /// call. An empty array allocates a zero-size block and sends count 0.
    /// </summary>
    public GM_Error_t32 SetFeatureAttrList(GM_FeatureClassType_t8 aFeatureClassType, UInt32 aFeatureIndex, GM_AttrValue_t[] aAttrList)
    {
        IntPtr attrList = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_AttrValue_t)) * aAttrList.Length);

        for (int i = 0; i < aAttrList.Length; i++)
        {
            // Index 0 is read only while the loop runs, so an empty array never touches it. Its
            // marshaled size matches the type size used for the allocation.
            IntPtr entryPtr = GM_Constants.PointerAdd(attrList, i * Marshal.SizeOf(aAttrList[0]));
            Marshal.StructureToPtr(aAttrList[i], entryPtr, false);
        }

        GM_Error_t32 err = GM_DLLImports.GM_SetFeatureAttrList(_handle, aFeatureClassType, aFeatureIndex, attrList, Convert.ToUInt16(aAttrList.Length));

        Marshal.FreeCoTaskMem(attrList);

        return err;
    }

    public GM_Error_t32 GetFeatureElevation(GM_FeatureClassType_t8 aFeatureClassType, uint aFeatureIndex, out float aElev)
    {
        return GM_DLLImports.GM_GetFeatureElevation(_handle, aFeatureClassType, aFeatureIndex, out aElev);
    }

    /// <summary>
    /// aPosInLayerCoords is sent as a byte. The position travels by ref as a local copy, so the
    /// caller's value does not change.
    /// </summary>
    public GM_Error_t32 SetPointFeaturePosition(UInt32 aFeatureIndex, GM_Point_t aPosition, bool aPosInLayerCoords)
    {
        return GM_DLLImports.GM_SetPointFeaturePosition(_handle, aFeatureIndex, ref aPosition, Convert.ToByte(aPosInLayerCoords));
    }

    /// <summary>
    /// Point, line and area features share GM_SetFeatureClass. Each wrapper supplies its own class
    /// type and casts its enum to UInt16.
    /// </summary>
    public GM_Error_t32 SetPointFeatureClass(UInt32 aFeatureIndex, PointFeatureClass_t16 aFeatureClass)
    {
        return GM_DLLImports.GM_SetFeatureClass(_handle, GM_FeatureClassType_t8.FeatureClass_Point, aFeatureIndex, (UInt16)aFeatureClass);
    }

    /// <summary>
    /// A null style is sent as a zero pointer. Otherwise the converted style lives in a temporary
    /// block that is freed after the call.
    /// </summary>
    public GM_Error_t32 SetAreaFeatureDrawStyle(UInt32 aFeatureIndex, GM_AreaStyle_t aAreaStyle)
    {
        IntPtr areaStyle = IntPtr.Zero;

        if (aAreaStyle != null)
        {
            GM_AreaStyle_um umStyle = aAreaStyle.ToUMAreaStyle();
            areaStyle = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_AreaStyle_um)));
            Marshal.StructureToPtr(umStyle, areaStyle, false);
        }

        GM_Error_t32 err = GM_DLLImports.GM_SetAreaFeatureDrawStyle(_handle, aFeatureIndex, areaStyle);

        if (aAreaStyle != null)
        {
            Marshal.FreeCoTaskMem(areaStyle);
        }

        return err;
    }

    /// <summary>
    /// Same marshaling as SetAreaFeatureDrawStyle, using the line style struct.
    /// </summary>
    public GM_Error_t32 SetLineFeatureDrawStyle(UInt32 aFeatureIndex, GM_LineStyle_t aLineStyle)
    {
        IntPtr lineStyle = IntPtr.Zero;

        if (aLineStyle != null)
        {
            GM_LineStyle_um umStyle = aLineStyle.ToUMLineStyle();
            lineStyle = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_LineStyle_um)));
            Marshal.StructureToPtr(umStyle, lineStyle, false);
        }

        GM_Error_t32 err = GM_DLLImports.GM_SetLineFeatureDrawStyle(_handle, aFeatureIndex, lineStyle);

        if (aLineStyle != null)
        {
            Marshal.FreeCoTaskMem(lineStyle);
        }

        return err;
    }

    /// <summary>
    /// Same marshaling as SetAreaFeatureDrawStyle, using the point style struct.
    /// </summary>
    public GM_Error_t32 SetPointFeatureDrawStyle(UInt32 aFeatureIndex, GM_PointStyle_t aPointStyle)
    {
        IntPtr pointStyle = IntPtr.Zero;

        if (aPointStyle != null)
        {
            GM_PointStyle_um umStyle = aPointStyle.ToUMPointStyle();
            pointStyle = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_PointStyle_um)));
            Marshal.StructureToPtr(umStyle, pointStyle, false);
        }

        GM_Error_t32 err = GM_DLLImports.GM_SetPointFeatureDrawStyle(_handle, aFeatureIndex, pointStyle);

        if (aPointStyle != null)
        {
            Marshal.FreeCoTaskMem(pointStyle);
        }

        return err;
    }

    public GM_Error_t32 SetLineFeatureClass(UInt32 aFeatureIndex, LineFeatureClass_t16 aFeatureClass)
    {
        return GM_DLLImports.GM_SetFeatureClass(_handle, GM_FeatureClassType_t8.FeatureClass_Line, aFeatureIndex, (UInt16)aFeatureClass);
    }

    /// <summary>
    /// Uses the native Ex entry with a zero elevation pointer. Unlike SetLineFeaturePointListEx, it
    /// does not check the point count first.
    /// </summary>
    public GM_Error_t32 SetLineFeaturePointList(UInt32 aFeatureIndex, GM_Point_t[] aPointList, bool aPosInLayerCoords)
    {
        IntPtr points = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Point_t)) * aPointList.Length);
        for (int i = 0; i < aPointList.Length; i++)
        {
            IntPtr entryPtr = GM_Constants.PointerAdd(points, i * Marshal.SizeOf(typeof(GM_Point_t)));
            Marshal.StructureToPtr(aPointList[i], entryPtr, false);
        }

        GM_Error_t32 err = GM_DLLImports.GM_SetLineFeaturePointListEx(_handle, aFeatureIndex, points, Convert.ToUInt32(aPointList.Length), Convert.ToByte(aPosInLayerCoords), IntPtr.Zero);

        Marshal.FreeCoTaskMem(points);

        return err;
    }

    /// <summary>
    /// Rejects lines with fewer than two points. It also rejects an elevation list whose length
    /// differs from the point count: 3 points with 2 elevations returns Error_InvalidParam before
    /// any allocation. A null elevation list is allowed and sent as a zero pointer.
    /// </summary>
    public GM_Error_t32 SetLineFeaturePointListEx(UInt32 aFeatureIndex, GM_Point_t[] aPointList, bool aPosInLayerCoords, float[] aElevList)
    {
        if (aPointList.Length < 2)
        {
            return GM_Error_t32.Error_InvalidParam;
        }
        if (aElevList != null && aElevList.Length != aPointList.Length)
        {
            return GM_Error_t32.Error_InvalidParam;
        }

        IntPtr points = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Point_t)) * aPointList.Length);
        for (int i = 0; i < aPointList.Length; i++)
        {
            IntPtr entryPtr = GM_Constants.PointerAdd(points, i * Marshal.SizeOf(typeof(GM_Point_t)));
            Marshal.StructureToPtr(aPointList[i], entryPtr, false);
        }

        IntPtr elevs = IntPtr.Zero;
        if (aElevList != null)
        {
            // Elevations are packed at 4-byte float offsets. Three values fill 12 bytes at offsets
            // 0, 4 and 8.
            elevs = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(float)) * aPointList.Length);
            for (int i = 0; i < aPointList.Length; i++)
            {
                IntPtr entryPtr = GM_Constants.PointerAdd(elevs, i * Marshal.SizeOf(typeof(float)));
                Marshal.StructureToPtr(aElevList[i], entryPtr, false);
            }
        }

        GM_Error_t32 err = GM_DLLImports.GM_SetLineFeaturePointListEx(_handle, aFeatureIndex, points, Convert.ToUInt32(aPointList.Length), Convert.ToByte(aPosInLayerCoords), elevs);

        Marshal.FreeCoTaskMem(points);

        if (aElevList != null)
        {
            Marshal.FreeCoTaskMem(elevs);
        }

        return err;
    }

    public GM_Error_t32 SetAreaFeatureClass(UInt32 aFeatureIndex, AreaFeatureClass_t16 aFeatureClass)
    {
        return GM_DLLImports.GM_SetFeatureClass(_handle, GM_FeatureClassType_t8.FeatureClass_Area, aFeatureIndex, (UInt16)aFeatureClass);
    }

    /// <summary>
    /// Replaces the ring picked by aHoleIndex with the given points, sending no elevations. It does
    /// not check the point count.
    /// </summary>
    public GM_Error_t32 SetAreaFeaturePointList(UInt32 aFeatureIndex, UInt32 aHoleIndex, GM_Point_t[] aPointList, bool aPosInLayerCoords)
    {
        IntPtr points = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Point_t)) * aPointList.Length);
        for (int i = 0; i < aPointList.Length; i++)
        {
            IntPtr entryPtr = GM_Constants.PointerAdd(points, i * Marshal.SizeOf(aPointList[0]));
            Marshal.StructureToPtr(aPointList[i], entryPtr, false);
        }


        GM_Error_t32 err = GM_DLLImports.GM_SetAreaFeaturePointListEx(_handle, aFeatureIndex, aHoleIndex, points, Convert.ToUInt32(aPointList.Length), Convert.ToByte(aPosInLayerCoords), IntPtr.Zero);

        Marshal.FreeCoTaskMem(points);

        return err;
    }

    /// <summary>
    /// Requires only that a non-null elevation list match the point count. There is no two-point
    /// minimum as in the line variant.
    /// </summary>
    public GM_Error_t32 SetAreaFeaturePointListEx(UInt32 aFeatureIndex, UInt32 aHoleIndex, GM_Point_t[] aPointList, bool aPosInLayerCoords, float[] aElevList)
    {
        if (aElevList != null && aElevList.Length != aPointList.Length)
        {
            return GM_Error_t32.Error_InvalidParam;
        }

        IntPtr points = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Point_t)) * aPointList.Length);
        for (int i = 0; i < aPointList.Length; i++)
        {
            IntPtr entryPtr = GM_Constants.PointerAdd(points, i * Marshal.SizeOf(aPointList[0]));
            Marshal.StructureToPtr(aPointList[i], entryPtr, false);
        }

        IntPtr elevs = IntPtr.Zero;
        if (aElevList != null)
        {
            elevs = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(float)) * aPointList.Length);
            for (int i = 0; i < aPointList.Length; i++)
            {
                IntPtr entryPtr = GM_Constants.PointerAdd(elevs, i * Marshal.SizeOf(typeof(float)));
                Marshal.StructureToPtr(aElevList[i], entryPtr, false);
            }
        }

        GM_Error_t32 err = GM_DLLImports.GM_SetAreaFeaturePointListEx(_handle, aFeatureIndex, aHoleIndex, points, Convert.ToUInt32(aPointList.Length), Convert.ToByte(aPosInLayerCoords), elevs);

        Marshal.FreeCoTaskMem(points);
        if (aElevList != null)
        {
            Marshal.FreeCoTaskMem(elevs);
        }

        return err;
    }

    /// <summary>
    /// Hands off to GM_Utility.GetAreaFeatureEx with no flags and a null reserved argument.
    /// </summary>
    public GM_AreaFeature_t GetAreaFeature(uint aIndex)
    {
        return GM_Utility.GetAreaFeatureEx(this, aIndex, 0, null);
    }

    public GM_AreaFeature_t GetAreaFeatureEx(uint aIndex, GM_GetFeatureFlags_t32 aFlags, object aReserved)
    {
        return GM_Utility.GetAreaFeatureEx(this, aIndex, aFlags, aReserved);
    }

    /// <summary>
    /// Index bounds come from a fresh GetLayerInfo call on each request. For a layer with 5 lines,
    /// indices 0 to 4 reach the native call and 5 returns null. A zero pointer from the native side
    /// also gives null.
    /// </summary>
    public GM_LineFeature_t GetLineFeature(uint aIndex)
    {
        if (aIndex >= this.GetLayerInfo().mNumLines)
        {
            return null;
        }

        IntPtr lineFeaturePtr = GM_DLLImports.GM_GetLineFeatureEx(_handle, aIndex, (GM_GetFeatureFlags_t32)0, IntPtr.Zero);

        if (lineFeaturePtr == IntPtr.Zero)
        {
            return null;
        }

        return new GM_LineFeature_t(lineFeaturePtr);
    }


    /// <summary>
    /// Same bounds check as GetLineFeature, with the caller's flags forwarded. The native reserved
    /// slot always receives IntPtr.Zero.
    /// </summary>
    public GM_LineFeature_t GetLineFeatureEx(uint aIndex, GM_GetFeatureFlags_t32 aFlags, object aReserved)
    {
        if (aIndex >= this.GetLayerInfo().mNumLines)
        {
            return null;
        }

        IntPtr lineFeaturePtr = GM_DLLImports.GM_GetLineFeatureEx(_handle, aIndex, aFlags, IntPtr.Zero);

        if (lineFeaturePtr == IntPtr.Zero)
        {
            return null;
        }

        return new GM_LineFeature_t(lineFeaturePtr);
    }

    /// <summary>
    /// Checks bounds against mNumPoints in the same way the line getters check mNumLines.
    /// </summary>
    public GM_PointFeature_t GetPointFeature(uint aIndex)
    {
        if (aIndex >= this.GetLayerInfo().mNumPoints)
        {
            return null;
        }

        IntPtr pointFeaturePtr = GM_DLLImports.GM_GetPointFeatureEx(_handle, aIndex, 0, IntPtr.Zero);

        if (pointFeaturePtr == IntPtr.Zero)
        {
            return null;
        }

        return new GM_PointFeature_t(pointFeaturePtr);
    }

    /// <summary>
    /// Same as GetPointFeature, but the caller's flags are passed through.
    /// </summary>
    public GM_PointFeature_t GetPointFeatureEx(uint aIndex, GM_GetFeatureFlags_t32 aFlags, object aReserved)
    {
        if (aIndex >= this.GetLayerInfo().mNumPoints)
        {
            return null;
        }

        IntPtr pointFeaturePtr = GM_DLLImports.GM_GetPointFeatureEx(_handle, aIndex, aFlags, IntPtr.Zero);

        if (pointFeaturePtr == IntPtr.Zero)
        {
            return null;
        }

        return new GM_PointFeature_t(pointFeaturePtr);
    }

    /// <summary>
    /// The Lidar point index is 64-bit. The native call fills aLidarPoint directly through out.
    /// </summary>
    public GM_Error_t32 GetLidarPoint(UInt64 aPointIndex, out GM_LidarPoint_t aLidarPoint, GM_GetFeatureFlags_t32 aFlags, object aReserved)
    {
        return GM_DLLImports.GM_GetLidarPoint(_handle, aPointIndex, out aLidarPoint, aFlags, IntPtr.Zero);
    }

    public GM_Error_t32 SetLidarPoint(UInt64 aPointIndex, GM_LidarPoint_t aLidarPoint, object aReserved)
    {
        return GM_DLLImports.GM_SetLidarPoint(_handle, aPointIndex, ref aLidarPoint, IntPtr.Zero);
    }

    /// <summary>
    /// GM_LidarStats_t.AllocStatsPtr supplies the block the native call fills. aLidarStats is then
    /// built from that block whatever err says.
    /// </summary>
    public GM_Error_t32 GetLayerLidarStats(out GM_LidarStats_t aLidarStats, object aReserved)
    {
        IntPtr statsPtr = GM_LidarStats_t.AllocStatsPtr();

        GM_Error_t32 err = GM_DLLImports.GM_GetLayerLidarStats(_handle, statsPtr, IntPtr.Zero);

        aLidarStats = new GM_LidarStats_t(statsPtr);

        return err;
    }

    public GM_Error_t32 SetCodePage(int aCodePage)
    {
        return GM_DLLImports.GM_SetLayerCodePage(_handle, aCodePage);
    }

    /// <summary>
    /// This setter and the ones below pass their argument straight through with this layer's handle
    /// and return the native error code.
    /// </summary>
    public GM_Error_t32 SetLayerElevationAttribute(string aAttrName, uint aReserved)
    {
        return GM_DLLImports.GM_SetLayerElevationAttribute(_handle, aAttrName, aReserved);
    }

    public GM_Error_t32 SetLayerElevationUnits(GM_ElevUnits_t8 aElevUnits)
    {
        return GM_DLLImports.GM_SetLayerElevationUnits(_handle, aElevUnits);
    }

    public GM_Error_t32 SetLayerHeightAttribute(string aAttrName, uint aReserved)
    {
        return GM_DLLImports.GM_SetLayerHeightAttribute(_handle, aAttrName, aReserved);
    }

    public GM_Error_t32 SetLayerHeightUnits(GM_ElevUnits_t8 aHeightUnits)
    {
        return GM_DLLImports.GM_SetLayerHeightUnits(_handle, aHeightUnits);
    }

    public GM_Error_t32 SetLayerLabelAttribute(string aAttrName, uint aReserved)
    {
        return GM_DLLImports.GM_SetLayerLabelAttribute(_handle, aAttrName, aReserved);
    }

    public GM_Error_t32 SetLayerUserData(IntPtr aUserData)
    {
        return GM_DLLImports.GM_SetLayerUserData(_handle, aUserData);
    }

    public GM_Error_t32 SetLayerUserText(string aUserText)
    {
        return GM_DLLImports.GM_SetLayerUserText(_handle, aUserText);
    }

    /// <summary>
    /// A null palette sends a zero pointer and 0 entries. Otherwise the entries are packed back to
    /// back, and the block is freed after the call.
    /// </summary>
    public GM_Error_t32 SetLayerPalette(GM_PaletteEntry_t[] aNewPalette, object aReserved)
    {
        IntPtr newPalettePtr = IntPtr.Zero;

        UInt32 numEntries = 0;
        if (aNewPalette != null)
        {
            numEntries = Convert.ToUInt32(aNewPalette.Length);

            newPalettePtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_PaletteEntry_t)) * aNewPalette.Length);

            for (int i = 0; i < aNewPalette.Length; i++)
            {
                IntPtr entryPtr = GM_Constants.PointerAdd(newPalettePtr, Marshal.SizeOf(typeof(GM_PaletteEntry_t)) * i);
                Marshal.StructureToPtr(aNewPalette[i], entryPtr, false);
            }
        }

        GM_Error_t32 err = GM_DLLImports.GM_SetLayerPalette(Handle, newPalettePtr, numEntries, IntPtr.Zero);

        if (aNewPalette != null)
        {
            Marshal.FreeCoTaskMem(newPalettePtr);
        }

        return err;
    }

    public GM_Error_t32 GetPixelColor(int aRow, int aCol, out GM_Color_t aColor)
    {
        return GM_DLLImports.GM_GetPixelColor(Handle, aRow, aCol, out aColor);
    }

    /// <summary>
    /// Reads one full row of a raster layer as colors. A non-raster layer returns
    /// Error_NotRasterLayer with a null row. The native side writes one 32-bit ABGR value per
    /// pixel. aInvalidVal is converted to the same form so it can fill pixels that have no data.
    /// </summary>
    public GM_Error_t32 GetPixelColorRow(int aRow, out Color[] aColorRow, Color aInvalidVal)
    {
        GM_LayerInfo_t layerInfo = this.GetLayerInfo();

        if (!layerInfo.mHasRasterData)
        {
            aColorRow = null;
            return GM_Error_t32.Error_NotRasterLayer;
        }

        // Start memory allocation and grab the color
        UInt32 layerWidth = layerInfo.mPixelWidth;
        // The row is as wide as mPixelWidth. A width of 3 allocates 12 bytes, read back at offsets
        // 0, 4 and 8.
        IntPtr colorRowPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(UInt32)) * Convert.ToInt32(layerWidth));

        GM_Error_t32 err = GM_DLLImports.GM_GetPixelColorRow(Handle, aRow, colorRowPtr, GM_Utility.ColorToAbgr(aInvalidVal, true));

        // The managed row is filled from the block even when err reports a failure.
        aColorRow = new Color[layerWidth];
        for (int i = 0; i < layerWidth; i++)
        {
            aColorRow[i] = GM_Utility.AbgrToColor(Marshal.ReadInt32(colorRowPtr, i * Marshal.SizeOf(typeof(UInt32))));
        }

        Marshal.FreeCoTaskMem(colorRowPtr);

        return err;
    }

    public GM_Error_t32 GetLocationColor(double aXCoord, double aYCoord, out GM_Color_t aColor)
    {
        return GM_DLLImports.GM_GetLocationColor(Handle, aXCoord, aYCoord, out aColor);
    }

    public GM_Error_t32 GetLocationElevation(double aXCoord, double aYCoord, out float aElev)
    {
        return GM_DLLImports.GM_GetLocationElevation(Handle, aXCoord, aYCoord, out aElev);
    }

    /// <summary>
    /// The result block is sized from aBand, which is an int, so it holds exactly one 4-byte value
    /// that ReadInt32 reads back.
    /// </summary>
    public GM_Error_t32 GetPixelBandValue(int aRow, int aCol, int aBand, out int aVal)
    {
        IntPtr valPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(aBand));

        GM_Error_t32 err = GM_DLLImports.GM_GetPixelBandValue(Handle, aRow, aCol, aBand, valPtr);
        aVal = Marshal.ReadInt32(valPtr);
        Marshal.FreeCoTaskMem(valPtr);
        return err;
    }

    public GM_Error_t32 GetPixelElevation(int aRow, int aCol, out float aElev)
    {
        IntPtr elevPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(float)));

        GM_Error_t32 err = GM_DLLImports.GM_GetPixelElevation(Handle, aRow, aCol, elevPtr);
        // The value is read back even if err reports failure. The block is freed only after that
        // copy is made.
        aElev = (float)(Marshal.PtrToStructure(elevPtr, typeof(float)));
        Marshal.FreeCoTaskMem(elevPtr);
        return err;
    }

    /// <summary>
    /// Same steps as GetPixelColorRow, except the native side writes one 4-byte float per pixel and
    /// aInvalidVal marks missing elevations.
    /// </summary>
    public GM_Error_t32 GetPixelElevationRow(int aRow, out float[] aElevRow, float aInvalidVal)
    {
        GM_LayerInfo_t layerInfo = this.GetLayerInfo();

        if (!layerInfo.mHasRasterData)
        {
            aElevRow = null;
            return GM_Error_t32.Error_NotRasterLayer;
        }

        // Start memory allocation and grab the elevation values
        uint layerWidth = layerInfo.mPixelWidth;
        IntPtr elevRowPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(float)) * Convert.ToInt32(layerWidth));

        GM_Error_t32 err = GM_DLLImports.GM_GetPixelElevationRow(Handle, aRow, elevRowPtr, aInvalidVal);

        aElevRow = new float[layerWidth];
        for (int i = 0; i < layerWidth; i++)
        {
            IntPtr entryPtr = GM_Constants.PointerAdd(elevRowPtr, i * Marshal.SizeOf(typeof(float)));
            aElevRow[i] = (float)(Marshal.PtrToStructure(entryPtr, typeof(float)));
        }

        Marshal.FreeCoTaskMem(elevRowPtr);

        return err;
    }

    /// <summary>
    /// The returned list is read from native memory and not freed here. count entries are copied,
    /// each spaced by the size of the unmanaged struct.
    /// </summary>
    public static GM_OnlineSourceInfo_t[] GetAvailableOnlineSourceList()
    {
        uint count;
        IntPtr infoListPtr = GM_DLLImports.GM_GetAvailableOnlineSourceList(out count);

        // A count of 0 gives an empty array, and the returned pointer is never read.
        GM_OnlineSourceInfo_t[] infoList = new GM_OnlineSourceInfo_t[count];
        for (int i = 0; i < count; i++)
        {
            IntPtr entryPtr = GM_Constants.PointerAdd(infoListPtr, i * Marshal.SizeOf(typeof(GM_OnlineSourceInfo_um)));

            infoList[i] = new GM_OnlineSourceInfo_t((GM_OnlineSourceInfo_um)Marshal.PtrToStructure(entryPtr, typeof(GM_OnlineSourceInfo_um)));
        }

        return infoList;
    }

    /// <summary>
    /// The default for aReserved is a zero IntPtr. The native call writes aOutFilename directly.
    /// </summary>
    public static GM_Error_t32 GetOnlineLayerLocationMetadata(GM_Layer_t aLayer, double aXCoord, double aYCoord, out string aOutFilename, IntPtr aReserved = new IntPtr())
    {
        return GM_DLLImports.GM_GetOnlineLayerLocationMetadata(aLayer.Handle, aXCoord, aYCoord, out aOutFilename, aReserved);
    }

    /// <summary>
    /// Asks the native side for the zoom scale of an online layer. A null layer returns
    /// Error_InvalidParam with a scale of 0, and a null rectangle of either kind is sent as a zero
    /// pointer.
    /// </summary>
    public static GM_Error_t32 GetOnlineLayerZoomScale(GM_Layer_t aLayer, GM_Rectangle_t aWorldBounds, GM_Rectangle_t aPixelRect, bool aForExport, string aExtraOpts, out uint aZoomScale, IntPtr aReserved = new IntPtr())
    {
        if (aLayer == null)
        {
            aZoomScale = 0;
            return GM_Error_t32.Error_InvalidParam;
        }

        IntPtr worldBoundsPtr = IntPtr.Zero;
        if (aWorldBounds != null)
        {
            GM_Rectangle_um worldBoundsUM = aWorldBounds.ToUMRectangle();
            worldBoundsPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(worldBoundsUM));
            Marshal.StructureToPtr(worldBoundsUM, worldBoundsPtr, false);
        }

        IntPtr pixelRectPtr = IntPtr.Zero;
        if (aPixelRect != null)
        {
            // The double rectangle becomes an integer pixel rectangle. MinX and MaxX map to left
            // and right, MinY and MaxY to top and bottom. The casts truncate toward zero, so 10.7
            // becomes 10 and -2.5 becomes -2.
            GM_PixelRect_um pixelRectUM = new GM_PixelRect_t { mLeft = (int)aPixelRect.mMinX, mRight = (int)aPixelRect.mMaxX, mTop = (int)aPixelRect.mMinY, mBottom = (int)aPixelRect.mMaxY }.ToUMPixelRect();
            pixelRectPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(pixelRectUM));
            Marshal.StructureToPtr(pixelRectUM, pixelRectPtr, false);
        }

        byte forExportUM = Convert.ToByte(aForExport);

        // Each temporary rectangle block is freed after this call only if it was allocated, which
        // the null checks below mirror.
        GM_Error_t32 err = GM_DLLImports.GM_GetOnlineLayerZoomScale(aLayer.Handle, worldBoundsPtr, pixelRectPtr, forExportUM, aExtraOpts, out aZoomScale, aReserved);

        if (aWorldBounds != null)
        {
            Marshal.FreeCoTaskMem(worldBoundsPtr);
        }
        if (aPixelRect != null)
        {
            Marshal.FreeCoTaskMem(pixelRectPtr);
        }

        return err;
    }

    /// <summary>
    /// Static form of GetPixelColor that first checks the layer. A null layer gives a default color
    /// and Error_InvalidParam.
    /// </summary>
    public static GM_Error_t32 GetPixelColor(GM_Layer_t aLayer, int aRow, int aCol, out GM_Color_t aColor)
    {
        if (aLayer == null)
        {
            aColor = default(GM_Color_t);
            return GM_Error_t32.Error_InvalidParam;
        }

        return GM_DLLImports.GM_GetPixelColor(aLayer.Handle, aRow, aCol, out aColor);
    }

    /// <summary>
    /// Static form of the row reader. It adds a null-layer check, then works exactly as the
    /// instance method does.
    /// </summary>
    public static GM_Error_t32 GetPixelColorRow(GM_Layer_t aLayer, int aRow, out Color[] aColorRow, Color aInvalidVal)
    {
        if (aLayer == null)
        {
            aColorRow = null;
            return GM_Error_t32.Error_InvalidParam;
        }

        GM_LayerInfo_t layerInfo = aLayer.GetLayerInfo();

        if (!layerInfo.mHasRasterData)
        {
            aColorRow = null;
            return GM_Error_t32.Error_NotRasterLayer;
        }

        // Start memory allocation and grab the color
        UInt32 layerWidth = layerInfo.mPixelWidth;
        IntPtr colorRowPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(UInt32)) * Convert.ToInt32(layerWidth));

        GM_Error_t32 err = GM_DLLImports.GM_GetPixelColorRow(aLayer.Handle, aRow, colorRowPtr, GM_Utility.ColorToAbgr(aInvalidVal, true));

        aColorRow = new Color[layerWidth];
        for (int i = 0; i < layerWidth; i++)
        {
            aColorRow[i] = GM_Utility.AbgrToColor(Marshal.ReadInt32(colorRowPtr, i * Marshal.SizeOf(typeof(UInt32))));
        }

        Marshal.FreeCoTaskMem(colorRowPtr);

        return err;
    }

    /// <summary>
    /// Copies the pixels of aPixelRect into aDataBuf using the converted layout. A null layer
    /// returns Error_InvalidParam, and a null rectangle is sent as a zero pointer.
    /// </summary>
    public static GM_Error_t32 GetPixelDataInRect(GM_Layer_t aLayer, GM_Rectangle_t aPixelRect, ref GM_RasterLayout_t aRasterLayout, IntPtr aDataBuf, IntPtr aReserved = new IntPtr())
    {
        if (aLayer == null)
        {
            return GM_Error_t32.Error_InvalidParam;
        }

        IntPtr pixelRectUmPtr = IntPtr.Zero;

        if (aPixelRect != null)
        {
            GM_Rectangle_um pixelRectUM = aPixelRect.ToUMRectangle();
            pixelRectUmPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
            Marshal.StructureToPtr(pixelRectUM, pixelRectUmPtr, false);
        }

        GM_RasterLayout_um layoutUM = aRasterLayout.ToUMLayout();
        // The palette pointer is saved before the by-ref call. This way the block freed afterwards
        // is the one the conversion produced, even if the call rewrites the field. FreeCoTaskMem
        // does nothing for a zero pointer.
        IntPtr palette = layoutUM.umPalette;
        GM_Error_t32 err = GM_DLLImports.GM_GetPixelDataInRect(aLayer.Handle, pixelRectUmPtr, ref layoutUM, aDataBuf, aReserved);
        Marshal.FreeCoTaskMem(palette);

        if (aPixelRect != null)
        {
            Marshal.FreeCoTaskMem(pixelRectUmPtr);
        }

        return err;
    }

    /// <summary>
    /// Hands off to GM_Utility.GetLocationColor with the layer object itself, not its handle.
    /// </summary>
    public static GM_Error_t32 GetLocationColor(GM_Layer_t aLayer, double aXCoord, double aYCoord, out GM_Color_t aColor)
    {
        return GM_Utility.GetLocationColor(aLayer, aXCoord, aYCoord, out aColor);
    }

    /// <summary>
    /// Hands off to GM_Utility.GetLocationElevation in the same way.
    /// </summary>
    public static GM_Error_t32 GetLocationElevation(GM_Layer_t aLayer, double aXCoord, double aYCoord, out float aElev)
    {
        return GM_Utility.GetLocationElevation(aLayer, aXCoord, aYCoord, out aElev);
    }

    /// <summary>
    /// Static form of GetPixelBandValue. A null layer gives 0 and Error_InvalidParam.
    /// </summary>
    public static GM_Error_t32 GetPixelBandValue(GM_Layer_t aLayer, int aRow, int aCol, int aBand, out int aVal)
    {
        if(aLayer == null)
        {
            aVal = 0;
            return GM_Error_t32.Error_InvalidParam;
        }

        IntPtr valPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(aBand));

        GM_Error_t32 err = GM_DLLImports.GM_GetPixelBandValue(aLayer.Handle, aRow, aCol, aBand, valPtr);
        aVal = Marshal.ReadInt32(valPtr);
        Marshal.FreeCoTaskMem(valPtr);
        return err;
    }

    /// <summary>
    /// Static form of GetPixelElevation. A null layer gives 0 and Error_InvalidParam.
    /// </summary>
    public static GM_Error_t32 GetPixelElevation(GM_Layer_t aLayer, int aRow, int aCol, out float aElev)
    {
        if (aLayer == null)
        {
            aElev = 0;
            return GM_Error_t32.Error_InvalidParam;
        }

        IntPtr elevPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(float)));

        GM_Error_t32 err = GM_DLLImports.GM_GetPixelElevation(aLayer.Handle, aRow, aCol, elevPtr);

        aElev = (float)(Marshal.PtrToStructure(elevPtr, typeof(float)));
        Marshal.FreeCoTaskMem(elevPtr);
        return err;
    }

    /// <summary>
    /// Static form of GetPixelElevationRow. It adds a null-layer check, then follows the same
    /// width-sized float buffer steps as the instance method.
    /// </summary>
    public static GM_Error_t32 GetPixelElevationRow(GM_Layer_t aLayer, int aRow, out float[] aElevRow, float aInvalidVal)
    {
        if (aLayer == null)
        {
            aElevRow = null;
            return GM_Error_t32.Error_InvalidParam;
        }

        GM_LayerInfo_t layerInfo = aLayer.GetLayerInfo();

        if (!layerInfo.mHasRasterData)
        {
            aElevRow = null;
            return GM_Error_t32.Error_NotRasterLayer;
        }

        // Start memory allocation and grab the elevation values
        uint layerWidth = layerInfo.mPixelWidth;
        IntPtr elevRowPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(float)) * Convert.ToInt32(layerWidth));

        GM_Error_t32 err = GM_DLLImports.GM_GetPixelElevationRow(aLayer.Handle, aRow, elevRowPtr, aInvalidVal);

        aElevRow = new float[layerWidth];
        for (int i = 0; i < layerWidth; i++)
        {
            IntPtr entryPtr = GM_Constants.PointerAdd(elevRowPtr, i * Marshal.SizeOf(typeof(float)));
            aElevRow[i] = (float)(Marshal.PtrToStructure(entryPtr, typeof(float)));
        }

        Marshal.FreeCoTaskMem(elevRowPtr);

        return err;
    }

    /// <summary>
    /// Two nulls, or the same instance, compare equal. Otherwise Equals compares handles, so two
    /// separate wrappers of one native layer are equal. Two closed owning wrappers are equal too,
    /// since both handles are zero.
    /// </summary>
    public static bool operator ==(GM_Layer_t left, GM_Layer_t right)
    {
        // If both are null, or both are same instance, return true.
        if (object.ReferenceEquals(left, right))
        {
            return true;
        }

        // If one is null, but not both, return false.
        if (((object)left == null) || ((object)right == null))
        {
            return false;
        }

        return left.Equals(right);
    }

    public static bool operator !=(GM_Layer_t left, GM_Layer_t right)
    {
        return !(left == right);
    }

    /// <summary>
    /// Requires the exact type GM_Layer_t, so an instance of a derived class never equals a base
    /// wrapper even when the handles match.
    /// </summary>
    public override bool Equals(object obj)
    {
        if ((null != obj) && (obj.GetType() == typeof(GM_Layer_t)))
        {
            if (((GM_Layer_t)obj)._handle == _handle)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Hashes the native handle, as Equals compares it, so two wrappers of one layer hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        return _handle.GetHashCode();
    }

    /// <summary>
    /// Returns the default object text, which is the full type name. It does not include the
    /// handle.
    /// </summary>
    public override string ToString()
    {
        return base.ToString();
    }
}
}
