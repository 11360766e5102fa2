using GlobalMapper.Types;
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Runtime.InteropServices;

namespace GlobalMapper
{
    /// <summary>
    /// The class that exposes the wrapper for the map vector feature finding methods in Global Mapper
    /// </summary>
    public static class GM_FindFeatures
    {
        #region Find Features Around Mouse or Pixel Click Routines

        /// <summary>
        /// Finds all features within a pixel distance of the aPixelSearchPt, in the order of nearness to aPixelSearchPt. Only queries the passed layers in aLayerList to allow for searching selected layers only
        /// </summary>
        /// <param name="aLayerList">List of layers at the search coordinates</param>
        /// <param name="aMaxFeatures">Max number of features to find</param>
        /// <returns>GM_Error_t32, GM_FoundFeatureCollection_t, out param </returns>
        public static GM_Error_t32 FindNearestFeatures(GM_Point_t aPixelSearchPt, GM_LayerList_t aLayerList, GM_FindFlags_t32 aFindFlags, GM_Rectangle_t aWorldBounds, GM_PixelRect_t aPixelRect, out GM_FoundFeatureCollection_t aNearestFeatures, uint aMaxFeatures, uint aMaxDistPixels)
        {
            //Create marshalling structures
            GM_Error_t32 error = GM_Error_t32.Error_None;
            IntPtr layerListPtr = IntPtr.Zero;
            IntPtr BoundsPtr = IntPtr.Zero;
            IntPtr PixelPtr = IntPtr.Zero;

            //Create unmanaged container for found features
            IntPtr FoundPtr = Marshal.AllocCoTaskMem(Convert.ToInt32(aMaxFeatures) * Marshal.SizeOf(typeof(GM_FoundFeature_um)));
            try
            {

                //Create default uints and assign if they are in the parameters
                uint numLayers = 0;
                // Left unassigned here because the native call always sets it through its out
                // parameter before it is read.
                uint numFound;
                if (aLayerList != null)
                {
                    //We create an unmanaged block that has an array of layer pointers with size numLayers
                    layerListPtr = Marshal.AllocCoTaskMem(IntPtr.Size * aLayerList.Count);

                    //Allocates a managed block that is the size of GM_LayerHandle_t (IntPtr)
                    //and Creates a structure from the unmanaged memory block

                    //We allocate an unmanaged block of the size of a pointer that houses the layer pointer
                    for (int i = 0; i < aLayerList.Count; i++)
                    {
                        //Sets the pointer location and instantiates it in unmanaged code
                        IntPtr target = GM_Constants.PointerAdd(layerListPtr, i * IntPtr.Size);
                        // Each layer handle is written into its own pointer-sized slot; for
                        // example with three layers on a 64-bit process the slots sit at offsets
                        // 0, 8 and 16.
                        Marshal.StructureToPtr(aLayerList[i].Handle, target, false);
                    }
                    // The count passed to the engine must match the number of slots written, or
                    // the engine would read past the block.
                    numLayers = Convert.ToUInt32(aLayerList.Count);
                }

                //Assign variables in (GM_Rectangle_t aWorldBounds, GM_PixelRect_t aPixelRect) if they are not null
                if (aWorldBounds != null)
                {
                    //Create the unmanaged structure from the data in the RectangleManaged
                    GM_Rectangle_um umRectangle = aWorldBounds.ToUMRectangle();
                    // The rectangle is copied into native memory so the engine receives a pointer,
                    // and a missing rectangle is passed as a null pointer.
                    BoundsPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
                    Marshal.StructureToPtr(umRectangle, BoundsPtr, false);
                }
                if (aPixelRect != null)
                {
                    GM_PixelRect_um umPixelRect = aPixelRect.ToUMPixelRect();
                    PixelPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_PixelRect_um)));
                    Marshal.StructureToPtr(umPixelRect, PixelPtr, false);
                }

                //Call the unmanaged code
                error = GM_DLLImports.GM_FindNearestFeatures(ref aPixelSearchPt, layerListPtr, numLayers, aFindFlags, BoundsPtr, PixelPtr, FoundPtr, aMaxFeatures, out numFound, aMaxDistPixels);

                //Return error and null if unsuccessful or if they didn't result in any features being found
                if (error != GM_Error_t32.Error_None || numFound == 0)
                {
                    aNearestFeatures = null;
                    return error;
                }

                //Create a managed class from the unmanaged memory and return it
                aNearestFeatures = new GM_FoundFeatureCollection_t(FoundPtr, numFound);
                return error;
            }
            finally
            {
                //We need to free the layerListPtr that we allocated
                if (aLayerList != null)
                {
                    // Each free is guarded by the same null test that guarded its allocation; a
                    // pointer whose input was null stays IntPtr.Zero and is passed to the engine
                    // as "not given".
                    Marshal.FreeCoTaskMem(layerListPtr);
                }
                if (aWorldBounds != null)
                {
                    Marshal.FreeCoTaskMem(BoundsPtr);
                }
                if (aPixelRect != null)
                {
                    Marshal.FreeCoTaskMem(PixelPtr);
                }

                //Free the found feature because we will no longer need it
                Marshal.FreeCoTaskMem(FoundPtr);
            }
        }

        /// <summary>
        /// Finds the nearest address
        /// </summary>
        /// <param name="aLayerList">List of layers at the search coordinates</param>
        /// <param name="aMaxAddressLen">the size of the buffer</param>
        /// <returns>GM_Error_t32, string (buffer containing address), out param </returns>
        public static GM_Error_t32 FindNearestAddress(GM_Point_t aSearchPt, GM_LayerList_t aLayerList, out string aAddressStr, uint aMaxAddressLen, Double aMaxDistMeters, object aReserved)
        {
            //Create marshalling structures
            IntPtr layerListPtr = IntPtr.Zero;

            //Create and assign defaults
            uint numLayers = 0;

            //Create unmanaged container
            if (aLayerList != null)
            {
                //We create an unmanaged block that has an array of layer pointers with size numLayers
                layerListPtr = Marshal.AllocCoTaskMem(IntPtr.Size * aLayerList.Count);

                //Allocates a managed block that is the size of GM_LayerHandle_t (IntPtr)
                //and Creates a structure from the unmanaged memory block

                //We allocate an unmanaged block of the size of a pointer that houses the layer pointer
                for (int i = 0; i < aLayerList.Count; i++)
                {
                    //Sets the pointer location and instantiates it in unmanaged code
                    IntPtr target = GM_Constants.PointerAdd(layerListPtr, i * IntPtr.Size);
                    Marshal.StructureToPtr(aLayerList[i].Handle, target, false);
                }
                numLayers = Convert.ToUInt32(aLayerList.Count);
            }

            // The buffer capacity and the length passed to the engine both come from
            // aMaxAddressLen, so the engine's writes stay within what was allocated.
            StringBuilder addressBuffer = new StringBuilder((int)aMaxAddressLen);
            // The reserved object is not forwarded; the engine always receives a null pointer for
            // it.
            GM_Error_t32 error = GM_DLLImports.GM_FindNearestAddress(ref aSearchPt, layerListPtr, numLayers, addressBuffer, aMaxAddressLen, aMaxDistMeters, IntPtr.Zero);
            // Whatever the engine wrote is copied into the managed string before the layer block
            // is freed, including when the call reports an error.
            aAddressStr = addressBuffer.ToString();
            //We need to free the layerListPtr that we allocated
            Marshal.FreeCoTaskMem(layerListPtr);

            return error;
        }

        /// <summary>
        /// Finds all features I normally think of it as being similar ton the multiple-feature list that pops up when you click on
        /// multiple KML or overlapping default feature layers such as overlapping placenames. Uses smart search parameters to ensure you
        /// find only the feature you're looking for instead of an area surrounding it
        /// </summary>
        /// <param name="aLayerList">List of layers at the search coordinates</param>
        /// <param name="aAreaToSearch">Area that you want to search, ignored if the search mode is GM_SEARCH_CUR_VIEW or GM_SEARCH_ALL_FEATURES</param>
        /// <returns>GM_Error_t32, GM_FoundFeatureResults_t, out param </returns>
        public static GM_Error_t32 FindFeaturesInArea(GM_LayerList_t aLayerList, GM_FindFlags_t32 aFindFlags, GM_AreaFeature_t aAreaToSearch, GM_Projection_t aAreaProj, out GM_FoundFeatureResults_t aResults, object aReserved)
        {
            //Create marshalling structures
            uint numLayers = 0;

            IntPtr LayerPtr = IntPtr.Zero;

            //Create unmanaged container for layer list
            if (aLayerList != null)
            {
                //We create an unmanaged block that has an array of layer pointers with size numLayers
                LayerPtr = Marshal.AllocCoTaskMem(IntPtr.Size * aLayerList.Count);

                //Allocates a managed block that is the size of GM_LayerHandle_t (IntPtr)
                //and Creates a structure from the unmanaged memory block

                //We allocate an unmanaged block of the size of a pointer that houses the layer pointer
                for (int i = 0; i < aLayerList.Count; i++)
                {
                    //Sets the pointer location and instantiates it in unmanaged code
                    IntPtr target = GM_Constants.PointerAdd(LayerPtr, i * IntPtr.Size);
                    Marshal.StructureToPtr(aLayerList[i].Handle, target, false);
                }
                numLayers = Convert.ToUInt32(aLayerList.Count);
            }

            // Both the area and its projection are required; the layer block has already been
            // allocated, so it is freed on this early return too.
            if (aAreaToSearch == null || aAreaProj == null)
            {
                if (aLayerList != null)
                {
                    Marshal.FreeCoTaskMem(LayerPtr);
                }
                aResults = null;
                return GM_Error_t32.Error_InvalidParam;
            }
            else
            {
                GM_AreaFeature_um umArea = aAreaToSearch.ToUMArea();
                // The area and projection are converted into native structures and passed by
                // reference for the duration of the call only.
                GM_Projection_um umProj = aAreaProj.ToUMProj();

                //Call the unmanaged code
                GM_FoundFeatureResults_um umResults;
                GM_Error_t32 error = GM_DLLImports.GM_FindFeaturesInArea(LayerPtr, numLayers, aFindFlags, ref umArea, ref umProj, out umResults, IntPtr.Zero);
                // Results are wrapped whatever error code the engine returns, so the caller always
                // gets a non-null results object on this path.
                aResults = new GM_FoundFeatureResults_t(umResults);



                // The layer block is freed only after the native call has returned, since the
                // engine reads the handles through LayerPtr during the call.
                if (aLayerList != null)
                {
                    Marshal.FreeCoTaskMem(LayerPtr);
                }
                return error;
            }
        }




        #endregion
    }
}
