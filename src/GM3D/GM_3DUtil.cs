/*
 * Bridges the native 3D view window to managed code. Camera, window and save calls forward
 * straight to GM_DLLImports. Set3DView copies layer handles and optional rectangles into CoTaskMem
 * blocks, calls the native function, then frees each block it allocated. The view-change callback
 * lives in a static field shared by every caller, and the native side gets a fixed trampoline that
 * rebuilds a GM_Rectangle_t before calling it, so registering a new callback replaces the old one.
 */
using System;
using System.Runtime.InteropServices;
using GlobalMapper.Types;

namespace GlobalMapper.GM3D
{
    public static class GM_3DUtil
    {
        /// <summary>
        /// The managed callback the trampoline forwards to; each Set3DChangeViewCallback call
        /// overwrites it, including with null.
        /// </summary>
        private static GM_Change3DViewCallbackFunc s3DChangeViewCallbackFunc = null;
        /// <summary>
        /// The one trampoline handed to the native side, kept here so that it lives while it is
        /// registered.
        /// </summary>
        private static readonly UM_3DChangeViewCallbackFunc sUm3DChangeViewCallbackFunc = Um3DChangeViewCallbackFunc;
        private static void Um3DChangeViewCallbackFunc(ref GM_Rectangle_um aNewViewBounds, IntPtr aUserData)
        {
            // Converts the unmanaged rectangle into the managed GM_Rectangle_t that the caller's
            // delegate takes.
            GM_Rectangle_t newViewBounds = new GM_Rectangle_t(aNewViewBounds);
            s3DChangeViewCallbackFunc(newViewBounds, aUserData);
        }

        public static GM_Error_t32 Close3DViewWindow()
        {
            return GM_DLLImports.GM_3DCloseViewWindow();
        }

        public static GM_Error_t32 Get3DCameraPosition(out double aX, out double aY, out float aElev, out double aHeading, out double aPitch, out double aBank)
        {
            return GM_DLLImports.GM_3DGetCameraPosition(out aX, out aY, out aElev, out aHeading, out aPitch, out aBank);
        }

        public static bool Is3DWindowOpen()
        {
            return Convert.ToBoolean(GM_DLLImports.GM_3DIsWindowOpen());
        }

        public static GM_Error_t32 Position3DCamera(double aX, double aY, float aElev, double aHeading, double aPitch, double aBank)
        {
            return GM_DLLImports.GM_3DPositionCamera(aX, aY, aElev, aHeading, aPitch, aBank);
        }

        public static GM_Error_t32 Save3DViewToFile(string aFilename, GM_RasterExportFormat_t32 aFormat, int aPixWidth, int aPixHeight)
        {
            return GM_DLLImports.GM_3DSaveViewToFile(aFilename, aFormat, aPixWidth, aPixHeight);
        }

        /// <summary>
        /// The delegate is stored before registration so it is in place when the native side calls
        /// the trampoline; a null aCallbackFunc stores null and passes a null delegate to native
        /// code.
        /// </summary>
        public static void Set3DChangeViewCallback(GM_Change3DViewCallbackFunc aCallbackFunc, IntPtr aUserData)
        {
            s3DChangeViewCallbackFunc = aCallbackFunc;
            UM_3DChangeViewCallbackFunc wrappedFunc = null;
            if (aCallbackFunc != null)
            {
                wrappedFunc = sUm3DChangeViewCallbackFunc;
            }
            GM_DLLImports.GM_3DSetChangeViewCallback(wrappedFunc, aUserData);
        }

        public static GM_Error_t32 Set3DView(GM_LayerList_t aLayerList, GM_DrawFlags_t32 aDrawFlags, GM_Rectangle_t aWorldBounds, GM_PixelRect_t aPixelRect, uint aReserved)
        {
            IntPtr ptrLayerList = IntPtr.Zero;
            UInt32 numLayers = 0;
            if (aLayerList != null)
            {
                numLayers = Convert.ToUInt32(aLayerList.Count);
                // One pointer-sized slot per layer: three layers in a 64-bit process take 24
                // bytes, with layer i's Handle written at offset 8 * i.
                ptrLayerList = Marshal.AllocCoTaskMem(IntPtr.Size * aLayerList.Count);

                for (int i = 0; i < aLayerList.Count; i++)
                {
                    IntPtr curLayer = GM_Constants.PointerAdd(
                                      ptrLayerList, 
                                      IntPtr.Size * i);
                    Marshal.StructureToPtr(aLayerList[i].Handle, curLayer, false);
                }
            }
            // A null bounds or pixel rect stays IntPtr.Zero and reaches the native call as a null
            // pointer.
            IntPtr ptrWorldBounds = IntPtr.Zero;
            IntPtr ptrPixelRect = IntPtr.Zero;
            if (aWorldBounds != null)
            {
                GM_Rectangle_um tempWorldBounds = aWorldBounds.ToUMRectangle();
                ptrWorldBounds = Marshal.AllocCoTaskMem(
                                 Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(tempWorldBounds, ptrWorldBounds, false);
            }
            if (aPixelRect != null)
            {
                GM_PixelRect_um tempPixelRect = aPixelRect.ToUMPixelRect();
                ptrPixelRect = Marshal.AllocCoTaskMem(
                               Marshal.SizeOf(typeof(GM_PixelRect_um)));
                Marshal.StructureToPtr(tempPixelRect, ptrPixelRect, false);
            }
            GM_Error_t32 result = GM_DLLImports.GM_3DSetView(ptrLayerList, numLayers, aDrawFlags, ptrWorldBounds, ptrPixelRect, aReserved);
            // The frees repeat the allocation's null checks, so only allocated blocks are freed; a
            // null layer list passes IntPtr.Zero with numLayers 0.
            if (aLayerList != null)
            {
                Marshal.FreeCoTaskMem(ptrLayerList);
            }
            if (aWorldBounds != null)
            {
                Marshal.FreeCoTaskMem(ptrWorldBounds);
            }
            if (aPixelRect != null)
            {
                Marshal.FreeCoTaskMem(ptrPixelRect);
            }
            return result;
        }

    }
}
