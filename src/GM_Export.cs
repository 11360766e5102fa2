using System;
using System.Runtime.InteropServices;
using GlobalMapper.Types;

namespace GlobalMapper
{
    /// <summary>
    /// Export wrapper class for Global Mapper SDK .NET Library
    /// </summary>
    public static class GM_Export
    {
        /// <summary>
        /// Releases the bitmap handle that Bitmap.GetHbitmap makes for ExportRasterFromBitmap.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr aObject);

        /// <summary>
        /// Exports the specified map layers to an elevation grid or geo-referenced altitude map
        /// </summary>
        /// <param name="aFilename">filename to export to</param>
        /// <param name="aFormat">format of the export</param>
        /// <param name="aLayerList">optional list of map layers to export</param>
        /// <param name="aWorldBounds">area to export in world coordinates</param>
        /// <param name="aPixelWidth">width in pixels of the exported raster</param>
        /// <param name="aPixelHeight">height in pixels of the exported raster</param>
        /// <param name="aFlags">export options flags (may affect export time significantly)</param>
        /// <param name="aElevUnits">desired elevation units for the export raster</param>
        /// <param name="aExtraFlags">extra export flags (undocumented, leave blank unless instructed to change this)</param>
        /// <returns>returns Error_None on success, error else</returns>
        public static GM_Error_t32 ExportElevationEx(string aFilename,
            GM_ElevationExportFormat_t32 aFormat,
            GM_LayerList_t aLayerList,
            GM_Rectangle_t aWorldBounds,
            int aPixelWidth, int aPixelHeight,
            GM_RasterExportFlags_t32 aFlags,
            GM_ElevUnits_t8 aElevUnits,
            string aExtraFlags = "")
        {
            // A zero pointer with a count of zero tells the native export to use every loaded
            // layer; these values stay as they are when no list is given.
            IntPtr layerListPointer = IntPtr.Zero;
            UInt32 layerListCount = 0;

            //marshal layer list to native array
            if (aLayerList != null)
            {
                // An empty list is rejected rather than sent as a zero count, because a zero count
                // would turn an empty selection into an export of all layers.
                if (aLayerList.Count == 0)
                    return GM_Error_t32.Error_InvalidParam;

                // The count is taken before the array is filled. Both must describe the same list,
                // since the native side reads exactly this many handles.
                layerListCount = Convert.ToUInt32(aLayerList.Count);

                //allocate pointers to each layer handle
                layerListPointer = Marshal.AllocCoTaskMem(IntPtr.Size * aLayerList.Count);
                // Each slot holds one pointer-sized handle. With three layers on a 64-bit process,
                // the block is 24 bytes and the slots sit at offsets 0, 8 and 16.
                for (int i = 0; i < aLayerList.Count; i++)
                {
                    IntPtr curPointer = GM_Constants.PointerAdd(layerListPointer, i * IntPtr.Size);
                    // Writes the handle itself into the slot, not a pointer to the layer object.
                    // The native side receives a plain array of handles.
                    Marshal.StructureToPtr(aLayerList[i].Handle, curPointer, false);
                }
            }

            IntPtr worldBoundsPointer = IntPtr.Zero;
            // A null rectangle is passed as a zero pointer, which leaves the export area up to the
            // native call.
            if (aWorldBounds != null)
            {
                // Converted to the unmanaged layout first, so that the memory block matches what
                // the native side expects to read.
                GM_Rectangle_um rect = aWorldBounds.ToUMRectangle();
                worldBoundsPointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(rect, worldBoundsPointer, false);
            }

            // Every native buffer must stay allocated until this call returns. Freeing any of them
            // earlier would leave the native side reading released memory.
            GM_Error_t32 res = GM_DLLImports.GM_ExportElevationEx(aFilename, aFormat, layerListPointer, layerListCount, worldBoundsPointer, aPixelWidth, aPixelHeight, aFlags, aElevUnits, aExtraFlags);

            // Frees only what was allocated above. The null checks here must mirror the allocation
            // branches, so that a never-allocated pointer is not passed in.
            if (aLayerList != null)
                Marshal.FreeCoTaskMem(layerListPointer);
            if (aWorldBounds != null)
                Marshal.FreeCoTaskMem(worldBoundsPointer);

            return res;
        }
        /// <summary>
        /// Exports the specified layer to an elevation grid or geo-referenced altitude map
        /// </summary>
        /// <param name="aFilename">name of file to export</param>
        /// <param name="aFormat">format of export</param>
        /// <param name="aLayer">layer to export</param>
        /// <param name="aWorldBounds">area to export in world coordinates</param>
        /// <param name="aPixelWidth">width of export in pixels</param>
        /// <param name="aPixelHeight">height of export in pixels</param>
        /// <param name="aFlags">export options flags (may affect export time significantly)</param>
        /// <param name="aElevUnits">desired elevation units for the export raster</param>
        /// <returns>returns Error_None on success, error else</returns>
        public static GM_Error_t32 ExportElevation(string aFilename,
            GM_ElevationExportFormat_t32 aFormat,
            GM_Layer_t aLayer,
            GM_Rectangle_t aWorldBounds,
            int aPixelWidth, int aPixelHeight,
            GM_RasterExportFlags_t32 aFlags,
            GM_ElevUnits_t8 aElevUnits)
        {

            // Single-layer form of the elevation export. It builds a one-element handle array so
            // it can share the list-based native entry point.
            IntPtr layerListPointer = IntPtr.Zero;
            UInt32 layerListCount = 0;

            //marshal layer list to native array
            if (aLayer != null)
            {
                // With no layer given, the count stays zero and the pointer stays zero, so every
                // loaded layer is exported.
                layerListCount = 1;
                layerListPointer = Marshal.AllocCoTaskMem(IntPtr.Size);
                // A single slot needs no offset arithmetic; the handle goes straight into the
                // start of the block.
                Marshal.WriteIntPtr(layerListPointer, aLayer.Handle);
            }

            IntPtr worldBoundsPointer = IntPtr.Zero;
            if (aWorldBounds != null)
            {
                GM_Rectangle_um rect = aWorldBounds.ToUMRectangle();
                worldBoundsPointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(rect, worldBoundsPointer, false);
            }

            // Goes through the Ex entry point with empty extra flags, which matches the default
            // that ExportElevationEx uses.
            GM_Error_t32 res = GM_DLLImports.GM_ExportElevationEx(aFilename, aFormat, layerListPointer, layerListCount, worldBoundsPointer, aPixelWidth, aPixelHeight, aFlags, aElevUnits, "");

            if (aLayer != null)
                Marshal.FreeCoTaskMem(layerListPointer);
            if (aWorldBounds != null)
                Marshal.FreeCoTaskMem(worldBoundsPointer);

            return res;
        }
        /// <summary>
        /// Exports the specified layer to a raster format
        /// </summary>
        /// <param name="aFilename">name of file to export</param>
        /// <param name="aFormat">format of export</param>
        /// <param name="aLayer">optional layer to export</param>
        /// <param name="aWorldBounds">area to export in world coordinates</param>
        /// <param name="aPixelWidth">width of export in pixels</param>
        /// <param name="aPixelHeight">height of export in pixels</param>
        /// <param name="aFlags">export options flags (may affect export time significantly)</param>
        /// <returns>returns Error_None on success, error else</returns>
        public static GM_Error_t32 ExportRaster(string aFilename,
            GM_RasterExportFormat_t32 aFormat,
            GM_Layer_t aLayer,
            GM_Rectangle_t aWorldBounds,
            int aPixelWidth, int aPixelHeight,
            GM_RasterExportFlags_t32 aFlags)
        {
            // Same one-layer marshalling as ExportElevation. A null layer means all loaded layers.
            IntPtr layerListPointer = IntPtr.Zero;
            UInt32 layerListCount = 0;

            //marshal layer list to native array
            if (aLayer != null)
            {
                layerListPointer = Marshal.AllocCoTaskMem(IntPtr.Size);
                layerListCount = 1;
                // Writes the handle value into the single pointer-sized slot.
                Marshal.StructureToPtr(aLayer.Handle, layerListPointer, false);
            }

            IntPtr worldBoundsPointer = IntPtr.Zero;
            if (aWorldBounds != null)
            {
                GM_Rectangle_um rect = aWorldBounds.ToUMRectangle();
                worldBoundsPointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(rect, worldBoundsPointer, false);
            }

            // Null extra flags are sent here, while ExportRasterEx forwards whatever string the
            // caller passes.
            GM_Error_t32 res = GM_DLLImports.GM_ExportRasterEx(aFilename, aFormat, layerListPointer, layerListCount, worldBoundsPointer, aPixelWidth, aPixelHeight, aFlags, null);

            if (aLayer != null)
                Marshal.FreeCoTaskMem(layerListPointer);
            if (aWorldBounds != null)
                Marshal.FreeCoTaskMem(worldBoundsPointer);
            
            return res;
        }

        /// <summary>
        /// Exports the specified layer to a raster format
        /// </summary>
        /// <param name="aFilename">filename to export to</param>
        /// <param name="aFormat">format of the raster export</param>
        /// <param name="aLayerList">optional list of map layers to export</param>
        /// <param name="aWorldBounds">area to export in world coordinates</param>
        /// <param name="aPixelWidth">width in pixels of the exported raster</param>
        /// <param name="aPixelHeight">height in pixels of the exported raster</param>
        /// <param name="aFlags">export options flags (may affect export time significantly)</param>
        /// <param name="aExtraFlags">extra export flags (undocumented, leave blank unless instructed to change this)</param>
        /// <returns>returns Error_None on success, error else</returns>
        public static GM_Error_t32 ExportRasterEx(string aFilename,
            GM_RasterExportFormat_t32 aFormat,
            GM_LayerList_t aLayerList,
            GM_Rectangle_t aWorldBounds,
            int aPixelWidth, int aPixelHeight,
            GM_RasterExportFlags_t32 aFlags,
            string aExtraFlags)
        {
            // List-based raster export. A null list selects all layers, and an empty list is an
            // error.
            IntPtr layerListPointer = IntPtr.Zero;
            UInt32 layerListCount = 0;

            //marshal layer list to native array
            if (aLayerList != null)
            {
                // The check runs before any allocation, so the early return has nothing to free.
                if (aLayerList.Count == 0)
                    return GM_Error_t32.Error_InvalidParam;

                //allocate pointers to each layer handle
                layerListPointer = Marshal.AllocCoTaskMem(IntPtr.Size * aLayerList.Count);

                // The count must equal the number of slots filled below.
                layerListCount = Convert.ToUInt32(aLayerList.Count);
                for (int i = 0; i < aLayerList.Count; i++)
                {
                    IntPtr curPointer = GM_Constants.PointerAdd(layerListPointer, i * IntPtr.Size);
                    Marshal.StructureToPtr(aLayerList[i].Handle, curPointer, false);

                }
            }

            IntPtr worldBoundsPointer = IntPtr.Zero;
            if (aWorldBounds != null)
            {
                GM_Rectangle_um rect = aWorldBounds.ToUMRectangle();
                worldBoundsPointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(rect, worldBoundsPointer, false);
            }

            // The extra flags string goes through unchanged.
            GM_Error_t32 res = GM_DLLImports.GM_ExportRasterEx(aFilename, aFormat, layerListPointer, layerListCount, worldBoundsPointer, aPixelWidth, aPixelHeight, aFlags, aExtraFlags);

            if (aLayerList != null)
                Marshal.FreeCoTaskMem(layerListPointer);
            if (aWorldBounds != null)
                Marshal.FreeCoTaskMem(worldBoundsPointer);

            return res;
        }

        /// <summary>
        /// Exports the specified bitmap to a geo-referenced raster file
        /// </summary>
        /// <param name="aFilename">name of file to export</param>
        /// <param name="aBitmap">bitmap graphic to export</param>
        /// <param name="aFormat">format of export</param>
        /// <param name="aWorldBounds">bounds the exported bitmap should be georeferenced to</param>
        /// <param name="aFlags">export options flags</param>
        /// <returns>returns Error_None on success, error else</returns>
        public static GM_Error_t32 ExportRasterFromBitmap(string aFilename, System.Drawing.Bitmap aBitmap, 
                GM_RasterExportFormat_t32 aFormat, GM_Rectangle_t aWorldBounds, GM_RasterExportFlags_t32 aFlags)
        {
            //marshal world bounds
            IntPtr worldBoundsPointer = IntPtr.Zero;
            // The world bounds here say where the bitmap should be georeferenced, not a crop of
            // map data.
            if (aWorldBounds != null)
            {
                GM_Rectangle_um rect = aWorldBounds.ToUMRectangle();
                worldBoundsPointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(rect, worldBoundsPointer, false);
            }

            //get HBITMAP and bitmap DC
            System.Drawing.Graphics graphBitmap = System.Drawing.Graphics.FromImage(aBitmap);
            // The bitmap's device context is held only around the native call. It must be released
            // before the Graphics object can draw again.
            IntPtr dcGraph = graphBitmap.GetHdc();
            // The native side receives both the bitmap handle and a device context for the same
            // image.
            IntPtr hBitmap = aBitmap.GetHbitmap();
            GM_Error_t32 res = GM_DLLImports.GM_ExportRasterFromBitmap(aFilename, hBitmap, dcGraph, aFormat, worldBoundsPointer, aFlags);
            // Released right after the call, before the rectangle memory is freed. The order of
            // these cleanups does not depend on each other.
            graphBitmap.ReleaseHdc(dcGraph);
            graphBitmap.Dispose();
            DeleteObject(hBitmap);
        
            //cleanup
            if (aWorldBounds != null)
                Marshal.FreeCoTaskMem(worldBoundsPointer);

            return res;
        }

        /// <summary>
        /// Exports the specified map layers to a Global Mapper Package (.gmp) file
        /// </summary>
        /// <param name="aFilename">filename to export to</param>
        /// <param name="aLayerList">optional list of map layers to include</param>
        /// <param name="aWorldBounds">area to clip exported data to</param>
        /// <param name="aSimpThreshold">line simplification tolerance in pixels</param>
        /// <param name="aFlags">exporting options</param>
        /// <returns>returns Error_None on success, error else</returns>
        public static GM_Error_t32 ExportPackage(string aFilename,
                GM_LayerList_t aLayerList,
                GM_Rectangle_t aWorldBounds,
                double aSimpThreshold,
                GM_PackageExportFlags_t32 aFlags)
        {

            // Package export. A null list includes every layer, and an empty list is rejected.
            IntPtr layerListPointer = IntPtr.Zero;
            UInt32 layerListCount = 0;

            //marshal layer list to native array
            if (aLayerList != null)
            {
                // Returns before anything is allocated, so no buffer needs freeing on this path.
                if (aLayerList.Count == 0)
                    return GM_Error_t32.Error_InvalidParam;

                //allocate pointers to each layer handle
                layerListPointer = Marshal.AllocCoTaskMem(IntPtr.Size * aLayerList.Count);

                layerListCount = Convert.ToUInt32(aLayerList.Count);
                for (int i = 0; i < aLayerList.Count; i++)
                {
                    IntPtr curPointer = GM_Constants.PointerAdd(layerListPointer, i * IntPtr.Size);
                    Marshal.StructureToPtr(aLayerList[i].Handle, curPointer, false);

                }
            }

            IntPtr worldBoundsPointer = IntPtr.Zero;
            if (aWorldBounds != null)
            {
                GM_Rectangle_um rect = aWorldBounds.ToUMRectangle();
                worldBoundsPointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(rect, worldBoundsPointer, false);
            }

            // The simplification threshold is passed in pixels, exactly as the caller supplies it.
            GM_Error_t32 res = GM_DLLImports.GM_ExportPackage(aFilename, layerListPointer, layerListCount, worldBoundsPointer, aSimpThreshold, aFlags);

            if (aLayerList != null)
                Marshal.FreeCoTaskMem(layerListPointer);
            if (aWorldBounds != null)
                Marshal.FreeCoTaskMem(worldBoundsPointer);

            return res;
        }

        /// <summary>
        /// Exports GeoPackage (GPKG) file
        /// </summary>
        /// <param name="aFilename">filename to export to</param>
        /// <param name="aLayerList">optional list of map layers to include</param>
        /// <param name="aLayerCount">number of layers on list</param>
        /// <param name="aWorldBounds">area to clip exported data to</param>
        /// <param name="aFlags">exporting options</param>
        /// <returns>returns Error_None on success, error else</returns>
        public static GM_Error_t32 ExportGeoPackage(string aFilename,
                GM_LayerList_t aLayerList,
                UInt16 aLayerCount,
                GM_Rectangle_t aWorldBounds,
                GM_ExportOptsGeoPackage_t aFlags)
        {

            // A null layer list includes every layer. The list's own Count decides how many
            // handles are sent.
            IntPtr layerListPointer = IntPtr.Zero;
            UInt32 layerListCount = 0;

            //marshal layer list to native array
            if (aLayerList != null)
            {
                // An empty list is rejected before any memory is allocated.
                if (aLayerList.Count == 0)
                    return GM_Error_t32.Error_InvalidParam;

                //allocate pointers to each layer handle
                layerListPointer = Marshal.AllocCoTaskMem(IntPtr.Size * aLayerList.Count);

                // This count, taken from the list, is the one handed to the native call.
                layerListCount = Convert.ToUInt32(aLayerList.Count);
                for (int i = 0; i < aLayerList.Count; i++)
                {
                    IntPtr curPointer = GM_Constants.PointerAdd(layerListPointer, i * IntPtr.Size);
                    Marshal.StructureToPtr(aLayerList[i].Handle, curPointer, false);

                }
            }

            IntPtr worldBoundsPointer = IntPtr.Zero;
            if (aWorldBounds != null)
            {
                GM_Rectangle_um rect = aWorldBounds.ToUMRectangle();
                worldBoundsPointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(rect, worldBoundsPointer, false);
            }

            IntPtr exportOptsPointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_ExportOptsGeoPackage_t)));
            Marshal.StructureToPtr(aFlags, exportOptsPointer, false);

            GM_Error_t32 res = GM_DLLImports.GM_ExportGeoPackage(aFilename, layerListPointer, layerListCount, worldBoundsPointer, exportOptsPointer);

            if (aLayerList != null)
                Marshal.FreeCoTaskMem(layerListPointer);
            if (aWorldBounds != null)
                Marshal.FreeCoTaskMem(worldBoundsPointer);
            Marshal.FreeCoTaskMem(exportOptsPointer);

            return res;
        }

        /// <summary>
        /// Exports the specified map layers to a Portable Document (or .pdf) file
        /// </summary>
        /// <param name="aFilename">filename to export to</param>
        /// <param name="aLayerList">optional list of map layers to export</param>
        /// <param name="aWorldBounds">area to export in world coordinates</param>
        /// <param name="aExportOpts">options regarding the PDF export</param>
        /// <returns>returns Error_None on success, error else</returns>
        public static GM_Error_t32 ExportPDF(string aFilename,
            GM_LayerList_t aLayerList,
            GM_Rectangle_t aWorldBounds,
            GM_ExportOptsPDF_t aExportOpts)
        {
            // PDF export follows the same pattern as the other list exports, plus an optional
            // options block.
            IntPtr layerListPointer = IntPtr.Zero;
            UInt32 layerListCount = 0;

            //marshal layer list to native array
            if (aLayerList != null)
            {
                // An empty list is rejected here, while a null list means all layers.
                if (aLayerList.Count == 0)
                    return GM_Error_t32.Error_InvalidParam;

                layerListCount = Convert.ToUInt32(aLayerList.Count);

                //allocate pointers to each layer handle
                layerListPointer = Marshal.AllocCoTaskMem(IntPtr.Size * aLayerList.Count);
                for (int i = 0; i < aLayerList.Count; i++)
                {
                    IntPtr curPointer = GM_Constants.PointerAdd(layerListPointer, i * IntPtr.Size);
                    Marshal.StructureToPtr(aLayerList[i].Handle, curPointer, false);
                }
            }

            IntPtr worldBoundsPointer = IntPtr.Zero;
            if (aWorldBounds != null)
            {
                GM_Rectangle_um rect = aWorldBounds.ToUMRectangle();
                worldBoundsPointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(rect, worldBoundsPointer, false);
            }

            IntPtr exportOptsPointer = IntPtr.Zero;
            // Null options are passed as a zero pointer, which leaves the options up to the native
            // side.
            if (aExportOpts != null)
            {
                // The managed options are first converted to the unmanaged layout that the native
                // call reads.
                GM_ExportOptsPDF_um umopts = aExportOpts.ToUMExportOpts();
                exportOptsPointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_ExportOptsPDF_um)));
                Marshal.StructureToPtr(umopts, exportOptsPointer, false);
            }

            // All three buffers must outlive this call.
            GM_Error_t32 res = GM_DLLImports.GM_ExportPDF(aFilename, layerListPointer, layerListCount, worldBoundsPointer, exportOptsPointer);

            if (aLayerList != null)
                Marshal.FreeCoTaskMem(layerListPointer);
            if (aWorldBounds != null)
                Marshal.FreeCoTaskMem(worldBoundsPointer);
            // This free is paired with the options allocation above and uses the same null
            // condition.
            if (aExportOpts != null)
                Marshal.FreeCoTaskMem(exportOptsPointer);

            return res;
        }

        /// <summary>
        /// Exports vector data from the specified list of layers (deprecated)
        /// </summary>
        /// <param name="aFilename">filename to export to</param>
        /// <param name="aFormat">format of vector export</param>
        /// <param name="aLayerList">optional list of map layers to export</param>
        /// <param name="aWorldBounds">area to extract</param>
        /// <param name="aFlags">options for the export</param>
        /// <param name="aFormatOptions">format specific options</param>
        /// <param name="aExtraFlags">any extra undocumented export flags</param>
        /// <param name="aReserved">for future use, leave null</param>
        /// <returns>returns Error_None on success or error else</returns>
        private static GM_Error_t32 GM_ExportVectorListWrap(string aFilename,
            GM_VectorExportFormat_t32 aFormat,
            GM_LayerList_t aLayerList,
            GM_Rectangle_t aWorldBounds,
            GM_VectorExportFlags_t32 aFlags,
            IntPtr aFormatOptions,
            string aExtraFlags,
            IntPtr aReserved)
        {
            // Shared worker for the list-based vector export. The caller owns the options pointer
            // and frees it.
            IntPtr layerListPointer = IntPtr.Zero;
            UInt32 layerListCount = 0;

            //marshal layer list to native array
            if (aLayerList != null)
            {
                // An empty list is an error, as in the other exports, and nothing has been
                // allocated yet at this point.
                if (aLayerList.Count == 0)
                    return GM_Error_t32.Error_InvalidParam;

                layerListCount = Convert.ToUInt32(aLayerList.Count);

                //allocate pointers to each layer handle
                layerListPointer = Marshal.AllocCoTaskMem(IntPtr.Size * aLayerList.Count);
                for (int i = 0; i < aLayerList.Count; i++)
                {
                    IntPtr curPointer = GM_Constants.PointerAdd(layerListPointer, i * IntPtr.Size);
                    Marshal.StructureToPtr(aLayerList[i].Handle, curPointer, false);
                }
            }

            IntPtr worldBoundsPointer = IntPtr.Zero;
            if (aWorldBounds != null)
            {
                GM_Rectangle_um rect = aWorldBounds.ToUMRectangle();
                worldBoundsPointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(rect, worldBoundsPointer, false);
            }

            // The format options pointer is passed through without copying, so the caller must
            // keep it allocated until this returns.
            GM_Error_t32 res = GM_DLLImports.GM_ExportVectorList(aFilename, aFormat, layerListPointer, layerListCount, worldBoundsPointer, aFlags, aFormatOptions, aExtraFlags, aReserved);

            if (aLayerList != null)
                Marshal.FreeCoTaskMem(layerListPointer);
            if (aWorldBounds != null)
                Marshal.FreeCoTaskMem(worldBoundsPointer);

            return res;
        }

        /// <summary>
        /// Exports vector data from the specified layer (deprecated)
        /// </summary>
        /// <param name="aFilename">filename to export to</param>
        /// <param name="aFormat">format of vector export</param>
        /// <param name="aLayer">optional layer to export</param>
        /// <param name="aWorldBounds">area to extract</param>
        /// <param name="aFlags">options for the export</param>
        /// <param name="aFormatOptions">format specific options</param>
        /// <param name="aExtraFlags">any extra undocumented export flags</param>
        /// <returns>returns Error_None on success or error else</returns>
        private static GM_Error_t32 GM_ExportVectorWrap(string aFilename,
            GM_VectorExportFormat_t32 aFormat,
            GM_Layer_t aLayer,
            GM_Rectangle_t aWorldBounds,
            GM_VectorExportFlags_t32 aFlags,
            IntPtr aFormatOptions,
            string aExtraFlags = "")
        {
            // Single-layer vector worker. A null layer sends a zero count and a zero pointer.
            IntPtr layerListPointer = IntPtr.Zero;
            UInt32 layerListCount = 0;

            //marshal layer list to native array
            if (aLayer != null)
            {
                // One handle, one slot.
                layerListCount = 1;
                layerListPointer = Marshal.AllocCoTaskMem(IntPtr.Size);
                Marshal.StructureToPtr(aLayer.Handle, layerListPointer, false);
            }

            IntPtr worldBoundsPointer = IntPtr.Zero;
            if (aWorldBounds != null)
            {
                GM_Rectangle_um rect = aWorldBounds.ToUMRectangle();
                worldBoundsPointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(rect, worldBoundsPointer, false);
            }

            // Uses the list entry point with a reserved value of zero.
            GM_Error_t32 res = GM_DLLImports.GM_ExportVectorList(aFilename, aFormat, layerListPointer, layerListCount, worldBoundsPointer, aFlags, aFormatOptions, aExtraFlags, IntPtr.Zero);

            if (aLayer != null)
                Marshal.FreeCoTaskMem(layerListPointer);
            if (aWorldBounds != null)
                Marshal.FreeCoTaskMem(worldBoundsPointer);

            return res;
        }

        /// <summary>
        /// Exports vector data from the specified layer (recommended)
        /// </summary>
        /// <param name="aFilename">filename to export to</param>
        /// <param name="aFormat">format of vector export</param>
        /// <param name="aLayer">optional layer to export</param>
        /// <param name="aWorldBounds">area to extract</param>
        /// <param name="aFlags">options for the export</param>
        /// <param name="aFormatOptions">format specific options, should be a GM_ExportOptsDXF_DWG_t, GM_ExportOptsSHP_t, 
        /// GM_ExportOptsKML_t, or GM_ExportOptsSimpleText_t </param>
        /// <param name="aExtraFlags">any extra undocumented export flags</param>
        /// <returns>returns Error_None on success or error else</returns>
        public static GM_Error_t32 ExportVector(string aFilename,
            GM_VectorExportFormat_t32 aFormat,
            GM_Layer_t aLayer,
            GM_Rectangle_t aWorldBounds,
            GM_VectorExportFlags_t32 aFlags,
            Object aFormatOptions,
            string aExtraFlags = "")
        {
            // The options object is marshalled only when its exact runtime type matches the
            // format. Any other pairing, including a subclass, returns Error_InvalidParam without
            // calling the native side.
            IntPtr optsPointer;

            //perform minimat error checks to ensure metheod is being called properly

            if (aFormatOptions == null)
                optsPointer = IntPtr.Zero;
            else if (aFormat == GM_VectorExportFormat_t32.Export_DXF &&
                aFormatOptions.GetType() == typeof(GM_ExportOptsDXF_DWG_t))
            {
                // The size comes from the runtime type, so the block matches whichever options
                // structure was accepted.
                optsPointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(aFormatOptions.GetType()));
                Marshal.StructureToPtr(aFormatOptions, optsPointer, false);
            }
            else if (aFormat == GM_VectorExportFormat_t32.Export_Shapefile &&
                aFormatOptions.GetType() == typeof(GM_ExportOptsSHP_t))
            {
                optsPointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(aFormatOptions.GetType()));
                Marshal.StructureToPtr(aFormatOptions, optsPointer, false);
            }
            else if (aFormat == GM_VectorExportFormat_t32.Export_KML &&
                aFormatOptions.GetType() == typeof(GM_ExportOptsKML_t))
            {
                optsPointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(aFormatOptions.GetType()));
                Marshal.StructureToPtr(aFormatOptions, optsPointer, false);
            }
            else if (aFormat == GM_VectorExportFormat_t32.Export_SimpleText &&
                aFormatOptions.GetType() == typeof(GM_ExportOptsSimpleText_t))
            {
                optsPointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(aFormatOptions.GetType()));
                Marshal.StructureToPtr(aFormatOptions, optsPointer, false);
            }
                
            else
                return GM_Error_t32.Error_InvalidParam;
        
            //release memory allocated by function
            GM_Error_t32 res = GM_ExportVectorWrap(aFilename, aFormat, aLayer, aWorldBounds, aFlags, optsPointer, aExtraFlags);
            // When no options were given, optsPointer is zero, and FreeCoTaskMem does nothing with
            // a zero pointer. This free must stay after the worker returns, because the worker
            // reads the block.
            Marshal.FreeCoTaskMem(optsPointer);

            return res;
        }

        /// <summary>
        /// Exports vector data from the specified list of layers
        /// </summary>
        /// <param name="aFilename">filename to export to</param>
        /// <param name="aFormat">format of vector export</param>
        /// <param name="aLayerList">optional list of map layers to export</param>
        /// <param name="aWorldBounds">area to extract</param>
        /// <param name="aFlags">options for the export</param>
        /// <param name="aFormatOptions">format specific options, should be a GM_ExportOptsDXF_DWG_t, GM_ExportOptsSHP_t, 
        /// GM_ExportOptsKML_t, or GM_ExportOptsSimpleText_t </param>
        /// <param name="aExtraFlags">any extra undocumented export flags</param>
        /// <param name="aReserved">for future use, leave null</param>
        /// <returns>returns Error_None on success or error else</returns>
        public static GM_Error_t32 ExportVectorList(string aFilename, 
            GM_VectorExportFormat_t32 aFormat,
            GM_LayerList_t aLayerList,
            GM_Rectangle_t aWorldBounds,
            GM_VectorExportFlags_t32 aFlags,
            Object aFormatOptions,
            string aExtraFlags,
            IntPtr aReserved)
        {
            // Same exact-type check as ExportVector. A mismatched or unsupported format with
            // options given returns Error_InvalidParam.
            IntPtr optsPointer;

            //perform minimat error checks to ensure metheod is being called properly
            if (aFormatOptions == null)
                optsPointer = IntPtr.Zero;
            else if (aFormat == GM_VectorExportFormat_t32.Export_DXF &&
                aFormatOptions.GetType() == typeof(GM_ExportOptsDXF_DWG_t))
            {
                // The size is taken from the runtime type of the accepted options object.
                optsPointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(aFormatOptions.GetType()));
                Marshal.StructureToPtr(aFormatOptions, optsPointer, false);
            }
            else if (aFormat == GM_VectorExportFormat_t32.Export_Shapefile &&
                aFormatOptions.GetType() == typeof(GM_ExportOptsSHP_t))
            {
                optsPointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(aFormatOptions.GetType()));
                Marshal.StructureToPtr(aFormatOptions, optsPointer, false);
            }
            else if (aFormat == GM_VectorExportFormat_t32.Export_KML &&
                aFormatOptions.GetType() == typeof(GM_ExportOptsKML_t))
            {
                optsPointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(aFormatOptions.GetType()));
                Marshal.StructureToPtr(aFormatOptions, optsPointer, false);
            }
            else if (aFormat == GM_VectorExportFormat_t32.Export_SimpleText &&
                aFormatOptions.GetType() == typeof(GM_ExportOptsSimpleText_t))
            {
                optsPointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(aFormatOptions.GetType()));
                Marshal.StructureToPtr(aFormatOptions, optsPointer, false);
            }

            else
                return GM_Error_t32.Error_InvalidParam;

            //release memory allocated by function
            GM_Error_t32 res = GM_ExportVectorListWrap(aFilename, aFormat, aLayerList, aWorldBounds, aFlags, optsPointer, aExtraFlags, IntPtr.Zero);
            // Freed only after the worker has returned. A zero pointer from null options is a
            // no-op here.
            Marshal.FreeCoTaskMem(optsPointer);

            return res;
        }

        /// <summary>
        /// Exports a web format
        /// </summary>
        /// <param name="aFilename">filename to export to</param>
        /// <param name="aWebFormat">web format type</param>
        /// <param name="aLayerList">optional list of map layers to include</param>
        /// <param name="aWorldBounds">area to clip exported data to</param>
        /// <param name="aExportOpts">export options, update with outputs for web viewer to use (hi-res path)</param>
        /// <param name="aExtraFlags">extra export flags (undocumented)</param>
        /// <returns>returns Error_None on success, error else</returns>
        public static GM_Error_t32 ExportWebFormat(string aFilename,
            GM_WebExportFormat_t32 aWebFormat,
            GM_LayerList_t aLayerList,
            GM_Rectangle_t aWorldBounds,
            GM_WebFormatExportOpts_t aExportOpts,
            string aExtraFlags)
        {
            // Web export. A null list means all layers, and an empty list is rejected.
            IntPtr layerListPointer = IntPtr.Zero;
            UInt32 layerListCount = 0;

            //marshal layer list to native array
            if (aLayerList != null)
            {
                if (aLayerList.Count == 0)
                    return GM_Error_t32.Error_InvalidParam;

                layerListCount = Convert.ToUInt32(aLayerList.Count);

                //allocate pointers to each layer handle
                layerListPointer = Marshal.AllocCoTaskMem(IntPtr.Size * aLayerList.Count);
                for (int i = 0; i < aLayerList.Count; i++)
                {
                    IntPtr curPointer = GM_Constants.PointerAdd(layerListPointer, i * IntPtr.Size);
                    Marshal.StructureToPtr(aLayerList[i].Handle, curPointer, false);
                }
            }

            IntPtr worldBoundsPointer = IntPtr.Zero;
            if (aWorldBounds != null)
            {
                GM_Rectangle_um rect = aWorldBounds.ToUMRectangle();
                worldBoundsPointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(rect, worldBoundsPointer, false);
            }

            // aExportOpts is dereferenced without a null check, so callers must always pass an
            // options object.
            GM_WebFormatExportOpts_um opts = aExportOpts.ToUMOpts();
            // The options are passed by reference so the native side can write outputs back into
            // the same structure.
            GM_Error_t32 res = GM_DLLImports.GM_ExportWebFormat(aFilename, aWebFormat, layerListPointer, layerListCount, worldBoundsPointer, ref opts, aExtraFlags);

            //get outputs - hi-res path so that web viewer can locate output for HTML and KML exports
            aExportOpts.GetOutputs(opts);

            // Only the layer and bounds buffers are freed here; the options live in a local
            // structure and need no freeing.
            if (aLayerList != null)
                Marshal.FreeCoTaskMem(layerListPointer);
            if (aWorldBounds != null)
                Marshal.FreeCoTaskMem(worldBoundsPointer);

            return res;
        }

        /// <summary>
        /// Sets the export areas to be used for any multiple area map export types. When
        /// this is set it overrides the world bounds specified for any export type
        /// </summary>
        /// <param name="aAreaList">list of areas to use as crop areas</param>
        /// <param name="aAreaProj">projection of all the areas</param>
        /// <returns>returns Error_None on success, error else</returns>
        public static GM_Error_t32 SetExportCropAreas(GM_AreaFeature_t[] aAreaList,
            GM_Projection_t aAreaProj)
        {
            // When crop areas are set, they override the world bounds of later exports. A null
            // list sends a zero pointer and a zero count.
            IntPtr areaListPointer = IntPtr.Zero;
            UInt32 areaListCount = 0;

            //marshal area list to native array
            if (aAreaList != null)
            {
                // An empty array is rejected before any allocation.
                if (aAreaList.Length == 0)
                    return GM_Error_t32.Error_InvalidParam;

                // The count must match the number of structures written below.
                areaListCount = Convert.ToUInt32(aAreaList.Length);

                //allocate native array of areas
                areaListPointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_AreaFeature_um)) * aAreaList.Length);
                for (int i = 0; i < aAreaList.Length; i++)
                {
                    // Element i starts at i times the structure size. For example, with a 40-byte
                    // structure, element 2 starts at byte 80.
                    IntPtr curPointer = GM_Constants.PointerAdd(areaListPointer, i * Marshal.SizeOf(typeof(GM_AreaFeature_um)));
                    // Each area is converted to its unmanaged form before it is copied in.
                    Marshal.StructureToPtr(aAreaList[i].ToUMArea(), curPointer, false);
                }
            }

            // A null projection is sent as a zero pointer.
            IntPtr projPointer = IntPtr.Zero;
            if (aAreaProj != null)
            {
                GM_Projection_um proj = aAreaProj.ToUMProj();
                projPointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Projection_um)));
                Marshal.StructureToPtr(proj, projPointer, false);
            }

            // Both buffers are freed right after this call, so the native side must copy what it
            // needs while the call runs.
            GM_Error_t32 res = GM_DLLImports.GM_SetExportCropAreas(areaListPointer, areaListCount, projPointer);

            if (aAreaList != null)
                Marshal.FreeCoTaskMem(areaListPointer);
            if (aAreaProj != null)
                Marshal.FreeCoTaskMem(projPointer);

            return res;
        }

        /// <summary>
        /// Exports a map layout piece
        /// </summary>
        /// <param name="aFilename">filename to export to</param>
        /// <param name="aPiece">map layout piece to export</param>
        /// <param name="aWorldBounds">area to export in world coordinates</param>
        /// <param name="aPixelWidth">width in pixels of the exported raster (ignored if vector)</param>
        /// <param name="aPixelHeight">height in pixels of the exported raster (ignored if vector)</param>
        /// <param name="aReserved">for future use, leave null</param>
        /// <returns>Error_None on success, error else</returns>
        public static GM_Error_t32 ExportMapLayoutComponent(string aFilename, GM_MapLayoutPiece_t8 aPiece,
            GM_Rectangle_t aWorldBounds, int aPixelWidth, int aPixelHeight,
            Object aReserved)
        {
            // Only the bounds are marshalled. The pixel size is passed by value, and the reserved
            // argument is always sent as zero.
            IntPtr worldBoundsPointer = IntPtr.Zero;
            if (aWorldBounds != null)
            {
                GM_Rectangle_um rect = aWorldBounds.ToUMRectangle();
                worldBoundsPointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(rect, worldBoundsPointer, false);
            }

            // The caller's aReserved is not forwarded; IntPtr.Zero is sent in its place.
            GM_Error_t32 res = GM_DLLImports.GM_ExportMapLayoutComponent(aFilename, aPiece, worldBoundsPointer, aPixelWidth, aPixelHeight, IntPtr.Zero);

            if (aWorldBounds != null)
                Marshal.FreeCoTaskMem(worldBoundsPointer);

            return res;
        }
    }
}
