using System;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using GlobalMapper.Types;

namespace GlobalMapper.Lidar
{
    /// <summary>
    /// This class supports exporting LiDAR features to a layer for display.
    /// </summary>
    public class GM_LidarExtract_t
    {
        /// <summary>
        /// Extracts features (contour lines,cross sections,profiles) from a lidar input or reference layers.
        /// </summary>
        /// <param name="aLayerList">A layer list containing LiDAR layers. 
        ///  When the command is complete, all output layer handles will be set in GM_LidarExtractOutput_t.</param>
        /// <param name="aExtractOpts">Specifies where to read the input layers from, as well as where to write the output.</param>
        /// <param name="aOutput">A struct containing the output parameters of the LiDAR feature extraction.</param>
        /// <param name="aReserved">Not used, must be set to NULL.</param>
        /// <returns>GM_Error_t32 (if not Error_None then an error occurred).</returns>
        public static GM_Error_t32 LidarExtractFeatures(GM_LayerList_t aLayerList,
                                                        GM_LidarExtractSetup_t aExtractOpts,
                                                        GM_LidarExtractOutput_t aOutput,
                                                        IntPtr aReserved = default (IntPtr))
        {
            // A null layer list is passed to the native call as a null pointer with a count of
            // zero, so the list may be omitted.
            IntPtr layerListIntPtr = IntPtr.Zero;
            UInt32 layerListCount = 0;
            if (aLayerList != null) {
                layerListCount = (UInt32)aLayerList.Count;
                // The native side takes an array of layer handles, one pointer-sized slot per
                // layer, so a list of 3 layers needs 3 * IntPtr.Size bytes (24 on a 64-bit
                // process).
                layerListIntPtr = Marshal.AllocCoTaskMem(IntPtr.Size * aLayerList.Count);
                for (int i=0;i<aLayerList.Count;++i) {
                    IntPtr curIntPtr = GM_Constants.PointerAdd(layerListIntPtr,i*IntPtr.Size);
                    // Each handle is written into its own slot at offset i * IntPtr.Size, which
                    // keeps the array in the same order as aLayerList.
                    Marshal.StructureToPtr(aLayerList[i].Handle,curIntPtr,false);
                }
            }
            // At least one feature type must be requested; this check runs after the handle array
            // is filled, so that array is freed before the method returns early here.
            if (aExtractOpts.mTypes == GM_LidarExtractType_t32.LidarExtract_None) {
                Marshal.FreeCoTaskMem(layerListIntPtr);
                return GM_Error_t32.Error_InvalidParam;
            }
            // The native side hands back one layer handle per GM_LidarExtractLayer_t32 slot; the
            // layers made are added to the caller's list.
            IntPtr[] outputLayers = new IntPtr[(int)GM_LidarExtractLayer_t32.LidarExtract_NumLayers];
            GM_Error_t32 retVal = GM_DLLImports.GM_LidarExtractFeatures(layerListIntPtr,layerListCount,ref aExtractOpts,outputLayers,IntPtr.Zero);
            Marshal.FreeCoTaskMem(layerListIntPtr);
            aOutput.AddLayers(outputLayers);
            return retVal;
        }

        /// <summary>
        /// Extracts features (contour lines,cross sections,profiles) from a lidar input or reference layers.
        /// </summary>
        /// <param name="aLidarQuery">A Lidar query containing the points</param>
        /// <param name="aExtractOpts">Specifies where to read the input layers from, as well as where to write the output.</param>
        /// <param name="aOutput">A struct containing the output parameters of the LiDAR feature extraction.</param>
        /// <param name="aReserved">Not used, must be set to NULL.</param>
        /// <returns>GM_Error_t32 (if not Error_None then an error occurred).</returns>
        public static GM_Error_t32 LidarExtractFeaturesFromQuery(GM_LidarQuery_t aLidarQuery,
                                                        GM_LidarExtractSetup_t aExtractOpts,
                                                        GM_LidarExtractOutput_t aOutput,
                                                        IntPtr aReserved = default (IntPtr))
        {
            // The feature type check runs first, so an empty type mask is reported as an invalid
            // parameter even when the query is null.
            if (aExtractOpts.mTypes == GM_LidarExtractType_t32.LidarExtract_None) {
                return GM_Error_t32.Error_InvalidParam;
            }
            if (aLidarQuery == null) {
                return GM_Error_t32.Error_InvalidParam;
            }

            // The query handle is handed over as a one-element pointer array, the same form the
            // layer list variant uses.
            IntPtr queryIntPtr = Marshal.AllocCoTaskMem(IntPtr.Size);
            Marshal.StructureToPtr(aLidarQuery.Handle,queryIntPtr,false);

            IntPtr[] outputLayers = new IntPtr[(int)GM_LidarExtractLayer_t32.LidarExtract_NumLayers];
            GM_Error_t32 retVal = GM_DLLImports.GM_LidarExtractFeaturesFromQuery(queryIntPtr,ref aExtractOpts,outputLayers,IntPtr.Zero);
            Marshal.FreeCoTaskMem(queryIntPtr);
            aOutput.AddLayers(outputLayers);
            return retVal;
        }

    }
}
