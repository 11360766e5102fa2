using GlobalMapper.Types;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

// This module exposes what would normally be the Global Mapper SDK utility functions

namespace GlobalMapper
{
    /// <summary>
    /// Static wrapper over the SDK utility entry points. Most methods copy managed inputs into
    /// CoTaskMem blocks, call the native function, then free those blocks. Native results are
    /// copied back into managed types before the blocks are released.
    /// </summary>
    public static class GM_Utility
    {
        public const int MAX_NON_REGISTERED_VECTOR_IDX = 5;

        /// <summary>
        /// The managed callback the caller registered. The native side never sees it directly; it
        /// calls UmChildLayerOpCallbackFunc, which forwards here.
        /// </summary>
        private static Types.GM_ChildLayerOpCallbackFunc sChildLayerOpCallbackFunc;
        /// <summary>
        /// Caller data handed back to the managed callback in place of the native user-data
        /// pointer. Native code only ever receives IntPtr.Zero for it.
        /// </summary>
        private static object sChildLayerCallbackUserData;
        /// <summary>
        /// Holds the delegate given to native code. A static reference keeps the garbage collector
        /// from collecting it while the SDK may still call through its function pointer.
        /// </summary>
        private static UM_ChildLayerOpCallbackFunc sUmChildLayerOpCallbackFunc;

        /// <summary>
        /// Builds a managed layer list from a native array of aLayerCount layer handles. A zero
        /// pointer gives an empty list sized for aLayerCount rather than an error.
        /// </summary>
        internal static Types.GM_LayerList_t _PtrToLayerList(IntPtr aLayerListPtr, UInt32 aLayerCount)
        {
            // The capacity comes from aLayerCount. Convert.ToInt32 throws OverflowException if the
            // count exceeds Int32.MaxValue.
            GM_LayerList_t layerList = new GM_LayerList_t(Convert.ToInt32(aLayerCount));
            if (aLayerListPtr != IntPtr.Zero)
            {
                // Each entry is one pointer wide, so entry i sits at offset i * IntPtr.Size. For
                // example, entry 3 is at byte 24 in a 64-bit process and byte 12 in a 32-bit one.
                for (int i = 0; i < aLayerCount; i++)
                {
                    // Each wrapper is created with true, whereas the callback wrappers below pass
                    // false. The flag marks layers returned from these calls differently from the
                    // transient ones seen in callbacks.
                    layerList.Add(new GM_Layer_t(Marshal.ReadIntPtr(aLayerListPtr, i * IntPtr.Size), true));
                }
            }
            return layerList;
        }
        /// <summary>
        /// Packs layer handles into a newly allocated native pointer array and reports its count. A
        /// null list gives IntPtr.Zero and a count of 0. A non-null list allocates a block that the
        /// caller must release with FreeCoTaskMem.
        /// </summary>
        internal static IntPtr _LayerListToPtr(Types.GM_LayerList_t aLayerList, out UInt32 aLayerCount)
        {
            IntPtr layerListPtr = IntPtr.Zero;
            aLayerCount = 0;
            if (aLayerList != null)
            {
                aLayerCount = Convert.ToUInt32(aLayerList.Count);
                // An empty non-null list still goes through AllocCoTaskMem with size 0, so the
                // result may be a non-zero pointer with a count of 0.
                layerListPtr = Marshal.AllocCoTaskMem(IntPtr.Size * aLayerList.Count);
                for (int i=0;i < aLayerList.Count; i++)
                {
                    IntPtr Dest = Types.GM_Constants.PointerAdd(layerListPtr, IntPtr.Size * i);
                    // This writes the handle value itself into slot i, making the block an array
                    // of raw layer handles.
                    Marshal.StructureToPtr(aLayerList[i].Handle, Dest, false);
                }
            }

            return layerListPtr;
        }

        /// <summary>
        /// Trampoline the SDK calls. It wraps the raw child and parent handles and forwards them to
        /// the registered managed callback with the stored user data, dropping aUserData and
        /// aReserved.
        /// </summary>
        private static void UmChildLayerOpCallbackFunc(
            System.IntPtr aChildLayer,
            GM_ChildLayerOp_t8 aChildLayerOp,
            System.IntPtr aParentLayer,
            System.IntPtr aUserData,
            System.IntPtr aReserved
        )
        {
            // These wrappers are built with false, unlike the list and result wrappers that pass
            // true. The handles belong to an operation in progress inside the SDK.
            GM_Layer_t childLayer = new GM_Layer_t(aChildLayer, false);
            GM_Layer_t parentLayer = new GM_Layer_t(aParentLayer, false);

            // This reads sChildLayerOpCallbackFunc at call time. If the SDK calls back before
            // SetChildLayerOpCallback has stored the new delegate, the previous value is used.
            sChildLayerOpCallbackFunc(childLayer, aChildLayerOp, parentLayer, sChildLayerCallbackUserData, null);
        }

        /// <summary>
        /// Registers (non-null) or clears (null) the child-layer callback. aType is accepted but
        /// not used here. Only one callback is active at a time because all state is static.
        /// </summary>
        public static void SetChildLayerOpCallback(
            Types.GM_ChildLayerOpCallbackFunc aCallbackFunc,
            object aUserData,
            Type aType
        )
        {
            UM_ChildLayerOpCallbackFunc callback = null;

            if (aCallbackFunc != null)
            {
                // The native side always receives the same static trampoline. Only the managed
                // target and user data vary between registrations.
                callback = new UM_ChildLayerOpCallbackFunc(UmChildLayerOpCallbackFunc);
            }
            sChildLayerCallbackUserData = aUserData;
            // Must be assigned before the native registration below. Otherwise the delegate
            // passed to native code would have no managed root and could be collected while still
            // registered.
            sUmChildLayerOpCallbackFunc = callback;

            // Passing null here clears the native registration. The user data pointer is
            // IntPtr.Zero because the managed user data is kept in sChildLayerCallbackUserData
            // instead.
            GM_DLLImports.GM_SetChildLayerOpCallback(callback, IntPtr.Zero);
            sChildLayerOpCallbackFunc = aCallbackFunc;
        }

        /// <summary>
        /// Runs a script file or script text and returns the layers it loaded. Unlike most methods
        /// here, a native error is raised as GM_Exception instead of being returned.
        /// </summary>
        public static GM_LayerList_t RunScript(
            String aFilenameOrText,
            GM_LoadFlags_t32 aLoadFlags,
            object aReserved
        )
        {
            IntPtr layerListPtr = IntPtr.Zero;
            GM_Error_t32 error;
            UInt32 layerCount;

            error = GM_DLLImports.GM_RunScript(
                aFilenameOrText, out layerListPtr,
                out layerCount,
                aLoadFlags,
                IntPtr.Zero
            );
            if (error != GM_Error_t32.Error_None)
            {
                throw new GM_Exception(error);
            }
            // Reached only on success. The native layer array is read into managed wrappers; a
            // null array with count 0 yields an empty list.
            return _PtrToLayerList(layerListPtr, layerCount);
        }

        /// <summary>
        /// Saves the workspace with no explicit layer list: a null pointer and a count of 0 are
        /// passed. aReserved is ignored.
        /// </summary>
        public static GM_Error_t32 SaveWorkspace(String aFilename, object aReserved)
        {
            return GM_DLLImports.GM_SaveWorkspaceEx(aFilename, IntPtr.Zero, 0, IntPtr.Zero);
        }
        /// <summary>
        /// Saves a workspace limited to aLayerList. A null list behaves like SaveWorkspace.
        /// </summary>
        public static GM_Error_t32 SaveWorkspaceEx(String aFilename, GM_LayerList_t aLayerList, object aReserved)
        {
            UInt32 layerCount;
            IntPtr layerListPtr = _LayerListToPtr(aLayerList, out layerCount);

            GM_Error_t32 result = GM_DLLImports.GM_SaveWorkspaceEx(aFilename, layerListPtr, layerCount, IntPtr.Zero);
            // The block from _LayerListToPtr exists only when the list was non-null, so the free
            // is tied to the same condition.
            if (aLayerList != null)
            {
                Marshal.FreeCoTaskMem(layerListPtr);
            }
            return result;
        }

        /// <summary>
        /// Registers a custom elevation shader. A null shader returns Error_InvalidParam without
        /// calling the SDK.
        /// </summary>
        public static GM_Error_t32 AddCustomShader(GM_CustomShader_t aShader, uint aReserved)
        {
            if (aShader == null)
            {
                return GM_Error_t32.Error_InvalidParam;
            }
            // The conversion may allocate a native elevation colour list in umElevColorList. It is
            // freed after the call returns, whatever the result.
            GM_CustomShader_um umShader = aShader.ToUMShader();
            GM_Error_t32 error = GM_DLLImports.GM_AddCustomShader(ref umShader, aReserved);
            if (umShader.umElevColorList != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(umShader.umElevColorList);
            }
            return error;
        }
        /// <summary>
        /// The SDK reports colours packed as ABGR; AbgrToColor unpacks them into a
        /// System.Drawing.Color.
        /// </summary>
        public static Color GetBackgroundColor()
        {
            return AbgrToColor(GM_DLLImports.GM_GetBackgroundColor());
        }
        /// <summary>
        /// Draws grid lines into a device context. A null aWorldBounds passes a null rectangle
        /// pointer. No maximum grid bounds are given; IntPtr.Zero is passed for them.
        /// </summary>
        public static GM_Error_t32 DrawGridLines(
            IntPtr aDC,
            bool aLatLonGrid,
            double aGridSpacing,
            GM_Rectangle_t aWorldBounds,
            int aLeftPixel, int aTopPixel, int aPixelWidth, int aPixelHeight
        )
        {
            IntPtr umRectPtr = IntPtr.Zero;
            if (aWorldBounds != null)
            {
                GM_Rectangle_um umRect = aWorldBounds.ToUMRectangle();
                umRectPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(umRect, umRectPtr, false);
            }

            GM_Error_t32 result = GM_DLLImports.GM_DrawGridLinesEx(
                aDC, Convert.ToByte(aLatLonGrid), aGridSpacing, umRectPtr, aLeftPixel, aTopPixel, aPixelWidth, aPixelHeight, IntPtr.Zero
            );
            if (aWorldBounds != null)
            {
                Marshal.FreeCoTaskMem(umRectPtr);
            }
            return result;
        }
        /// <summary>
        /// Same as DrawGridLines, but also passes aMaxGridBounds. Each of the two rectangles is
        /// optional and independently becomes a null pointer.
        /// </summary>
        public static GM_Error_t32 DrawGridLinesEx(
            IntPtr aDC,
            bool aLatLonGrid,
            Double aGridSpacing,
            GM_Rectangle_t aWorldBounds,
            int aLeftPixel, int aTopPixel, int aPixelWidth, int aPixelHeight,
            GM_Rectangle_t aMaxGridBounds
        )
        {
            IntPtr umRectPtr = IntPtr.Zero;
            if (aWorldBounds != null)
            {
                GM_Rectangle_um umRect = aWorldBounds.ToUMRectangle();
                umRectPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(umRect, umRectPtr, false);
            }

            IntPtr umMaxRectPtr = IntPtr.Zero;
            if (aMaxGridBounds != null)
            {
                GM_Rectangle_um umMaxGridBoundsRect = aMaxGridBounds.ToUMRectangle();
                umMaxRectPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(umMaxGridBoundsRect, umMaxRectPtr, false);
            }

            GM_Error_t32 result = GM_DLLImports.GM_DrawGridLinesEx(
                aDC, Convert.ToByte(aLatLonGrid), aGridSpacing, umRectPtr, aLeftPixel, aTopPixel, aPixelWidth, aPixelHeight, umMaxRectPtr
            );
            // Each rectangle block is freed only if it was allocated, which mirrors the null
            // checks above.
            if (aWorldBounds != null)
            {
                Marshal.FreeCoTaskMem(umRectPtr);
            }
            if (aMaxGridBounds != null)
            {
                Marshal.FreeCoTaskMem(umMaxRectPtr);
            }
            return result;
        }
        /// <summary>
        /// Reads the elevation overrides for a layer through a temporary native block that is the
        /// size of the managed struct.
        /// </summary>
        public static GM_Error_t32 GetElevationOverrides(GM_Layer_t aLayer, out GM_ElevationOverrides_t aOptions)
        {
            aOptions = new GM_ElevationOverrides_t();
            IntPtr dest = Marshal.AllocCoTaskMem(Marshal.SizeOf(aOptions));
            GM_Error_t32 result = GM_DLLImports.GM_GetElevationOverrides(aLayer.Handle, dest);
            // The struct is read back from the block even if the call failed. On failure aOptions
            // holds whatever the block contains.
            aOptions = (GM_ElevationOverrides_t)Marshal.PtrToStructure(dest, typeof(GM_ElevationOverrides_t));
            Marshal.FreeCoTaskMem(dest);
            return result;
        }
        /// <summary>
        /// Returns the available elevation shaders. When aCustomOnly is true, only custom shaders
        /// are requested from the SDK.
        /// </summary>
        public static GM_CustomShader_t[] GetElevationShaders(bool aCustomOnly)
        {
            uint entryCount;
            IntPtr srcPtr = GM_DLLImports.GM_GetElevationShaders(out entryCount, Convert.ToByte(aCustomOnly));
            GM_CustomShader_t[] shaderList = new GM_CustomShader_t[entryCount];
            for (int i = 0; i < entryCount; i++)
            {
                // Entries are laid out back to back. Entry i starts at i *
                // sizeof(GM_CustomShader_um), so with a 40-byte entry, entry 2 starts at byte 80.
                IntPtr src = Types.GM_Constants.PointerAdd(srcPtr, i * Marshal.SizeOf(typeof(GM_CustomShader_um)));
                shaderList[i] = new GM_CustomShader_t((GM_CustomShader_um)Marshal.PtrToStructure(src, typeof(GM_CustomShader_um)));
            }
            return shaderList;
        }
        public static Double GetLastDrawnScale(IntPtr aDC)
        {
            return GM_DLLImports.GM_GetLastDrawnScale(aDC);
        }
        /// <summary>
        /// Asks the SDK which zoom scale an online layer would use for the given view. Both
        /// rectangles are optional and become null pointers when null. aReserved is ignored.
        /// </summary>
        public static GM_Error_t32 GetOnlineLayerZoomScale(
            GM_Layer_t aLayer,
            GM_Rectangle_t aWorldBounds,
            GM_PixelRect_t aPixelRect,
            bool aForExport,
            string aExtraOpts,
            out uint aZoomScale,
            Object aReserved
        )
        {
            IntPtr umWorldBoundsPtr = IntPtr.Zero;
            if (aWorldBounds != null)
            {
                GM_Rectangle_um umWorldBounds = aWorldBounds.ToUMRectangle();
                umWorldBoundsPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(umWorldBounds, umWorldBoundsPtr, false);
            }
            IntPtr umPixelRectPtr = IntPtr.Zero;
            if (aPixelRect != null)
            {
                GM_PixelRect_um umPixelRect = aPixelRect.ToUMPixelRect();
                umPixelRectPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_PixelRect_um)));
                Marshal.StructureToPtr(umPixelRect, umPixelRectPtr, false);
            }

            GM_Error_t32 result = GM_DLLImports.GM_GetOnlineLayerZoomScale(
                aLayer.Handle,
                umWorldBoundsPtr,
                umPixelRectPtr,
                Convert.ToByte(aForExport),
                aExtraOpts,
                out aZoomScale,
                IntPtr.Zero
            );
            if (aWorldBounds != null)
            {
                Marshal.FreeCoTaskMem(umWorldBoundsPtr);
            }
            if (aPixelRect != null)
            {
                Marshal.FreeCoTaskMem(umPixelRectPtr);
            }
            return result;
        }
        /// <summary>
        /// Gets the raster display options. The unmanaged struct is wrapped whatever the returned
        /// error is.
        /// </summary>
        public static GM_Error_t32 GetRasterDisplayOptions(GM_Layer_t aLayer, out GM_RasterDisplayOptions_t aOptions)
        {
            GM_RasterDisplayOptions_um umOpts;
            GM_Error_t32 result = GM_DLLImports.GM_GetRasterDisplayOptions(aLayer.Handle, out umOpts);
            aOptions = new GM_RasterDisplayOptions_t(umOpts);
            return result;
        }
        /// <summary>
        /// Returns the SDK's shader options. If the SDK gives a null pointer, a default struct is
        /// returned, so callers cannot tell "none" from default values.
        /// </summary>
        public static GM_ShaderOptions_t GetShaderDisplayOptions()
        {
            IntPtr src = GM_DLLImports.GM_GetShaderDisplayOptions();
            if (src != IntPtr.Zero)
            {
                return (GM_ShaderOptions_t)Marshal.PtrToStructure(src, typeof(GM_ShaderOptions_t));
            }
            return new GM_ShaderOptions_t();
        }
        /// <summary>
        /// Returns the vertical display options. A null pointer from the SDK yields a default
        /// struct, as in GetShaderDisplayOptions.
        /// </summary>
        public static GM_VerticalDisplayOptions_t GetVerticalDisplayOptions()
        {
            IntPtr src = GM_DLLImports.GM_GetVerticalDisplayOptions();
            if (src != IntPtr.Zero)
            {
                return (GM_VerticalDisplayOptions_t)Marshal.PtrToStructure(src, typeof(GM_VerticalDisplayOptions_t));
            }
            return new GM_VerticalDisplayOptions_t();
        }
        public static GM_Error_t32 LoadMapLayoutFile(String aFilename, object aReserved)
        {
            return GM_DLLImports.GM_LoadMapLayoutFile(aFilename, IntPtr.Zero);
        }
        public static GM_Error_t32 RemoveCustomShader(String aShaderName)
        {
            return GM_DLLImports.GM_RemoveCustomShader(aShaderName);
        }
        /// <summary>
        /// Sets the background colour and returns the colour the SDK reports back, converted from
        /// ABGR in the same way as GetBackgroundColor.
        /// </summary>
        public static Color SetBackgroundColor(
            Color aBgColor
        )
        {
            return AbgrToColor(
                GM_DLLImports.GM_SetBackgroundColor(
                    ColorToAbgr(aBgColor)
                )
            );
        }

        /// <summary>
        /// Packs a Color as ABGR: alpha in the top byte, then blue, green, red in the low byte. For
        /// example, A=255, R=0x12, G=0x34, B=0x56 gives 0xFF563412. With includeAlpha false, the
        /// top byte is 0, giving 0x00563412.
        /// </summary>
        internal static UInt32 ColorToAbgr(Color aColor, bool includeAlpha = true)
        {
            uint alpha = 0;
            if (includeAlpha)
            {
                alpha = aColor.A;
            }

            // The components are at most 0xFF, so the sum never carries between bytes and +
            // behaves like |. The total fits in a uint, so Convert.ToUInt32 cannot overflow.
            return Convert.ToUInt32((alpha << 24) + (aColor.B << 16) + (aColor.G << 8) + aColor.R);
        }
        /// <summary>
        /// Same packing as ColorToAbgr, for native parameters typed as signed 32-bit.
        /// </summary>
        internal static Int32 ColorToAbgrInt32(Color aColor, bool includeAlpha = true)
        {
            uint alpha = 0;
            if (includeAlpha)
            {
                alpha = aColor.A;
            }

            // unchecked lets alpha values of 0x80 or more wrap to negative. For example,
            // 0xFF563412 becomes -11127790 instead of throwing.
            return unchecked((int)((alpha << 24) + (aColor.B << 16) + (aColor.G << 8) + aColor.R));
        }

        /// <summary>
        /// Compares only the RGB bits. Alpha is masked off, so opaque and fully transparent
        /// versions of the same colour count as equal.
        /// </summary>
        public static bool AreColorsEqual(Color color1, Color color2)
        {
            return (color1.ToArgb() & 0x00ffffff) == (color2.ToArgb() & 0x00ffffff);
        }

        /// <summary>
        /// Reverses ColorToAbgr: the top byte becomes alpha and the low byte becomes red. For
        /// example, 0x80563412 gives A=0x80, R=0x12, G=0x34, B=0x56.
        /// </summary>
        internal static Color AbgrToColor(UInt32 aColor)
        {
            byte alpha = (byte)((aColor >> 24) & 0xff);
            int blue = ((Byte)((aColor >> 16) & 0xff));
            int green = ((Byte)((aColor >> 8) & 0xff));
            int red = ((Byte)(aColor & 0xff));

            return Color.FromArgb(alpha, red, green, blue);
        }

        /// <summary>
        /// Signed overload. Masking with 0xff after the shift removes sign extension, so -11127790
        /// unpacks to the same A=255, R=0x12, G=0x34, B=0x56 as 0xFF563412.
        /// </summary>
        internal static Color AbgrToColor(Int32 aColor)
        {
            byte alpha = (byte)((aColor >> 24) & 0xff);
            int blue = ((Byte)((aColor >> 16) & 0xff));
            int green = ((Byte)((aColor >> 8) & 0xff));
            int red = ((Byte)(aColor & 0xff));

            return Color.FromArgb(alpha, red, green, blue);
        }
        public static GM_Error_t32 SetElevationOverrides(GM_Layer_t aLayer, GM_ElevationOverrides_t aOptions)
        {
            return GM_DLLImports.GM_SetElevationOverrides(aLayer.Handle, ref aOptions);
        }
        public static GM_Error_t32 SetOrientation(Double aOrientation)
        {
            return GM_DLLImports.GM_SetOrientation(aOrientation);
        }
        public static GM_Error_t32 SetRasterDisplayOptions(GM_Layer_t aLayer, GM_RasterDisplayOptions_t aOptions)
        {
            GM_RasterDisplayOptions_um umOpts = aOptions.ToUMOpts();
            return GM_DLLImports.GM_SetRasterDisplayOptions(aLayer.Handle, ref umOpts);
        }
        /// <summary>
        /// _Size is stamped with the marshalled struct size before the call, so the SDK can tell
        /// which struct layout it was given. It is written back through ref, so the caller's copy
        /// changes too.
        /// </summary>
        public static GM_Error_t32 SetShaderDisplayOptions(ref GM_ShaderOptions_t aOptions)
        {
            aOptions._Size = Convert.ToUInt32(Marshal.SizeOf(typeof(GM_ShaderOptions_t)));
            return GM_DLLImports.GM_SetShaderDisplayOptions(ref aOptions);
        }
        public static float SetVectorDrawScale(float aDrawScale)
        {
            return GM_DLLImports.GM_SetVectorDrawScale(aDrawScale);
        }
        /// <summary>
        /// As in SetShaderDisplayOptions, _Size must be set to the marshalled size before the SDK
        /// reads the struct.
        /// </summary>
        public static GM_Error_t32 SetVerticalDisplayOptions(ref GM_VerticalDisplayOptions_t aVertDispOpts)
        {
            aVertDispOpts._Size = Convert.ToUInt32(Marshal.SizeOf(typeof(GM_VerticalDisplayOptions_t)));
            return GM_DLLImports.GM_SetVerticalDisplayOptions(ref aVertDispOpts);
        }

        // Given the two points defined here with the specified units, this function
        // calculates the bearing from the first to the second point.
        // Flags includes what units the input points are defined in.
        // The optional return is the result reported in decimal degrees from true north traveling clockwise.
        // Returns Error_None if it succeeded or an error if it did not. 
        public static GM_Error_t32 CalcBearing(
            Double aFromX, Double aFromY,                 // The input "From" point
            Double aToX, Double aToY,                     // The input "To" point
            GM_CalcBearingFlags_t8 aFlags,            // Flags defining the input units, grids
            out Double aBearing                       // Optional return giving the bearing
        )
        {
            return GM_DLLImports.GM_CalcBearing(aFromX, aFromY, aToX, aToY, aFlags, out aBearing);
        }

        // Given the two points defined here with the specified units, this function
        // calculates the distance from the first point to the second.
        // Flags includes what units the input points are defined in.
        // The optional return is the result reported in Meters.
        // Returns Error_None if it succeeded or an error if it did not. 
        public static GM_Error_t32 CalcDistance(
            Double aFromX, Double aFromY,                 // The input "From" point
            Double aToX, Double aToY,                     // The input "To" point
            bool aLatLon,                              // Whether the input is in Lat/Lon units or not
            out Double aDist                         // Optional return giving the distance
        )
        {
            return GM_DLLImports.GM_CalcDistance(aFromX, aFromY, aToX, aToY, Convert.ToByte(aLatLon), out aDist);
        }

        /// <summary>
        /// Computes the area enclosed by the outline in square metres. aPtList must be non-null; a
        /// null array throws on .Length before any native call. aProj may be null, which passes a
        /// null projection pointer.
        /// </summary>
        public static GM_Error_t32 CalcEnclosedArea(
            GM_Point_t[] aPtList,                     // The list of points describing the area outline
            GM_Projection_t aProj,                    // The optional projection of the input coordinates
            out Double aArea                         // The area is returned here in square meters
        )
        {
            // Points are copied into one contiguous native array, which is the layout the SDK
            // reads using the count passed with it.
            IntPtr ptListPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Point_t)) * aPtList.Length);
            for (int i = 0; i < aPtList.Length; i++)
            {
                IntPtr pDest = Types.GM_Constants.PointerAdd(ptListPtr, i * Marshal.SizeOf(typeof(GM_Point_t)));
                Marshal.StructureToPtr(aPtList[i], pDest, false);
            }

            IntPtr umProjPtr = IntPtr.Zero;
            if (aProj != null)
            {
                GM_Projection_um umProj = aProj.ToUMProj();
                umProjPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Projection_um)));
                Marshal.StructureToPtr(umProj, umProjPtr, false);
            }

            GM_Error_t32 error = GM_DLLImports.GM_CalcEnclosedArea(ptListPtr, Convert.ToUInt32(aPtList.Length), umProjPtr, out aArea);

            Marshal.FreeCoTaskMem(ptListPtr);
            // The point array is always freed. The projection block is freed only when it was
            // allocated.
            if (aProj != null)
            {
                Marshal.FreeCoTaskMem(umProjPtr);
            }

            return error;
        }
        // Given the ground X and Y in the projection defining the current display, the given bearing and distance,
        // this function returns the calculated X and Y of the location at the given distance and bearing from the
        // input point.  The distance is in meters, the bearing in decimal degrees from true north.
        // If the input distance is 0.0, the input X and Y is just returned.  False is returned if there is
        // any error.
        public static GM_Error_t32 CalcProjectedLocation(
            Double aFromX, Double aFromY,
            Double aBearing,
            Double aDist,
            out Double aToX, out Double aToY,
            bool aLatLon
        )
        {
            return GM_DLLImports.GM_CalcProjectedLocation(
                aFromX, aFromY,
                aBearing,
               aDist,
                out aToX, out aToY,
                Convert.ToByte(aLatLon)
            );
        }
        // this function calculates the rectangle with the specified center point that
        // will contain the map at the given scale with the pixel width and height of the
        // given device context.  If the aMinRect is specified, the returned rectangle will at a minimum
        // be at least as large as that rectangle.  If the given DC is NULL it will just calculate 
        // the size of the rectangle 1 pixel in size and then increase (or decrease) it in size to be at
        // least as large as aMinRect (or to be at least aMinPixels in size).
        public static GM_Error_t32 CalcScaleRectangle(
            GM_Point_t aCenterPoint,              // Contains the given point, with units, defining the center of the returned rectangle
            Double aScale,                        // The given map scale to calculate a rectangle for
            IntPtr aDC,                           // The given device context with the output size in pixels
            int aPixWidth, int aPixHeight,
            out GM_Rectangle_t aScaleRect         // Returned rectangle that contains the given center at the given scale and dimensions
        )
        {
            // The rectangle comes back by value. It is wrapped even when the call fails, so
            // aScaleRect is never null.
            GM_Rectangle_um umScaleRect;
            GM_Error_t32 error = GM_DLLImports.GM_CalcScaleRectangle(
                ref aCenterPoint, aScale, aDC, aPixWidth, aPixHeight, out umScaleRect);
            aScaleRect = new GM_Rectangle_t(umScaleRect);
            return error;
        }
        /// <summary>
        /// Returns the width and height of a world rectangle in metres. A null rectangle passes a
        /// null pointer to the SDK.
        /// </summary>
        public static GM_Error_t32 CalcWorldRectSize(
            GM_Rectangle_t aWorldBounds,
            out Double aWidthMeters, out Double aHeightMeters
        )
        {
            IntPtr umRectPtr = IntPtr.Zero;
            if (aWorldBounds != null)
            {
                GM_Rectangle_um umRect = aWorldBounds.ToUMRectangle();
                umRectPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(umRect, umRectPtr, false);
            }
            GM_Error_t32 result = GM_DLLImports.GM_CalcWorldRectSize(
                umRectPtr,
                out aWidthMeters, out aHeightMeters
            );
            if (aWorldBounds != null)
            {
                Marshal.FreeCoTaskMem(umRectPtr);
            }
            return result;
        }

        // This function converts a coordinate in Ground units (based on the World Bounds of
        // the active area and its associated projection of the current view) to a pixel location
        // where the ground location is in the pixel rectangle.  This lets you convert a location
        // in the view on the ground to the location on the screen.  Pixel rectangles are inclusive, 
        // so a pixel defined at the line either above or below it may both map to the same ground X
        // and Y coordinate.
        public static GM_Error_t32 ConvertCoordGroundToPixel(
            double aGroundX, double aGroundY,                      // The coordinate in the active projection in ground units
            out int aPixelX, out int aPixelY,                      // The corresponding X and Y location on the display
            GM_Rectangle_t aWorldBounds,                         // The bounds of the current window/device context on the ground
            GM_PixelRect_t aPixelRect                           // The size in Pixels of the Device context
        )
        {
            // Both view rectangles are optional. A null one is passed as a null pointer, and only
            // allocated blocks are freed after the call.
            IntPtr umRectPtr = IntPtr.Zero;
            if (aWorldBounds != null)
            {
                GM_Rectangle_um umRect = aWorldBounds.ToUMRectangle();
                umRectPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(umRect, umRectPtr, false);
            }
            IntPtr umPixRectPtr = IntPtr.Zero;
            if (aPixelRect != null)
            {
                GM_PixelRect_um umPixRect = aPixelRect.ToUMPixelRect();
                umPixRectPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_PixelRect_um)));
                Marshal.StructureToPtr(umPixRect, umPixRectPtr, false);
            }

            GM_Error_t32 result = GM_DLLImports.GM_ConvertCoordGroundToPixel(
                aGroundX, aGroundY,
                out aPixelX, out aPixelY,
                umRectPtr,
                umPixRectPtr
            );
            if (aWorldBounds != null)
            {
                Marshal.FreeCoTaskMem(umRectPtr);
            }
            if (aPixelRect != null)
            {
                Marshal.FreeCoTaskMem(umPixRectPtr);
            }
            return result;
        }
        // This function is the same as @link #ConvertCoordGroundToPixel@endlink, but 
        // gives you floating point sub-pixel accurate positions as output.
        public static GM_Error_t32 ConvertCoordGroundToPixelDouble(
            double aGroundX, double aGroundY,                              // The coordinate in the active projection in ground units
            out double aPixelX, out double aPixelY,                      // The corresponding X and Y location on the display as floating point values with sub-pixel accuracy
            GM_Rectangle_t aWorldBounds,                                 // The bounds of the current window/device context on the ground
            GM_PixelRect_t aPixelRect                                   // The size in Pixels of the Device context
        )
        {
            IntPtr umRectPtr = IntPtr.Zero;
            if (aWorldBounds != null)
            {
                GM_Rectangle_um umRect = aWorldBounds.ToUMRectangle();
                umRectPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(umRect, umRectPtr, false);
            }
            IntPtr umPixRectPtr = IntPtr.Zero;
            if (aPixelRect != null)
            {
                GM_PixelRect_um umPixRect = aPixelRect.ToUMPixelRect();
                umPixRectPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_PixelRect_um)));
                Marshal.StructureToPtr(umPixRect, umPixRectPtr, false);
            }

            GM_Error_t32 result = GM_DLLImports.GM_ConvertCoordGroundToPixelDouble(
                aGroundX, aGroundY,
                out aPixelX, out aPixelY,
                umRectPtr,
                umPixRectPtr
            );
            if (aWorldBounds != null)
            {
                Marshal.FreeCoTaskMem(umRectPtr);
            }
            if (aPixelRect != null)
            {
                Marshal.FreeCoTaskMem(umPixRectPtr);
            }
            return result;
        }

        // This function is the same as @link #ConvertCoordGroundToPixel@endlink, but 
        // allows you to use the starting orientation in the world bounds when determining what pixel 
        // coordinate a ground point will be at.
        public static GM_Error_t32 ConvertCoordGroundToPixelWithOrientation(
            double aGroundX, double aGroundY,                        // The coordinate in the active projection in ground units
            out int aPixelX, out int aPixelY,                    // The corresponding X and Y location on the display
            GM_Rectangle_t aWorldBounds,                         // The bounds of the current window/device context on the ground
            GM_PixelRect_t aPixelRect,                           // The size in Pixels of the Device context
            double aOrientation                                // Starting orientation in the world bounds, which will be added to the input bounds
        )
        {
            IntPtr umRectPtr = IntPtr.Zero;
            if (aWorldBounds != null)
            {
                GM_Rectangle_um umRect = aWorldBounds.ToUMRectangle();
                umRectPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(umRect, umRectPtr, false);
            }
            IntPtr umPixRectPtr = IntPtr.Zero;
            if (aPixelRect != null)
            {
                GM_PixelRect_um umPixRect = aPixelRect.ToUMPixelRect();
                umPixRectPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_PixelRect_um)));
                Marshal.StructureToPtr(umPixRect, umPixRectPtr, false);
            }

            GM_Error_t32 result = GM_DLLImports.GM_ConvertCoordGroundToPixelWithOrientation(
                aGroundX, aGroundY,
                out aPixelX, out aPixelY,
                umRectPtr,
                umPixRectPtr, aOrientation
            );
            if (aWorldBounds != null)
            {
                Marshal.FreeCoTaskMem(umRectPtr);
            }
            if (aPixelRect != null)
            {
                Marshal.FreeCoTaskMem(umPixRectPtr);
            }
            return result;
        }

        // This function is the same as @link #ConvertCoordGroundToPixelWithOrientation@endlink, but
        // Accepts aOrientation in Degrees and gives you floating point sub-pixel accurate positions as output.
        public static GM_Error_t32 ConvertCoordGroundToPixelWithOrientationDouble(
            double aGroundX, double aGroundY,                              // The coordinate in the active projection in ground units
            out double aPixelX, out double aPixelY,                      // The corresponding X and Y location on the display as floating point values with sub-pixel accuracy
            GM_Rectangle_t aWorldBounds,                                 // The bounds of the current window/device context on the ground
            GM_PixelRect_t aPixelRect,                                   // The size in Pixels of the Device context
            double aOrientation                                          // Starting orientation in the world bounds, which will be added to the input bounds
        )
        {
            IntPtr umRectPtr = IntPtr.Zero;
            if (aWorldBounds != null)
            {
                GM_Rectangle_um umRect = aWorldBounds.ToUMRectangle();
                umRectPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(umRect, umRectPtr, false);
            }
            IntPtr umPixRectPtr = IntPtr.Zero;
            if (aPixelRect != null)
            {
                GM_PixelRect_um umPixRect = aPixelRect.ToUMPixelRect();
                umPixRectPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_PixelRect_um)));
                Marshal.StructureToPtr(umPixRect, umPixRectPtr, false);
            }

            GM_Error_t32 result = GM_DLLImports.GM_ConvertCoordGroundToPixelWithOrientationDouble(
                aGroundX, aGroundY,
                out aPixelX, out aPixelY,
                umRectPtr,
                umPixRectPtr, aOrientation
            );
            if (aWorldBounds != null)
            {
                Marshal.FreeCoTaskMem(umRectPtr);
            }
            if (aPixelRect != null)
            {
                Marshal.FreeCoTaskMem(umPixRectPtr);
            }
            return result;
        }

        // This function converts a coordinate location in a layers projection to the corresponding pixel 
        // location in the Device context that was last passed to ExportViewJPG, DrawMap or DrawMapEx.
        // You can use this method to get the pixel locations of shapes in the on screen display without
        // having to do any coordinate transformation.  Pixel locations are returned as floating point
        // values so you can get Sub-pixel accuracy.
        // This method will return false if the device context or world rect or the pixel rectange was
        // invalid at the time of the last ExportViewJPG, DrawMap or DrawMapEx call.  For example,
        // after you have called ExportViewJPG or DrawMap or DrawMapEx at least once, this method should
        // always succeed.
        public static GM_Error_t32 ConvertCoordLayerGroundToPixel(
            GM_Layer_t aLayer,
            double aGroundX, double aGroundY,
            out double aPixelX, out double aPixelY
        )
        {
            // A null layer returns Error_InvalidParam with zeroed outputs, because out parameters
            // must be assigned on every path.
            if (aLayer != null)
            {
                return GM_DLLImports.GM_ConvertCoordLayerGroundToPixel(
                    aLayer.Handle,
                    aGroundX, aGroundY,
                    out aPixelX, out aPixelY
                );
            }
            else
            {
                aPixelX = 0;
                aPixelY = 0;
                return GM_Error_t32.Error_InvalidParam;
            }
        }

        public static GM_Error_t32 ConvertCoordLayerPixelToGround(
            GM_Layer_t aLayer,
            double aPixelX, double aPixelY,
            out double aGroundX, out double aGroundY
        )
        {
            if (aLayer != null)
            {
                return GM_DLLImports.GM_ConvertCoordLayerPixelToGround(aLayer.Handle, aPixelX, aPixelY, out aGroundX, out aGroundY);
            }
            else
            {
                aGroundX = 0;
                aGroundY = 0;
                return GM_Error_t32.Error_InvalidParam;
            }
        }
        // This function converts an integer pixel location in the Device context last drawn
        // to the corresponding ground coordinate in the layers projection.
        public static GM_Error_t32 ConvertCoordLayerPixelToGround(
            GM_Layer_t aLayer,
            int aPixelX, int aPixelY,
            out double aGroundX, out double aGroundY
        )
        {
            if (aLayer != null)
            {
                return GM_DLLImports.GM_ConvertCoordLayerPixelToGround(aLayer.Handle, aPixelX, aPixelY, out aGroundX, out aGroundY);
            }
            else
            {
                aGroundX = 0;
                aGroundY = 0;
                return GM_Error_t32.Error_InvalidParam;
            }
        }

        // Converts a given pixel location from the Device Context last passed to
        // ExportViewJPG, DrawMap or DrawMapEx to a ground coordinate position in the
        // current display projection.  Coordinates passed in the ground are
        // rounded to the nearest integer pixel location.  If you want to calculate
        // Ground coordinates for a floating point pixel coordinate use the function
        // ConvertCoordPixelToGroundDouble;
        public static GM_Error_t32 ConvertCoordPixelToGround(
            int aPixelX, int aPixelY,
            out double aGroundX, out double aGroundY,
            GM_Rectangle_t aWorldBounds,
            GM_PixelRect_t aPixelRect
        )
        {
            // Both rectangles are optional and passed as null pointers when null.
            IntPtr umRectPtr = IntPtr.Zero;
            if (aWorldBounds != null)
            {
                GM_Rectangle_um umRect = aWorldBounds.ToUMRectangle();
                umRectPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(umRect, umRectPtr, false);
            }
            IntPtr umPixRectPtr = IntPtr.Zero;
            if (aPixelRect != null)
            {
                GM_PixelRect_um umPixRect = aPixelRect.ToUMPixelRect();
                umPixRectPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_PixelRect_um)));
                Marshal.StructureToPtr(umPixRect, umPixRectPtr, false);
            }

            GM_Error_t32 result = GM_DLLImports.GM_ConvertCoordPixelToGround(
                aPixelX, aPixelY,
                out aGroundX, out aGroundY,
                umRectPtr,
                umPixRectPtr
            );
            // On failure the outputs are forced to 0, so callers never see values left over from
            // the native side.
            if (result != GM_Error_t32.Error_None)
            {
                aGroundX = 0;
                aGroundY = 0;
            }
            if (aWorldBounds != null)
            {
                Marshal.FreeCoTaskMem(umRectPtr);
            }
            if (aPixelRect != null)
            {
                Marshal.FreeCoTaskMem(umPixRectPtr);
            }
            return result;
        }

        // Converts a given pixel location in floating point X and Y coordinates from the Device Context last passed to
        // ExportViewJPG, DrawMap or DrawMapEx to a ground coordinate position in the
        // current display projection.
        public static GM_Error_t32 ConvertCoordPixelToGroundDouble(
            double aPixelX, double aPixelY,
            out double aGroundX, out double aGroundY,
            GM_Rectangle_t aWorldBounds,
            GM_PixelRect_t aPixelRect
        )
        {
            IntPtr umRectPtr = IntPtr.Zero;
            if (aWorldBounds != null)
            {
                GM_Rectangle_um umRect = aWorldBounds.ToUMRectangle();
                umRectPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(umRect, umRectPtr, false);
            }
            IntPtr umPixRectPtr = IntPtr.Zero;
            if (aPixelRect != null)
            {
                GM_PixelRect_um umPixRect = aPixelRect.ToUMPixelRect();
                umPixRectPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_PixelRect_um)));
                Marshal.StructureToPtr(umPixRect, umPixRectPtr, false);
            }

            GM_Error_t32 result = GM_DLLImports.GM_ConvertCoordPixelToGroundDouble(
                aPixelX, aPixelY,
                out aGroundX, out aGroundY,
                umRectPtr,
                umPixRectPtr
            );
            // Same rule as the integer version: any error zeroes both ground outputs.
            if (result != GM_Error_t32.Error_None)
            {
                aGroundX = 0;
                aGroundY = 0;
            }
            if (aWorldBounds != null)
            {
                Marshal.FreeCoTaskMem(umRectPtr);
            }
            if (aPixelRect != null)
            {
                Marshal.FreeCoTaskMem(umPixRectPtr);
            }
            return result;
        }

        // Does the same as ConvertCoordPixelToGround except that this function accepts the orientation
        // of the aWorldBounds as a parameter, instead of it being included in the world bounds.
        public static GM_Error_t32 ConvertCoordPixelToGroundWithOrientation(
            int aPixelX, int aPixelY,
            out double aGroundX, out double aGroundY,
            GM_Rectangle_t aWorldBounds,
            GM_PixelRect_t aPixelRect,
            double aOrientation
        )
        {
            IntPtr umRectPtr = IntPtr.Zero;
            if (aWorldBounds != null)
            {
                GM_Rectangle_um umRect = aWorldBounds.ToUMRectangle();
                umRectPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(umRect, umRectPtr, false);
            }
            IntPtr umPixRectPtr = IntPtr.Zero;
            if (aPixelRect != null)
            {
                GM_PixelRect_um umPixRect = aPixelRect.ToUMPixelRect();
                umPixRectPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_PixelRect_um)));
                Marshal.StructureToPtr(umPixRect, umPixRectPtr, false);
            }

            GM_Error_t32 result = GM_DLLImports.GM_ConvertCoordPixelToGroundWithOrientation(
                aPixelX, aPixelY,
                out aGroundX, out aGroundY,
                umRectPtr,
                umPixRectPtr,
                aOrientation
            );
            // Failure zeroes both outputs here too.
            if (result != GM_Error_t32.Error_None)
            {
                aGroundX = 0;
                aGroundY = 0;
            }
            if (aWorldBounds != null)
            {
                Marshal.FreeCoTaskMem(umRectPtr);
            }
            if (aPixelRect != null)
            {
                Marshal.FreeCoTaskMem(umPixRectPtr);
            }
            return result;
        }

        /// <summary>
        /// Double-precision orientation variant. Unlike the other pixel-to-ground methods, it
        /// returns the native outputs as they are, even on error.
        /// </summary>
        public static GM_Error_t32 ConvertCoordPixelToGroundWithOrientationDouble(
            double aPixelX, double aPixelY,
            out double aGroundX, out double aGroundY,
            GM_Rectangle_t aWorldBounds,
            GM_PixelRect_t aPixelRect,
            double aOrientation
        )
        {
            IntPtr umRectPtr = IntPtr.Zero;
            if (aWorldBounds != null)
            {
                GM_Rectangle_um umRect = aWorldBounds.ToUMRectangle();
                umRectPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(umRect, umRectPtr, false);
            }
            IntPtr umPixRectPtr = IntPtr.Zero;
            if (aPixelRect != null)
            {
                GM_PixelRect_um umPixRect = aPixelRect.ToUMPixelRect();
                umPixRectPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_PixelRect_um)));
                Marshal.StructureToPtr(umPixRect, umPixRectPtr, false);
            }

            GM_Error_t32 result = GM_DLLImports.GM_ConvertCoordPixelToGroundWithOrientationDouble(
                aPixelX, aPixelY,
                out aGroundX, out aGroundY,
                umRectPtr,
                umPixRectPtr,
                aOrientation
            );
            if (aWorldBounds != null)
            {
                Marshal.FreeCoTaskMem(umRectPtr);
            }
            if (aPixelRect != null)
            {
                Marshal.FreeCoTaskMem(umPixRectPtr);
            }
            return result;
        }

        // This function converts the given input point from the input projection to an output
        // point in the corresponding output projection.  All projections must be based on the
        // same datum.
        public static GM_Error_t32 ProjectPoint(
            double aXIn, double aYIn, out double aXOut, out double aYOut, // The input and output points which include units
            GM_Projection_t aProjIn,              // The input projection, can be NULL if the coordinate is in Lat/Lon units
            GM_Projection_t aProjOut               // The output Projection, can be NULL if the coordinates are to be Lat/Lon output
        )
        {
            // Each projection is optional. A null one goes out as a null pointer, meaning lat/lon
            // on that side.
            IntPtr umProjIn = IntPtr.Zero;
            if (aProjIn != null)
            {
                GM_Projection_um umProj = aProjIn.ToUMProj();
                umProjIn = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Projection_um)));
                Marshal.StructureToPtr(umProj, umProjIn, false);
            }
            IntPtr umProjOut = IntPtr.Zero;
            if (aProjOut != null)
            {
                GM_Projection_um umProj = aProjOut.ToUMProj();
                umProjOut = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Projection_um)));
                Marshal.StructureToPtr(umProj, umProjOut, false);
            }
            
            GM_Error_t32 result = GM_DLLImports.GM_ProjectPoint(
                aXIn, aYIn,
                out aXOut, out aYOut,
                umProjIn,
                umProjOut
            );
            if (aProjIn != null)
            {
                Marshal.FreeCoTaskMem(umProjIn);
            }
            if (aProjOut != null)
            {
                Marshal.FreeCoTaskMem(umProjOut);
            }
            return result;
        }

        /// <summary>
        /// Same as ProjectPoint, with aElev passed through as the elevation used for the
        /// conversion.
        /// </summary>
        public static GM_Error_t32 ProjectPointAtElev(
          double aXIn, double aYIn, out double aXOut, out double aYOut, // The input and output points which include units
          GM_Projection_t aProjIn,              // The input projection, can be NULL if the coordinate is in Lat/Lon units
          GM_Projection_t aProjOut,               // The output Projection, can be NULL if the coordinates are to be Lat/Lon output
          double aElev                               // The elevation to use for projecting the input point
        )
        {
            IntPtr umProjIn = IntPtr.Zero;
            if (aProjIn != null)
            {
                GM_Projection_um umProj = aProjIn.ToUMProj();
                umProjIn = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Projection_um)));
                Marshal.StructureToPtr(umProj, umProjIn, false);
            }
            IntPtr umProjOut = IntPtr.Zero;
            if (aProjOut != null)
            {
                GM_Projection_um umProj = aProjOut.ToUMProj();
                umProjOut = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Projection_um)));
                Marshal.StructureToPtr(umProj, umProjOut, false);
            }

            GM_Error_t32 result = GM_DLLImports.GM_ProjectPointAtElev(
                aXIn, aYIn,
                out aXOut, out aYOut,
                umProjIn,
                umProjOut,
                aElev);
            if (aProjIn != null)
            {
                Marshal.FreeCoTaskMem(umProjIn);
            }
            if (aProjOut != null)
            {
                Marshal.FreeCoTaskMem(umProjOut);
            }
            return result;
        }
        /// <summary>
        /// Converts an earth-centred (ECEF) X/Y/Z into aProjOut on aDatum. A null projection goes
        /// out as a null pointer.
        /// </summary>
        public static GM_Error_t32 ProjectPointFromECEF(double aX, double aY, double aZ, out double aXOut, out double aYOut, out double aZOut, DATUM aDatum, GM_Projection_t aProjOut)
        {
            IntPtr projOutPtr = IntPtr.Zero;
            if (aProjOut != null)
            {
                GM_Projection_um umProjOut = aProjOut.ToUMProj();
                projOutPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Projection_um)));
                Marshal.StructureToPtr(umProjOut, projOutPtr, false);
            }

            GM_Error_t32 error = GM_DLLImports.GM_ProjectPointFromECEF(aX, aY, aZ, out aXOut, out aYOut, out aZOut, aDatum, projOutPtr);

            if (aProjOut != null)
            {
                Marshal.FreeCoTaskMem(projOutPtr);
            }

            return error;
        }
        /// <summary>
        /// Projects aPointList in place. The array is copied to native memory, converted, then
        /// copied back element by element. A null list gives Error_InvalidParam.
        /// </summary>
        public static GM_Error_t32 ProjectPointList(
            ref GM_Point_t[] aPointList,         // The list of points to convert, updated in place
            float[] aElevList,                   // Optional list of elevations that should be used to define the projection with height
            GM_Projection_t aProjIn,              // The input projection, can be NULL if the coordinate is in Lat/Lon units
            GM_Projection_t aProjOut               // The output Projection, can be NULL if the coordinates are to be Lat/Lon output
        )
        {
            if (aPointList == null)
            {
                return GM_Error_t32.Error_InvalidParam;
            }
            IntPtr pointListPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Point_t)) * aPointList.Length);
            for (int i = 0; i < aPointList.Length; i++)
            {
                IntPtr pDest = Types.GM_Constants.PointerAdd(pointListPtr, Marshal.SizeOf(typeof(GM_Point_t)) * i);
                Marshal.StructureToPtr(aPointList[i], pDest, false);
            }

            IntPtr elevListPtr = IntPtr.Zero;
            if (aElevList != null)
            {
                // An elevation list must match the point list in length, one elevation per point.
                // For example, 10 points need 10 elevations; 9 gives Error_InvalidParam.
                if (aElevList.Length == aPointList.Length)
                {
                    elevListPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(float)) * aPointList.Length);
                    for (int i = 0; i < aPointList.Length; i++)
                    {
                        IntPtr pDest = Types.GM_Constants.PointerAdd(elevListPtr, Marshal.SizeOf(typeof(float)) * i);
                        Marshal.StructureToPtr(aElevList[i], pDest, false);
                    }
                }
                else
                {   // invalid input list size for elev list
                    // Returns before any projection block is allocated.
                    return GM_Error_t32.Error_InvalidParam;
                }
            }

            IntPtr umProjInPtr = IntPtr.Zero;
            if (aProjIn != null)
            {
                GM_Projection_um umProj = aProjIn.ToUMProj();
                umProjInPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Projection_um)));
                Marshal.StructureToPtr(umProj, umProjInPtr, false);
            }
            IntPtr umProjOutPtr = IntPtr.Zero;
            if (aProjOut != null)
            {
                GM_Projection_um umProj = aProjOut.ToUMProj();
                umProjOutPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Projection_um)));
                Marshal.StructureToPtr(umProj, umProjOutPtr, false);
            }

            GM_Error_t32 result = GM_DLLImports.GM_ProjectPointList(
                pointListPtr, Convert.ToUInt32(aPointList.Length),
                elevListPtr,
                umProjInPtr, umProjOutPtr
            );

            // Points are read back even when the native call reports an error, so the array then
            // reflects whatever the native side left there.
            for (int i = 0; i < aPointList.Length; i++)
            {
                IntPtr src = Types.GM_Constants.PointerAdd(pointListPtr, Marshal.SizeOf(typeof(GM_Point_t)) * i);
                aPointList[i] = (GM_Point_t)Marshal.PtrToStructure(src, typeof(GM_Point_t));
            }
            Marshal.FreeCoTaskMem(pointListPtr);
            if (aElevList != null)
            {
                Marshal.FreeCoTaskMem(elevListPtr);
            }

            if (aProjIn != null)
            {
                Marshal.FreeCoTaskMem(umProjInPtr);
            }
            if (aProjOut != null)
            {
                Marshal.FreeCoTaskMem(umProjOutPtr);
            }

            return result;
        }

        /// <summary>
        /// Reverse of ProjectPointFromECEF: converts from aProjIn (null means a null pointer) to
        /// ECEF coordinates on aDatum.
        /// </summary>
        public static GM_Error_t32 ProjectPointToECEF(double aXIn, double aYIn, double aZIn, out double aX, out double aY, out double aZ, DATUM aDatum, GM_Projection_t aProjIn)
        {
            IntPtr projInPtr = IntPtr.Zero;
            if (aProjIn != null)
            {
                GM_Projection_um umProjIn = aProjIn.ToUMProj();
                projInPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Projection_um)));
                Marshal.StructureToPtr(umProjIn, projInPtr, false);
            }

            GM_Error_t32 error = GM_DLLImports.GM_ProjectPointToECEF(aXIn, aYIn, aZIn, out aX, out aY, out aZ, aDatum, projInPtr);

            if (aProjIn != null)
            {
                Marshal.FreeCoTaskMem(projInPtr);
            }

            return error;
        }

        // This function takes the given input rectangle and projects it into the output
        // projection.  The new bounding box of the projected rectangle, which will be axis aligned,
        // for the output projection is returned.
        public static GM_Error_t32 ProjectRectangle(
            GM_Rectangle_t aRectIn, out GM_Rectangle_t aRectOut, // The input and output rectangles that include the units
            GM_Projection_t aProjIn,               // The input projection, can be NULL if the coordinate is in Lat/Lon units
            GM_Projection_t aProjOut                // The output Projection, can be NULL if the coordinates are to be Lat/Lon output
        )
        {
            // aRectIn is required; a null rectangle throws here before any allocation.
            GM_Rectangle_um  umRectIn = aRectIn.ToUMRectangle();

            IntPtr umProjIn = IntPtr.Zero;
            if (aProjIn != null)
            {
                GM_Projection_um umProj = aProjIn.ToUMProj();
                umProjIn = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Projection_um)));
                Marshal.StructureToPtr(umProj, umProjIn, false);
            }
            IntPtr umProjOut = IntPtr.Zero;
            if (aProjOut != null)
            {
                GM_Projection_um umProj = aProjOut.ToUMProj();
                umProjOut = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Projection_um)));
                Marshal.StructureToPtr(umProj, umProjOut, false);
            }

            GM_Error_t32 result = GM_DLLImports.GM_ProjectRectangle(
                ref umRectIn,
                out GM_Rectangle_um umRectOut,
                umProjIn,
                umProjOut
            );
            if (aProjIn != null)
            {
                Marshal.FreeCoTaskMem(umProjIn);
            }
            if (aProjOut != null)
            {
                Marshal.FreeCoTaskMem(umProjOut);
            }
            // The output is wrapped after the projection blocks are freed. It is built even on
            // error.
            aRectOut = new GM_Rectangle_t(umRectOut);
            return result;
        }
        /// <summary>
        /// Shows the SDK font selection and reads the chosen font back from a temporary block. The
        /// block is read whether or not the call succeeded.
        /// </summary>
        public static GM_Error_t32 SelectFont(out GM_FontDef_t aFont)
        {
            IntPtr dest = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_FontDef_um)));
            GM_Error_t32 error = GM_DLLImports.GM_SelectFont(dest);
            aFont = new GM_FontDef_t((GM_FontDef_um)Marshal.PtrToStructure(dest, typeof(GM_FontDef_um)));
            Marshal.FreeCoTaskMem(dest);

            return error;
        }
        // Calculate the highest, lowest or average elevation within the given area.
        // This function takes an array of layers as an input, as well as the area of
        // interest and the spacing between sample elevation values.  It then calculates
        // the average, high or low elevation in the area.  In addition it will calculate
        // the total ground area of the given input.
        public static GM_Error_t32 CalcAreaElevStats(
            GM_LayerList_t aLayerList,            // List of layers to use for this calculation
            out GM_AreaElevStats_t aElevStats,    // The minimum height, maximum height, average height,
            //  number of sample heights and total area
            GM_Point_t[] aAreaPoints,             // The list of points defining the area to calculate statistics for, includes projection
            Double aXSpacing,                     // The distance in X (Longitude) units between sample heights
            Double aYSpacing,                     // The distance in Y (Latitude) units between sample heights
            object aReserved                          // Reserved for future use, must be NULL
        )
        {
            // Same packing as _LayerListToPtr. A null list goes out as a null pointer with a count
            // of 0.
            IntPtr layerListPtr = IntPtr.Zero;
            uint layerCount = 0;
            if (aLayerList != null)
            {
                layerCount = Convert.ToUInt32(aLayerList.Count);
                layerListPtr = Marshal.AllocCoTaskMem(IntPtr.Size * aLayerList.Count);
                for (int i = 0; i < aLayerList.Count; i++)
                {
                    IntPtr Dest = Types.GM_Constants.PointerAdd(layerListPtr, IntPtr.Size * i);
                    Marshal.StructureToPtr(aLayerList[i].Handle, Dest, false);
                }
            }

            // aAreaPoints is required; a null array throws on .Length here.
            IntPtr areaPointsPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Point_t)) * aAreaPoints.Length);
            for (int i = 0; i < aAreaPoints.Length; i++)
            {
                // The stride is the size of element 0, which is the same as sizeof(GM_Point_t) for
                // this struct array. With an empty array the loop body never runs, so element 0 is
                // not accessed.
                IntPtr pDest = Types.GM_Constants.PointerAdd(areaPointsPtr, i * Marshal.SizeOf(aAreaPoints[0]));
                Marshal.StructureToPtr(aAreaPoints[i], pDest, false);
            }

            // _Size is set on the out struct before the call so the SDK knows the layout it is
            // filling in.
            aElevStats._Size = Convert.ToUInt32(Marshal.SizeOf(typeof(GM_AreaElevStats_t)));

            GM_Error_t32 error = GM_DLLImports.GM_CalcAreaElevStats(
                layerListPtr,
                layerCount,
                out aElevStats,
                areaPointsPtr,
                Convert.ToUInt32(aAreaPoints.Length),
                aXSpacing, aYSpacing,
                IntPtr.Zero
            );
            if (aLayerList != null)
            {
                Marshal.FreeCoTaskMem(layerListPtr);
            }
            Marshal.FreeCoTaskMem(areaPointsPtr);

            return error;
        }

        // This function takes the given input parameters and generates a viewshed for
        // the terrain from the set of source points.  This viewshed is either returned as
        // a binary (cliped viewshed) if that option is selected or otherwise returned as
        // the elevation of the surface that would be visible at each location (ignoring the effects
        // of missing terrain data or other structures).  If a null layer is specified, that is generally
        // only valid when generating a binary color ramp viewshed, (the "Clipped Terrain With Custom Highlight" color
        // ramp defined in Global Mapper is an example of a binary ramp).  In this case the output color scheme
        // will be a binary black with transparent color ramp.  Note any values from the input source layer
        // set in the viewshed is ignored and this is treated like an 0 height object with the settings specified.
        // This routine is available in Global Mapper 13 or greater.
        public static GM_Error_t32 CalcViewShed(
            GM_Layer_t aLayer,                // The input terrain layer can be NULL during a binary viewshed.
            GM_ViewShedParams_t aViewShedParams, // The input parameters and the parameters are updated to reflect default values chosen when defining the viewshed layer.  The viewshed center points list is the list of points to find the viewshed from and the parameters define things like the target height and the upper and lower terrain limits to calculate the viewshed for. The units are relative to the terrain elevation so to get a viewshed for the surface of the land you would set the TargetHt to 0.0 and the upper and lower limits each to 0.0. If the Clipped Viewshed flag is specified then the terrain on the output layer will indicate if a point can see at least one of the center points at the given target height (if the center point is on the terrain), below the lower terrain limit or above the target height.
            out GM_Layer_t aViewShedLayer        // The calculated viewshed layer which includes terrain data
        )
        {
            // Null parameters give Error_InvalidParam and a null output layer without calling the
            // SDK.
            if (aViewShedParams == null)
            {
                aViewShedLayer = null;
                return GM_Error_t32.Error_InvalidParam;
            }

            IntPtr umLayer = IntPtr.Zero;
            if (aLayer != null)
            {
                umLayer = aLayer.Handle;
            }
            GM_ViewShedParams_um params_um = aViewShedParams.ToUMParams();
            IntPtr params_umPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_ViewShedParams_um)));
            Marshal.StructureToPtr(params_um, params_umPtr, false);

            IntPtr viewShedLayerHandle;
            GM_Error_t32 error = GM_DLLImports.GM_CalcViewShed(umLayer, params_umPtr, out viewShedLayerHandle);
            // The parameters are read back because the SDK fills in defaults it chose. The caller
            // does not see this, because aViewShedParams is passed by value and only the local
            // reference is replaced.
            aViewShedParams = new GM_ViewShedParams_t((GM_ViewShedParams_um)Marshal.PtrToStructure(params_umPtr, typeof(GM_ViewShedParams_um)));
            Marshal.DestroyStructure(params_umPtr, typeof(GM_ViewShedParams_um));
            Marshal.FreeCoTaskMem(params_umPtr);
            // Wrapped unconditionally, so on failure aViewShedLayer may wrap a zero handle instead
            // of being null.
            aViewShedLayer = new GM_Layer_t(viewShedLayerHandle, true);

            return error;
        }
        // This function will take the input elevation data layer and create a binary shapefile
        // area for each different elevation region in the layer, where the grid slope and elevation
        // is similar within the overrall region.  This routine is available in Global Mapper 13 or 
        // greater.
        public static GM_Error_t32 GenerateAreasFromEqualValues(
            GM_Layer_t aLayer,                     // Input terrain layer
            GM_EqualValueAreaSetup_t aSetup,       // The input parameters used to determine the areas to generate
            out GM_Layer_t aCreatedLayer           // Returns a handle to the area vector layer being created as it 
                                                   // calculates the areas from equal values, if this returns non-NULL 
                                                   // then it must be freed with GM_FreeLayerHandle when you are 
                                                   // done using it.  You can then use CreateVectorLayerFromMem to create a vector layer 
                                                   // from the area shape file that was generated.  If analyze from 
                                                   // spec is set then as this process runs, aCreatedLayer will 
                                                   // contain a partial set of the area polygons up until the rectangle 
                                                   // has been analyzed.
        )
        {
            // Assigned first so the out parameter is set on the early-return path.
            aCreatedLayer = null;
            if (aSetup == null)
            {
                return GM_Error_t32.Error_InvalidParam;
            }
            IntPtr umLayer = IntPtr.Zero;
            if (aLayer != null)
            {
                umLayer = aLayer.Handle;
            }
            GM_EqualValueAreaSetup_um setup_um = aSetup.ToUMParams();
            IntPtr setup_umPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_EqualValueAreaSetup_um)));
            Marshal.StructureToPtr(setup_um, setup_umPtr, false);

            IntPtr createdLayer;
            GM_Error_t32 error = GM_DLLImports.GM_GenerateAreasFromEqualValues(umLayer, setup_umPtr, out createdLayer);
            Marshal.DestroyStructure(setup_umPtr, typeof(GM_EqualValueAreaSetup_um));
            Marshal.FreeCoTaskMem(setup_umPtr);
            Marshal.FreeCoTaskMem(setup_um.umColorList);
            // The created layer is wrapped even if the handle is zero, so callers should check the
            // returned error.
            aCreatedLayer = new GM_Layer_t(createdLayer, true);

            return error;
        }
        // This function calculates the amount of earth that would need to be removed to excavate along the given
        // input line to the elevations specified for each input point.  This can be used to compare multiple
        // lines and locations during the planning process to find the cheapest route to excavate along the
        // lines specified.  The volume is returned in cubic meters.
        public static GM_Error_t32 CalcVolumeAlongLine(
            GM_Layer_t aLayer,                          // The elevation layer for the terrain to analyze
            GM_LineVolumeParams_t aVolumeParams,       // The input parameters to use when generating the volume report
            out double aCutVolume,
            out double aFillVolume
        )
        {
            // The cut heights must pair one-to-one with the line points. For example, 5 points
            // need 5 cut heights; otherwise the method returns Error_InvalidParam with zero
            // volumes.
            if (aVolumeParams == null || aVolumeParams.mCutHeights == null || aVolumeParams.mPoints == null || aVolumeParams.mPoints.Length != aVolumeParams.mCutHeights.Length)
            {
                aCutVolume = 0;
                aFillVolume = 0;
                return GM_Error_t32.Error_InvalidParam;
            }
            GM_LineVolumeParams_um params_um = aVolumeParams.ToUMParams();
            IntPtr params_umPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_LineVolumeParams_um)));
            Marshal.StructureToPtr(params_um, params_umPtr, false);

            IntPtr layerHandle = IntPtr.Zero;
            if (aLayer != null)
            {
                layerHandle = aLayer.Handle;
            }

            GM_Error_t32 error = GM_DLLImports.GM_CalcVolumeAlongLine(layerHandle, params_umPtr, out aCutVolume, out aFillVolume);

            // The wrapper block and the two native arrays made by ToUMParams are freed after the
            // call.
            Marshal.FreeCoTaskMem(params_umPtr);
            Marshal.FreeCoTaskMem(params_um.umPoints);
            Marshal.FreeCoTaskMem(params_um.umCutHeights);

            return error;
        }

        // This function calculates the amount of earth that would need to be removed to excavate inside
        // the area that the user specifies as points to the terrain elevations chosen.
        // The volume is returned in cubic meters.
        public static GM_Error_t32 CalcVolumeOfArea(
            GM_Layer_t aLayer,                         // The terrain layer that contains the elevation data
            GM_AreaVolumeParams_t aVolumeParams,           // The terrain specification (minimum, maximum if any, and slope choice)
            out double aCutVolume,
            out double aFillVolume
        )
        {
            // Null parameters give Error_InvalidParam with zero volumes. A null layer is passed to
            // the SDK as a zero handle.
            if (aVolumeParams == null)
            {
                aCutVolume = 0;
                aFillVolume = 0;
                return GM_Error_t32.Error_InvalidParam;
            }
            IntPtr layerHandle = IntPtr.Zero;
            if (aLayer != null)
            {
                layerHandle = aLayer.Handle;
            }
            GM_AreaVolumeParams_um params_um = aVolumeParams.ToUMParams();
            IntPtr params_umPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_AreaVolumeParams_um)));
            Marshal.StructureToPtr(params_um, params_umPtr, false);

            GM_Error_t32 error = GM_DLLImports.GM_CalcVolumeOfArea(layerHandle, params_umPtr, out aCutVolume, out aFillVolume);

            if (params_umPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(params_umPtr);
            }
            // The point array allocated during conversion is freed here, and the local copy is
            // cleared afterwards.
            if (params_um.umPoints != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(params_um.umPoints);
                params_um.umPoints = IntPtr.Zero;
            }

            return error;
        }
        /// <summary>
        /// Single-layer form of GenerateContoursEx. A null layer goes out as an empty list, which
        /// per the parameter note means all loaded layers.
        /// </summary>
        public static GM_Error_t32 GenerateContours(
            GM_Layer_t aLayer,                      // input elevation layer, NULL to use all loaded layers
            GM_ContourParams_t aContourParms,      // The input parameters used to generate the contours
            out GM_Layer_t aContourLayer           // The generated contours as a temporary layer
        )
        {
            IntPtr layerListPtr = IntPtr.Zero;
            UInt32 layerCount = 0;
            if (aLayer != null)
            {
                // One layer is sent as a one-entry handle array so both contour methods share the
                // same native entry point.
                layerCount = 1;
                layerListPtr = Marshal.AllocCoTaskMem(IntPtr.Size);
                Marshal.StructureToPtr(aLayer.Handle, layerListPtr, false);
            }

            // _Size is set on the caller's struct before the call. Because it is passed by ref,
            // the SDK can update the struct in place.
            aContourParms._Size = Convert.ToUInt32(Marshal.SizeOf(typeof(GM_ContourParams_t)));

            IntPtr layerPtr;
            GM_Error_t32 result = GM_DLLImports.GM_GenerateContoursEx(
                layerListPtr,
                layerCount,
                ref aContourParms,
                out layerPtr
            );
            aContourLayer = new GM_Layer_t(layerPtr, true);
            if (aLayer != null)
            {
                Marshal.FreeCoTaskMem(layerListPtr);
            }
            return result;
        }

        // This function is just like the GM_GenerateContours but allows you to
        // specify a list of layers instead of just a single layer.  If the aScaleToMeters
        // parameter in the setup structure is 1.0 then the layers all must be in projected
        // coordinates with a projection based on the same datum.
        public static GM_Error_t32 GenerateContoursEx(
            GM_LayerList_t aLayerList,            // input list of elevation layer, NULL to use all loaded layers
            GM_ContourParams_t aContourParms,      // The input parameters used to generate the contours
            out GM_Layer_t aContourLayer           // The generated contours as a temporary layer
        )
        {
            // A null list passes a null pointer and a count of 0, which the parameter note
            // describes as using all loaded layers.
            IntPtr layerListPtr = IntPtr.Zero;
            UInt32 layerCount = 0;
            if (aLayerList != null)
            {
                layerCount = Convert.ToUInt32(aLayerList.Count);
                layerListPtr = Marshal.AllocCoTaskMem(IntPtr.Size * aLayerList.Count);
                for (int i = 0; i < aLayerList.Count; i++)
                {
                    IntPtr Dest = Types.GM_Constants.PointerAdd(layerListPtr, IntPtr.Size * i);
                    Marshal.StructureToPtr(aLayerList[i].Handle, Dest, false);
                }
            }

            aContourParms._Size = Convert.ToUInt32(Marshal.SizeOf(typeof(GM_ContourParams_t)));

            IntPtr layerPtr;
            GM_Error_t32 result = GM_DLLImports.GM_GenerateContoursEx(
                layerListPtr,
                layerCount,
                ref aContourParms,
                out layerPtr
            );
            aContourLayer = new GM_Layer_t(layerPtr, true);
            if (aLayerList != null)
            {
                Marshal.FreeCoTaskMem(layerListPtr);
            }
            return result;
        }
        public static GM_Error_t32 GenerateDensityGrid(
            GM_Layer_t aPointLayer,                   // The input layer containing the sample data points
            GM_DensityGridParams_t aGridParams,       // The input grid parameters
            out GM_Layer_t aGridLayer                 // The created grid layer if there is an error or no data generated then this will be NULL as well. This layer will 
                                                      // contain the grid of density data 
        )
        {
            // aGridParams is marshalled by its own runtime type into a temporary block. The block
            // is freed right after the call.
            IntPtr paramsPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(aGridParams));
            Marshal.StructureToPtr(aGridParams, paramsPtr, false);

            IntPtr gridLayerPtr;
            GM_Error_t32 error = GM_DLLImports.GM_GenerateDensityGrid(aPointLayer.Handle, paramsPtr, out gridLayerPtr);
            Marshal.FreeCoTaskMem(paramsPtr);

            // A zero handle gives a null output instead of a wrapper, regardless of the error
            // code.
            if (gridLayerPtr == IntPtr.Zero)
            {
                aGridLayer = null;
                return error;
            }

            aGridLayer = new GM_Layer_t(gridLayerPtr, true);
            return error;
        }

        // This function takes the texture mapping setup information passed in aGridSetup to create an
        // elevation grid layer more correctly than GM_GenerateElevationGrid described above. This uses a 
        // quad tree structure to generate the grid and can handle very large datasets.

        public static GM_Error_t32 GenerateElevationGrid(
            GM_LayerList_t aLayerList,        // The list of layers to use to generate the grid
            GM_GridGenSetup_t aGridSetup,     // The input grid parameters
            out GM_Layer_t aGridLayer,        // Output combined grid layer
            out GM_Layer_t aTinLayer          // The returned TIN layer that was used for assigning the vertex points to triangles in 3d space
        )
        {
            IntPtr layerListPtr = IntPtr.Zero;
            UInt32 layerCount = 0;
            if (aLayerList != null)
            {
                layerCount = Convert.ToUInt32(aLayerList.Count);
                layerListPtr = Marshal.AllocCoTaskMem(IntPtr.Size * aLayerList.Count);
                for (int i = 0; i < aLayerList.Count; i++)
                {
                    IntPtr Dest = Types.GM_Constants.PointerAdd(layerListPtr, IntPtr.Size * i);
                    Marshal.StructureToPtr(aLayerList[i].Handle, Dest, false);
                }
            }

            GM_GridGenSetup_um gridSetup = aGridSetup.ToUMGridGenSetup();
            // One pointer-sized slot is allocated for the SDK to write the TIN layer handle into.
            // It is read after the call and then freed.
            IntPtr tinLayerPtr = Marshal.AllocCoTaskMem(IntPtr.Size);

            GM_Error_t32 result = GM_DLLImports.GM_GenerateElevationGrid(
                layerListPtr,
                layerCount,
                ref gridSetup,
                out IntPtr gridLayerPtr,
                tinLayerPtr);
            aGridLayer = new GM_Layer_t(gridLayerPtr, true);

            // Reads the handle the SDK stored in the slot. A zero value means no TIN layer was
            // returned.
            IntPtr tempPtr = Marshal.ReadIntPtr(tinLayerPtr); // dereference the pointer
            if (tempPtr == IntPtr.Zero)
            {
                aTinLayer = null;
            }
            else
            {
                aTinLayer = new GM_Layer_t(tempPtr, true);
            }
            if (tinLayerPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(tinLayerPtr);
            }
            if (aLayerList != null)
            {
                Marshal.FreeCoTaskMem(layerListPtr);
            }
            return result;
        }

        // This function takes the texture mapping setup information passed in aGridSetup to create an
        // elevation grid layer more correctly than GM_GenerateElevationGrid described above. This uses a 
        // quad tree structure to generate the grid and can handle very large datasets.
        public static GM_Error_t32 GenerateElevationGrid(
            GM_LayerList_t aLayerList,        // The list of layers to use to generate the grid
            GM_GridGenSetup_t aGridSetup,     // The input grid parameters
            out GM_Layer_t aGridLayer         // Output combined grid layer
        )
        {
            IntPtr layerListPtr = IntPtr.Zero;
            UInt32 layerCount = 0;
            if (aLayerList != null)
            {
                layerCount = Convert.ToUInt32(aLayerList.Count);
                layerListPtr = Marshal.AllocCoTaskMem(IntPtr.Size * aLayerList.Count);
                for (int i = 0; i < aLayerList.Count; i++)
                {
                    IntPtr Dest = Types.GM_Constants.PointerAdd(layerListPtr, IntPtr.Size * i);
                    Marshal.StructureToPtr(aLayerList[i].Handle, Dest, false);
                }
            }

            GM_GridGenSetup_um gridSetup = aGridSetup.ToUMGridGenSetup();

            // IntPtr.Zero is passed for the TIN slot, so no TIN layer is requested.
            GM_Error_t32 result = GM_DLLImports.GM_GenerateElevationGrid(
                layerListPtr,
                layerCount,
                ref gridSetup,
                out IntPtr gridLayerPtr,
                IntPtr.Zero
            );
            aGridLayer = new GM_Layer_t(gridLayerPtr, true);
            if (aLayerList != null)
            {
                Marshal.FreeCoTaskMem(layerListPtr);
            }
            return result;
        }
        // This function creates a roughness grid based on the landcover settings passed as
        // part of the input grid definition parameters.  These settings define what landcover
        // features to include in the grid, and the width in the ground units that they should
        // be rasterized to.
        public static GM_Error_t32 GenerateRoughnessGrid(
            GM_Layer_t aLandCoverLayer,                 // An input landcover vector data set
            GM_RoughnessGridParams_t aGridParams,   // The input parameters to define the grid spacing, feature widths, etc...
            out GM_Layer_t aGridLayer,                  // If no error, holds the number grid representing the roughness data for the input
            Object aReserved                                // must be NULL for this version
        )
        {
            // aLandCoverLayer is required; its Handle is read without a null check.
            GM_RoughnessGridParams_um gridParams = aGridParams.ToUMRough();
            GM_Error_t32 error = GM_DLLImports.GM_GenerateRoughnessGrid(
                   aLandCoverLayer.Handle,
                   ref gridParams,
                   out IntPtr outputLayerPtr,
                   IntPtr.Zero);
            if (outputLayerPtr == IntPtr.Zero)
            {
                aGridLayer = null;
                return error;
            }

            aGridLayer = new GM_Layer_t(outputLayerPtr, true);
            return error;
        }
        // This function creates a watershed based on the set of input elevation layers.
        // The watershed created will be fully contained within the set of input elevation layers
        // given the specified parameters.
        public static GM_Error_t32 GenerateWatershed(
            GM_LayerList_t aLayerList,              // The input elevation layers to use (must be at least 1)
            GM_WatershedParams_t aWatershedParams,     // The settings that define the details of how the input parameters should be used
            out GM_Layer_t aStreamLayer,                // Output, generated stream vector layer
            out GM_Layer_t aDrainageAreaLayer,          // Output, generated drainage area vector layer
            object aReserved                                // must be NULL for this version
        )
        {
            IntPtr layerListPtr = IntPtr.Zero;
            UInt32 layerCount = 0;
            if (aLayerList != null)
            {
                // A non-null but empty list is rejected. A null list is passed through as a null
                // pointer with a count of 0.
                if (aLayerList.Count == 0)
                {
                    aStreamLayer = null;
                    aDrainageAreaLayer = null;
                    return GM_Error_t32.Error_InvalidParam;
                }
                layerCount = Convert.ToUInt32(aLayerList.Count);
                layerListPtr = Marshal.AllocCoTaskMem(IntPtr.Size * aLayerList.Count);
                for (int i = 0; i < aLayerList.Count; i++)
                {
                    IntPtr Dest = Types.GM_Constants.PointerAdd(layerListPtr, IntPtr.Size * i);
                    Marshal.StructureToPtr(aLayerList[i].Handle, Dest, false);
                }
            }
            GM_Error_t32 error = GM_DLLImports.GM_GenerateWatershed(
                   layerListPtr,
                   layerCount,
                   ref aWatershedParams,
                   out IntPtr outputStreamLayerPtr,
                   out IntPtr outputDrainageLayerPtr,
                   IntPtr.Zero);
            // Each output is null when its handle is zero. Otherwise it is wrapped, independently
            // of the other output.
            if (outputStreamLayerPtr == IntPtr.Zero)
            {
                aStreamLayer = null;
            }
            else
            {
                aStreamLayer = new GM_Layer_t(outputStreamLayerPtr, true);
            }
            if (outputDrainageLayerPtr == IntPtr.Zero)
            {
                aDrainageAreaLayer = null;
            }
            else
            {
                aDrainageAreaLayer = new GM_Layer_t(outputDrainageLayerPtr, true);
            }
            if (aLayerList != null)
            {
                Marshal.FreeCoTaskMem(layerListPtr);
            }
            return error;
        }

        // This function computes the elevation profile along a line from the start to the end point
        // given as well as all actual sample points taken by the layer when returning elevation data.
        // This can be provided as input to another application or used for displaying an elevation
        // profile for a given line.  The aElevList output can be set to null if you only want to get
        // a list of sample positions along the line, and it can be at a different size than the
        // number of input elevations you are trying to retrieve along the line.
        public static GM_Error_t32 GetPathProfile(
            GM_Layer_t aLayer,                    // The input elevation layer to use to generate the elevation profile
            Double aStartX, Double aStartY,           // The start coordinates defining the beginning of the line to profile in the projection of the layer
            Double aEndX, Double aEndY,               // The end coordinates defining the end of the line to profile in the projection of the layer
            out float[] aElevList,               // Output list of elevations along the input line that defines the profile
            UInt32 aListSize,                     // The maximum number of elevations to return in the given aElevList
            float aDfltElev                    // The default elevation to use if the layer has no data for any given sample location
        )
        {
            // The buffer holds aListSize floats, 4 bytes each. For example, 100 samples need 400
            // bytes.
            IntPtr elevListPtr = Marshal.AllocCoTaskMem(Convert.ToInt32(aListSize) * Marshal.SizeOf(typeof(float)));
            IntPtr layerHandle = IntPtr.Zero;
            if (aLayer != null)
            {
                layerHandle = aLayer.Handle;
            }
            GM_Error_t32 error =
                GM_DLLImports.GM_GetPathProfile(
                    layerHandle, aStartX, aStartY,
                    aEndX, aEndY,
                    elevListPtr,
                    aListSize,
                    aDfltElev
                );
            // On error the buffer is freed and aElevList is null. No partial profile is returned.
            if (error != GM_Error_t32.Error_None)
            {
                aElevList = null;
                Marshal.FreeCoTaskMem(elevListPtr);
                return error;
            }

            // The managed array always has exactly aListSize entries, the full requested count.
            aElevList = new float[aListSize];
            for (int i = 0; i < aListSize; i++)
            {
                IntPtr pDest = Types.GM_Constants.PointerAdd(elevListPtr, i * Marshal.SizeOf(typeof(float)));
                aElevList[i] = (float)Marshal.PtrToStructure(pDest, typeof(float));
            }
            Marshal.FreeCoTaskMem(elevListPtr);
            return error;
        }

        // This function computes the elevation profile along a given line (and additional offset
        // positions as specified in aParam) and optionally checks for line of sight between the input
        // line and the defined target objects.  If not buildings are defined for the input line of
        // sight, then the result of this operation is like the GM_GetPathProfile function except
        // the object outlines and heights are returned instead of elevations.
        public static GM_Error_t32 GetPathProfileLOS(
            GM_Layer_t aLayer,                   // The input elevation layer used to generate the profile
            ref GM_PathProfileLOSParams_t aParams // The input settings and output results
        )
        {
            if (aParams == null)
            {
                return GM_Error_t32.Error_InvalidParam;
            }

            // Inputs go to native memory. After the call the whole struct is read back, and
            // GetOutputs copies the results into aParams.
            GM_PathProfileLOSParams_um umParams = aParams.ToUMParams();
            IntPtr umParamsPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_PathProfileLOSParams_um)));
            Marshal.StructureToPtr(umParams, umParamsPtr, false);

            // aLayer is required here; a null layer throws before the SDK is called.
            GM_Error_t32 error = GM_DLLImports.GM_GetPathProfileLOS(aLayer.Handle, umParamsPtr);

            umParams = (GM_PathProfileLOSParams_um)Marshal.PtrToStructure(umParamsPtr, typeof(GM_PathProfileLOSParams_um));
            aParams.GetOutputs(umParams);

            Marshal.FreeCoTaskMem(umParamsPtr);
            return error;
        }
        // This function computes the elevation profile along a given line (and additional offset
        // positions as specified in aParam) and optionally checks for line of sight between the input
        // line and the defined target objects.  If not buildings are defined for the input line of
        // sight, then the result of this operation is like the GM_GetPathProfile function except
        // the object outlines and heights are returned instead of elevations.
        public static GM_Error_t32 GetPathProfileLOSEx(
            GM_LayerList_t aLayerList,            // The input list of elevation or building layers used to generate the profile 
            ref GM_PathProfileLOSParams_t aParams // The input settings and output results
        )
        {
            if (aParams == null)
            {
                return GM_Error_t32.Error_InvalidParam;
            }
            IntPtr layerListPtr = IntPtr.Zero;
            uint layerCount = 0;
            if (aLayerList != null)
            {
                layerCount = Convert.ToUInt32(aLayerList.Count);
                layerListPtr = Marshal.AllocCoTaskMem(IntPtr.Size * aLayerList.Count);
                for (int i = 0; i < aLayerList.Count; i++)
                {
                    IntPtr Dest = Types.GM_Constants.PointerAdd(layerListPtr, IntPtr.Size * i);
                    Marshal.StructureToPtr(aLayerList[i].Handle, Dest, false);
                }
            }

            GM_PathProfileLOSParams_um umParams = aParams.ToUMParams();
            IntPtr umParamsPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_PathProfileLOSParams_um)));
            Marshal.StructureToPtr(umParams, umParamsPtr, false);

            // A null layer list goes out as a null pointer with a count of 0.
            GM_Error_t32 error = GM_DLLImports.GM_GetPathProfileLOSEx(layerListPtr, layerCount, umParamsPtr);

            umParams = (GM_PathProfileLOSParams_um)Marshal.PtrToStructure(umParamsPtr, typeof(GM_PathProfileLOSParams_um));
            aParams.GetOutputs(umParams);

            Marshal.FreeCoTaskMem(umParamsPtr);
            if (aLayerList != null)
            {
                Marshal.FreeCoTaskMem(layerListPtr);
            }
            return error;
        }
        public static GM_Error_t32 MapCatalogAddFile(GM_Layer_t aCatalogLayer, String aFilename)
        {
            if (aCatalogLayer == null)
            {
                return GM_Error_t32.Error_InvalidParam;
            }
            return GM_DLLImports.GM_MapCatalogAddFile(aCatalogLayer.Handle, aFilename);
        }
        public static GM_Error_t32 MapCatalogAddLayer(GM_Layer_t aCatalogLayer, GM_Layer_t aMapLayer)
        {
            if (aCatalogLayer == null)
            {
                return GM_Error_t32.Error_InvalidParam;
            }
            // Only the catalog is null-checked. aMapLayer must be non-null, because its Handle is
            // read directly.
            return GM_DLLImports.GM_MapCatalogAddLayer(aCatalogLayer.Handle, aMapLayer.Handle);
        }
        /// <summary>
        /// Creates an empty map catalog layer. It returns null instead of throwing when the SDK
        /// returns a zero handle.
        /// </summary>
        public static GM_Layer_t MapCatalogCreate(String aDescription, GM_Projection_t aProj)
        {
            IntPtr umProjPtr = IntPtr.Zero;
            if (aProj != null)
            {
                GM_Projection_um umProj = aProj.ToUMProj();
                umProjPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Projection_um)));
                Marshal.StructureToPtr(umProj, umProjPtr, false);
            }
            IntPtr CatalogLayerPtr = GM_DLLImports.GM_MapCatalogCreate(aDescription, umProjPtr);
            if (aProj != null)
            {
                Marshal.FreeCoTaskMem(umProjPtr);
            }
            if (CatalogLayerPtr == IntPtr.Zero)
            {
                return null;
            }
            return new GM_Layer_t(CatalogLayerPtr, true);
        }
        public static GM_Error_t32 MapCatalogDisableMap(
            GM_Layer_t aCatalogLayer,             // The input catalog layer
            uint aMapIndex,                            // Index of map to toggle (0 based index)
            bool aDisable)                             // Whether or not to disable the given map
        {
            if (aCatalogLayer == null)
            {
                return GM_Error_t32.Error_InvalidParam;
            }
            return GM_DLLImports.GM_MapCatalogDisableMap(aCatalogLayer.Handle, aMapIndex, Convert.ToByte(aDisable));
        }
        public static GM_Error_t32 MapCatalogGetInfo(GM_Layer_t aCatalogLayer, out GM_MapCatalogInfo_t aCatalogInfo)
        {
            // Assigned before the null check so the out parameter is set on every path.
            aCatalogInfo = new GM_MapCatalogInfo_t();

            if (aCatalogLayer == null)
            {
                return GM_Error_t32.Error_InvalidParam;
            }
            // _Size must be set before the SDK fills in the struct.
            aCatalogInfo._Size = Convert.ToUInt32(Marshal.SizeOf(typeof(GM_MapCatalogInfo_t)));

            return GM_DLLImports.GM_MapCatalogGetInfo(aCatalogLayer.Handle, out aCatalogInfo);
        }

        public static GM_LayerInfo_t MapCatalogGetMapInfo(
            GM_Layer_t aCatalogLayer,             // The input catalog layer
            uint aMapIndex                             // Index of map to get information about (0 based index)
        )
        {
            if (aCatalogLayer == null)
            {
                return null;
            }

            IntPtr src = GM_DLLImports.GM_MapCatalogGetMapInfo(aCatalogLayer.Handle, aMapIndex);

            // The returned pointer is read without a null check, so a zero pointer from the SDK
            // would make PtrToStructure fail.
            return new GM_LayerInfo_t((GM_LayerInfo_um)Marshal.PtrToStructure(src, typeof(GM_LayerInfo_um)));
        }
        public static GM_Error_t32 MapCatalogChangeMapOrder(GM_Layer_t aCatalogLayer, uint aCurMapIndex, uint aNewMapIndex, int aNumMapsToMove, object aReserved)
        {
            if (aCatalogLayer == null)
            {
                return GM_Error_t32.Error_InvalidParam;
            }
            return GM_DLLImports.GM_MapCatalogChangeMapOrder(aCatalogLayer.Handle, aCurMapIndex, aNewMapIndex, aNumMapsToMove, IntPtr.Zero);
        }
        public static GM_Error_t32 MapCatalogRemoveMap(GM_Layer_t aCatalogLayer, uint aMapIndex)
        {
            if (aCatalogLayer == null)
            {
                return GM_Error_t32.Error_InvalidParam;
            }
            return GM_DLLImports.GM_MapCatalogRemoveMap(aCatalogLayer.Handle, aMapIndex);
        }
        public static GM_Error_t32 MapCatalogSave(GM_Layer_t aCatalogLayer, String aFilename)
        {
            if (aCatalogLayer == null)
            {
                return GM_Error_t32.Error_InvalidParam;
            }
            return GM_DLLImports.GM_MapCatalogSave(aCatalogLayer.Handle, aFilename);
        }
        // This function updates the display settings for a given map catalog
        public static GM_Error_t32 MapCatalogSetDisplayInfo(
            GM_Layer_t aCatalogLayer,                                // The input catalog layer
            GM_MapCatalogDisplayType_t8 aDisplayType,            // The display type to set for the catalog
            Double aDisplayValue,                                // The main display value to associate with the catalog as a new setting
            Double aDisplayValue2,                               // The secondary display value to associate with the catalog as a new setting
            bool aHideBounds)                                   // Whether or not to disable drawing the catalog outline in the normal vector draw mode
        {
            if (aCatalogLayer == null)
            {
                return GM_Error_t32.Error_InvalidParam;
            }
            return GM_DLLImports.GM_MapCatalogSetDisplayInfo(
                aCatalogLayer.Handle,
                aDisplayType,
                aDisplayValue, aDisplayValue2,
                Convert.ToByte(aHideBounds));
        }
        // This function updates the display settings for a given map in a catalog
        public static GM_Error_t32 MapCatalogSetMapOption(
            GM_Layer_t aCatalogLayer,                 // The input catalog layer
            UInt32 aMapIndex,                         // The index (0 based) of the map to change the settings for.
            GM_MapCatalogMapOpt_t8 aMapOpt,          // The type of option to set for the given map
            GM_Projection_t aMapProj                  // The input projection for the given map
        )
        {
            if (aCatalogLayer == null)
            {
                return GM_Error_t32.Error_InvalidParam;
            }
            IntPtr umProjPtr = IntPtr.Zero;
            if (aMapProj != null)
            {
                GM_Projection_um umProj = aMapProj.ToUMProj();
                umProjPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Projection_um)));
                Marshal.StructureToPtr(umProj, umProjPtr, false);
            }

            GM_Error_t32 error = GM_DLLImports.GM_MapCatalogSetMapOption(aCatalogLayer.Handle, aMapIndex, aMapOpt, umProjPtr);
            if (aMapProj != null)
            {
                Marshal.FreeCoTaskMem(umProjPtr);
            }
            return error;
        }

        // This function creates a buffer area vector data layer representing the region within the given
        // aBufferDistance in meters of the indicated feature.  The area is returned as the top polygon
        // in the vector layer aBufferLayer.  If aBufferLayer is NULL, then a temporary layer is
        // created with the output.  Note that any current contents of the buffer layer will be replaced
        // with the output.
        //
        // NOTE: For versions 6.01 or later, the algorithm now used in this function will avoid creating
        // overlapping polygons in the buffer layer. However, for this to work correctly with 
        // fairly complex polygons in the map, or buffers that are much larger (or smaller) than 
        // features in the original layer, aFeatureLayer map should be re-projected to a 
        // projection in units of feet or meters for greater accuracy.  If you can't or
        // don't want to re-project the feature layer either of these sectings can be increased
        // using the following settings.  Increasing either of these will cause the code
        // to use a more expensive algorithm to generate an output with buffer areas properly
        // combined together.
        //
        //    GM_SetMiscOption(GMO_BUFFER_MAX_COMBINED_SEGMENTS, 100000)
        //    GM_SetMiscOption(GMO_BUFFER_COMBINE_AREA_GRID_FEET, 50);
        //
        // GMO_BUFFER_MAX_COMBINED_SEGMENTS is the limit use expensive algorithm which ensures
        // the output buffer has no overlapping areas.  Default limit is 50000 combined segments
        // which keeps it close to Global Mapper FLE version performance levels.  
        //
        // GMO_BUFFER_COMBINE_AREA_GRID_FEET is the area inside of which to combine buffer features.
        // Default is 15 feet which is fine for most layers in Geographic, decimal deg or other 
        // small coordinate unit projections.  Set this to a larger number if your layer is not using
        // meters or feet.  If your layer is in "projected" coordinates with feet as units then
        // you may wish to increase this to several hundred feet
        public static GM_Error_t32 CreateBufferArea(
            GM_Layer_t aFeatureLayer,                 // input feature layer
            GM_FeatureClassType_t8 aFeatureClassType,// feature class type to use for selecting feature in the layer
            uint aFeatureIndex,                          // feature index to use for creating the buffer
            Double aBufferDistance,                      // distance in meters outside of which point is considered to be outside the buffer area
            GM_Layer_t aBufferLayer                   // output buffer area layer
        )
        {
            // Both layers are dereferenced without null checks.
            return GM_DLLImports.GM_CreateBufferArea(
                aFeatureLayer.Handle,
                aFeatureClassType,
                aFeatureIndex,
                aBufferDistance,
                aBufferLayer.Handle
            );
        }
        public static GM_Error_t32 CreateS63UserPermitFile(String aFilename)
        {
            return GM_DLLImports.GM_CreateS63UserPermitFile(aFilename);
        }

        public static String GetFilterString()
        {
            return Marshal.PtrToStringAnsi(GM_DLLImports.GM_GetFilterString());
        }

        public static String GetMACAddress()
        {
            return Marshal.PtrToStringAnsi(GM_DLLImports.GM_GetMACAddress());
        }
        // This routine gets the current value for one of the various miscellaneous options in Global Mapper
        // that can be set.  For settings that are an integer type the updated value is returned.  For settings
        // that are strings or other types pass NULL for aType and an pointer to the raw value is returned.
        // For string values you can pass a .net string type as the aType value.
        public static Object GetMiscOption(GM_MiscOpt_t32 aOpt, Type aType, object aReserved)
        {
            // The SDK returns a pointer to the raw option value. aType decides how it is read.
            IntPtr option = GM_DLLImports.GM_GetMiscOption(aOpt, IntPtr.Zero);

            if (aType == null)
            {
                // With no type, only the first byte at the pointer is returned, which covers
                // byte-sized options.
                return Marshal.ReadByte(option);
            }
            else if (aType == typeof (string))
            {
                return Marshal.PtrToStringAnsi(option);
            }
            return Marshal.PtrToStructure(option, aType);
        }

        public static DateTime GetSDKBuildDate()
        {
            UInt32 timeVal = GM_DLLImports.GM_GetSDKBuildDate();
            // The SDK returns seconds since 1970-01-01. For example, 86400 gives 1970-01-02. The
            // DateTime Kind is Unspecified.
            return new DateTime(1970, 01, 01).AddSeconds(timeVal);
        }
        public static UInt32 GetSDKVersion()
        {
            return GM_DLLImports.GM_GetSDKVersion();
        }

        public static bool IsRegistered()
        {
            return Convert.ToBoolean(GM_DLLImports.GM_IsRegistered());
        }
        public static GM_Error_t32 SelectFile(out String aFilename, String aFilterStr, String aInitialDir, IntPtr aParentWnd)
        {
            // The buffer has a capacity of 260 characters for the returned path.
            StringBuilder sb = new StringBuilder(260);
            GM_Error_t32 result = GM_DLLImports.GM_SelectFile(sb, aFilterStr, aInitialDir, aParentWnd);
            aFilename = sb.ToString();

            return result;
        }
        public static GM_Error_t32 SetLicenseKey(String aXmlKeyStr, object aReserved)
        {
            return GM_DLLImports.GM_SetLicenseKey(aXmlKeyStr, IntPtr.Zero);
        }
        public static void SetMemoryLimit(UInt32 aMemoryLimit)
        {
            GM_DLLImports.GM_SetMemoryLimit(aMemoryLimit);
        }
        public static void SetMessageCallback(GM_MessageCallbackDef aCallBackFunc)
        {
            GM_DLLImports.GM_SetMessageCallback(aCallBackFunc);
        }
        public static void SetMessageCallbackEx(
            GM_MessageCallbackDef aCallBackFunc,
            bool aThreadLocal,
            object aReserved
        )
        {
            GM_DLLImports.GM_SetMessageCallbackEx(aCallBackFunc, Convert.ToByte(aThreadLocal), IntPtr.Zero);
        }
        // For settings that are byte values you can just pass an integer as your return type.
        // For settings that require a .net string type, you may also specify that type as the aType value to get a return of that type.
        public static Byte SetMiscOption(
          GM_MiscOpt_t32 aOpt,
          Byte aNewValue
        )
        {
            return GM_DLLImports.GM_SetMiscOption(aOpt, aNewValue);
        }
        public static object SetMiscOptionEx(
            GM_MiscOpt_t32 aOpt,
            object aNewValue,
            object aReserved
        )
        {
            IntPtr value = IntPtr.Zero;

            IntPtr valuePtr;

            if (aNewValue != null)
            {
                // Strings are passed directly and the SDK's reply is read back as an ANSI string.
                if (aNewValue.GetType() == typeof(string))
                {
                    return Marshal.PtrToStringAnsi(GM_DLLImports.GM_SetMiscOptionEx(aOpt, (string)aNewValue, IntPtr.Zero));
                }
                else if ((aNewValue.GetType().BaseType == typeof (System.Enum))&&(Enum.GetUnderlyingType(aNewValue.GetType())==typeof(Byte)))
                {
                    return Convert.ChangeType(
                        (int)GM_DLLImports.GM_SetMiscOptionEx(aOpt, (IntPtr)Convert.ToInt64((byte)aNewValue), IntPtr.Zero),
                        Enum.GetUnderlyingType(aNewValue.GetType())
                    );
                }

                // Any other value type is copied into a temporary native block, and a pointer to
                // that block is passed.
                value = Marshal.AllocCoTaskMem(Marshal.SizeOf(aNewValue.GetType()));
                Marshal.StructureToPtr(aNewValue, value, false);
            }
            valuePtr = GM_DLLImports.GM_SetMiscOptionEx(aOpt, value, IntPtr.Zero);
            object outValue = null;
            if (valuePtr != IntPtr.Zero && aNewValue != null)
            {
                // The reply pointer is read back as the same type as the input value; a null
                // input gives no type to read it as, so null is returned.
                outValue = Marshal.PtrToStructure(valuePtr, aNewValue.GetType());
            }
            if (aNewValue != null)
            {
                Marshal.FreeCoTaskMem(value);
            }
            return outValue;
        }
        public static void SetProgressCallback(GM_ProgressCallbackFunc aCallbackFunc)
        {
            GM_DLLImports.GM_SetProgressCallback(aCallbackFunc);
        }

        // This tells the Global Mapper SDK what Unlock code to use to generate PDF files if
        // you are doing versions 3.01 and later of the QuickPDF library.  You can get your unlock
        // code with your purchase of QuickPDF from QuickSoft.
        public static GM_Error_t32 SetQuickPDFUnlockCode(
            String aUnlockCode                         // The input QuickPDF unlock code as a string
        )
        {
            return GM_DLLImports.GM_SetQuickPDFUnlockCode(aUnlockCode);
        }

        // This function sets the registry key to use for storing the SDK settings.  If this
        // function is not called the SDK will use the settings for Global Mapper as the
        // default location for settings, so this function should be used to have your customized
        // settings stored in a different place in the application registry.
        public static GM_Error_t32 SetRegistryKey(
            String aKeyName                     // Input name of your company, used for the registry setting
        )
        {
            return GM_DLLImports.GM_SetRegistryKey(aKeyName);
        }
        public static GM_Error_t32 SetSettingsFilePath(
            String aPathName                  // The path to where the registry settings XML file should be loaded
        )
        {
            return GM_DLLImports.GM_SetSettingsFilePath(aPathName);
        }
        // This adds a single area to a given vector data layer.
        // If the aLayer input is NULL the function will create a vector layer and 
        // return it in aLayer.  If aLayer is not NULL, then the input area will be
        // added to the layer if it is a vector data layer.
        public static GM_Error_t32 AddAreaToVectorLayer(
            GM_Layer_t aLayer,                      // Returned vector layer (if aLayerHandle was not NULL) or the layer to add the shape to, can be NULL to create a new vector layer containing just this shape
            GM_AreaFeature_t aArea,                       // The input shape to add to the layer
            GM_AddFeatureFlags_t8 aFlags                  // Flags to control the addition of new shapes
        )
        {
            if (aLayer == null)
            {
                return GM_Error_t32.Error_InvalidParam;
            }
            // Forwards to the layer's own method. A null layer gives Error_InvalidParam instead of
            // a new layer.
            return aLayer.AddAreaToVectorLayer(aArea, aFlags);
        }

        // Pass in a valid Global Mapper layer and this function will return the elevation
        // value at the specified X,Y location in the layers current projection.
        // If the specified X,Y position is not within the layers elevation grid,
        // then GM_NO_ELEVATION is returned.
        // It will not return the elevation of a Contour line, or the Z coordinate of any node in
        // a vector or LAS point data set.  If using a callback for getting the heights, this 
        // type of elevation may be available, by using the GM_GetLocationElevationEx call, which
        // allows you to pass a layer list, sorted by priority with elevations being taken from the
        // highest priority layer that covers the specified point.
        // If there are multiple tiles loaded at the specified X,Y, it will use the highest 
        // resolution data in the layer closest to the X,Y you specified.
        // This routine will work average the form of the map, so if you have enabled the flag
        // to draw it in 3D, the elevation values will return the 3D height of the terrain layer
        // at the specified X,Y.
        // In general, as you would expect, this call will always get the terrain height, regardless
        // of whether the layer is a grid layer, triangle layer, vector layer or LAZ or Combined Raster
        // and Vector Stack.  In all cases the elevation of the terrain will be fetched.  If you
        // enable LAZ derived elevations for ground using the option GMO_LAS_DERIVE_GROUND_ELEVATIONS
        // then this will include that information as well.
        public static GM_Error_t32 GetLocationElevation(
            GM_Layer_t aLayer,                                  // The input Global Mapper layer (can be NULL for callback)
            Double aXCoord, Double aYCoord,                     // An X,Y location in the layers current Projection
            out float aElev                                     // The returned elevation value, set this to GM_NO_ELEVATION if there is no elevation at the input X,Y position.
        )
        {
            // A null layer goes out as a zero handle, which the parameter note describes as the
            // callback case.
            IntPtr layerHandle = IntPtr.Zero;
            if (aLayer != null)
            {
                layerHandle = aLayer.Handle;
            }
            return GM_DLLImports.GM_GetLocationElevation(layerHandle, aXCoord, aYCoord, out aElev);
        }
        // Pass in a list of Global Mapper layers sorted by priority, where the first one in the list
        // is the layer with the highest priority.  The first layer in the list will have precedence 
        // when calculating the elevation at the specified location, followed by the second highest 
        // priority layer and so on.  This routine will work average the form of the map, so if you 
        // have enabled the flag to draw it in 3D, the elevation values will return the 3D height of 
        // the terrain layer at the specified X,Y.
        public static GM_Error_t32 GetLocationElevationEx(
            GM_LayerList_t aLayerList,                          // The list of layers to fetch the elevation from (highest priority first)
            Double aXCoord, Double aYCoord,                     // An X,Y location in the layers current Projection
            out float aElev                                     // The returned elevation value, set this to GM_NO_ELEVATION if there is no elevation at the input X,Y position.
        )
        {
            uint layerListLength;
            // A null list goes out as a null pointer with a count of 0.
            IntPtr layerListPtr = _LayerListToPtr(aLayerList, out layerListLength);
            GM_Error_t32 result = GM_DLLImports.GM_GetLocationElevationEx(layerListPtr, layerListLength, aXCoord, aYCoord, out aElev);
            Marshal.FreeCoTaskMem(layerListPtr);
            return result;
        }
        public static GM_OnlineSourceInfo_t[] GetAvailableOnlineSourceList()
        {
            uint entryCount;
            IntPtr srcPtr = GM_DLLImports.GM_GetAvailableOnlineSourceList(out entryCount);
            GM_OnlineSourceInfo_t[] sourceList = new GM_OnlineSourceInfo_t[entryCount];
            for (int i = 0; i < entryCount; i++)
            {
                IntPtr src = Types.GM_Constants.PointerAdd(srcPtr, i * Marshal.SizeOf(typeof(GM_OnlineSourceInfo_um)));
                sourceList[i] = new GM_OnlineSourceInfo_t((GM_OnlineSourceInfo_um)Marshal.PtrToStructure(src, typeof(GM_OnlineSourceInfo_um)));
            }
            return sourceList;
        }

        // Pass in a valid Global Mapper layer and this function will return the color
        // value at the specified X,Y location in the layers current projection.
        // If the specified X,Y position is not within any loaded image shape for that layer,
        // then alpha will be set to 0.
        public static GM_Error_t32 GetLocationColor(
            GM_Layer_t aLayer,                                  // The input Global Mapper layer (can be NULL for callback)
            Double aXCoord, Double aYCoord,                     // An X,Y location in the layers current Projection
            out GM_Color_t aColor                               // The returned color value for valid image shapes in a layer, alpha is 0 if the point is not in any image shape
        )
        {
            // A null layer gives Error_InvalidParam and a default colour.
            if (aLayer == null)
            {
                aColor = new GM_Color_t();
                return GM_Error_t32.Error_InvalidParam;
            }
            return GM_DLLImports.GM_GetLocationColor(aLayer.Handle, aXCoord, aYCoord, out aColor);
        }
        // This routine frees the memory associated with a given shape.  It is automatically
        // called when you use the GM_NextFeature iterate over the shapes returned, and then
        // your code must free the shape if needed.
        public static void FreeAreaFeature(ref GM_AreaFeature_t aAreaFeature)
        {
            aAreaFeature.Dispose();
        }
        // This routine frees the memory associated with a given shape.  It is automatically
        // called when you use the GM_NextFeature iterate over the shapes returned, and then
        // your code must free the shape if needed.
        public static void FreeLineFeature(ref GM_LineFeature_t aLineFeature)
        {
            aLineFeature.Dispose();
        }
        // This routine frees the memory associated with a given shape.  It is automatically
        // called when you use the GM_NextFeature iterate over the shapes returned, and then
        // your code must free the shape if needed.
        public static void FreePointFeature(ref GM_PointFeature_t aPointFeature)
        {
            aPointFeature.Dispose();
        }
        // This function retrieves the information about the given feature class.
        public static GM_Error_t32 GetFeatureClassInfo(
            UInt16 aFeatureClass,                 // The feature class to get information about
            GM_FeatureClassType_t8 aFeatureClassType, // The feature class type to get information about.
            out GM_FeatureClassInfo_t aFeatureClassInfo    // Output, gets filled in with the given feature class's information
        )
        {
            // The block is read back whether or not the call succeeded.
            IntPtr classInfo = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_FeatureClassInfo_t)));
            GM_Error_t32 error = GM_DLLImports.GM_GetFeatureClassInfo(aFeatureClass, aFeatureClassType, classInfo);
            aFeatureClassInfo = (GM_FeatureClassInfo_t)Marshal.PtrToStructure(classInfo, typeof(GM_FeatureClassInfo_t));
            Marshal.FreeCoTaskMem(classInfo);
            return error;
        }

        // This routine makes it on or off so it will not be drawn or exported.
        // This remains true for any new layers of this class type afterwards.
        // Bit-wise flags indicated in Global_Mapper_FLE_CORE_DLL.h are how feature
        // are combinded.  For example to enable and disable all features="AllFeatures",
        // all area features = "AllAreas", or all line features = "AllAreas".  For each
        //  particular code of feature class, i.e. "Aream5111" there is the following set of bit on and bit off.
        // The return value is the prevoius value of the setting.
        public static bool SetFeatureClassEnabled(
            UInt16 aFeatureClass,                 // The feature class to enable or disable, can be "AllFeatures", "AllAreas" or "AllLines"
            GM_FeatureClassType_t8 aFeatureClassType, // The feature class type
            bool aEnable                            // True if the class should be drawn, false if not
        )
        {
            return Convert.ToBoolean(GM_DLLImports.GM_SetFeatureClassEnabled(aFeatureClass, aFeatureClassType, Convert.ToByte(aEnable)));
        }

        // This method will combine the given list of areas into a set of polygons.  If
        // there are areas that completely overlap other areas then they will be cut or removed.
        // However if there are areas that have portions that overlap or that intersect
        // the overlapping portion will be duplicated when the polygons are combined.  All
        // output polygons will be closed polygons regardless of if the input polygons were
        // open.  If the input area list includes the same polygon repeated twice, that polygon
        // will be doubly drawn in the combined output since this function does not eliminate
        // duplicated polygons.
        public static GM_Error_t32 CombineAreas(
            GM_AreaFeature_t[] aAreaList,                 // Input area polyons to combine
            GM_Projection_t aAreaProj,                    // Optional input projection
            GM_Layer_t aNewAreaLayer                     // Required output combined area layer
        )
        {
            // The SDK receives an array of pointers, one per area. Each area struct gets its own
            // block, tracked in ptrArray so it can be freed after the call.
            IntPtr list = Marshal.AllocCoTaskMem(IntPtr.Size * aAreaList.Length);
            IntPtr[] ptrArray = new IntPtr[aAreaList.Length];

            for (int i = 0; i < aAreaList.Length; i++)
            {
                IntPtr area = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_AreaFeature_um)));
                Marshal.StructureToPtr(aAreaList[i].ToUMArea(), area, false);

                // Slot i of the pointer array is at offset i * IntPtr.Size.
                Marshal.WriteIntPtr(Types.GM_Constants.PointerAdd(list, i * IntPtr.Size), area);
                ptrArray[i] = area;
            }

            IntPtr projPtr = IntPtr.Zero;
            if (aAreaProj != null)
            {
                GM_Projection_um umProj = aAreaProj.ToUMProj();
                projPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Projection_um)));
                Marshal.StructureToPtr(umProj, projPtr, false);
            }

            GM_Error_t32 error = GM_DLLImports.GM_CombineAreas(list, Convert.ToUInt32(aAreaList.Length), projPtr, aNewAreaLayer.Handle);

            if (aAreaProj != null)
            {
                Marshal.FreeCoTaskMem(projPtr);
            }
            Marshal.FreeCoTaskMem(list);

            // Every per-area block is released after the pointer array itself is freed.
            for (int i = 0; i < ptrArray.Length; i++)
            {
                Marshal.FreeCoTaskMem(ptrArray[i]);
            }
            return error;
        }

        public static GM_Error_t32 AddCustomBrushStyle(
            String aImageFilename,            // The filename of the BMP or GIF file to load as an area brush image
            string aStyleName,                // The brush name to assign to the brush after its loaded
            out GM_BrushStyle_t16 aStyleVal  // Returns the numeric value for the given style, which can then be used when adding new feature types.
        )
        {
            return GM_DLLImports.GM_AddCustomBrushStyle(aImageFilename, aStyleName, out aStyleVal);
        }
        public static GM_Error_t32 RemoveCustomBrushStyle(
          String aBrushName                 // The name of the brush to remove that was previously loaded with AddCustomBrushStyle
        )
        {
            return GM_DLLImports.GM_RemoveCustomBrushStyle(aBrushName);
        }
        // This functions gets the current display style setting for the specified class.
        public static GM_Error_t32 GetAreaFeatureClassDrawStyle(
            AreaFeatureClass_t16 aFeatureClass,              // The feature code for the given area class
            out GM_AreaStyle_t aAreaStyle                // The optional area style settings.  If NULL whatever the default area style will be used.
        )
        {
            IntPtr dest = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_AreaStyle_um)));
            GM_Error_t32 error = GM_DLLImports.GM_GetAreaFeatureClassDrawStyle(aFeatureClass, dest);
            GM_AreaStyle_um style_um;
            // On error a default style is returned instead of reading the buffer.
            if (error == GM_Error_t32.Error_None)
            {
                style_um = (GM_AreaStyle_um)Marshal.PtrToStructure(dest, typeof(GM_AreaStyle_um));
            }
            else
            {
                style_um = new GM_AreaStyle_um();
            }
            aAreaStyle = new GM_AreaStyle_t(style_um);
            Marshal.FreeCoTaskMem(dest);
            return error;
        }
        public static GM_Error_t32 AddCustomAreaClass(
            String aName,                     // The display name for this feature type
            GM_AreaStyle_t aStyle,                  // The drawing style for the new feature
            out AreaFeatureClass_t16 aFeatureCode // Returns the new feature code for later reference when using this feature
        )
        {
            GM_AreaStyle_um style = aStyle.ToUMAreaStyle();
            return GM_DLLImports.GM_AddCustomAreaClass(aName, ref style, out aFeatureCode);
        }
        // This function lets the user select an area style.  The selected style and name
        // are returned if the user OKs the dialog.  If the user cancels the dialog the function
        // returns false and the aStyle and aName fields are unchanged.
        public static GM_Error_t32 SelectAreaStyle(
            out GM_AreaStyle_t aAreaStyle            // The optional area style settings.  If NULL whatever the default area style will be used.
        )
        {
            IntPtr styleStorage = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_AreaStyle_um)));
            // The dialog result is read back even when the dialog reports an error.
            GM_Error_t32 error = GM_DLLImports.GM_SelectAreaStyle(styleStorage);
            GM_AreaStyle_um style = (GM_AreaStyle_um)Marshal.PtrToStructure(styleStorage, typeof(GM_AreaStyle_um));
            aAreaStyle = new GM_AreaStyle_t(style);
            Marshal.FreeCoTaskMem(styleStorage);

            return error;
        }
        // This functions allows you to specify a new display style setting for the specified class.
        // After setting it the next time that view is drawn the new style settings will be used.
        public static GM_Error_t32 SetAreaFeatureClassDrawStyle(
          AreaFeatureClass_t16 aFeatureClass,              // The feature code for the given area class
            GM_AreaStyle_t aAreaStyle                // The optional area style settings.  If NULL whatever the default area style will be used.
        )
        {
            // A null style goes out as a null pointer. The default struct built here is never
            // sent.
            GM_AreaStyle_um style = aAreaStyle != null ? aAreaStyle.ToUMAreaStyle() : new GM_AreaStyle_um();
            IntPtr stylePtr = IntPtr.Zero;
            if (aAreaStyle != null)
            {
                stylePtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(style));
                Marshal.StructureToPtr(style, stylePtr, false);
            }
            GM_Error_t32 error = GM_DLLImports.GM_SetAreaFeatureClassDrawStyle(aFeatureClass, stylePtr);

            if (aAreaStyle != null)
            {
                Marshal.FreeCoTaskMem(stylePtr);
            }
            return error;
        }
        // This functions gets the current display style setting for the specified class.
        public static GM_Error_t32 GetLineFeatureClassDrawStyle(
          LineFeatureClass_t16 aFeatureClass,              // The feature code for the given line class
            out GM_LineStyle_t aLineStyle            // The optional line style settings.  If NULL whatever the default line style will be used.
        )
        {
            IntPtr dest = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_LineStyle_um)));
            GM_Error_t32 error = GM_DLLImports.GM_GetLineFeatureClassDrawStyle(aFeatureClass, dest);
            GM_LineStyle_um style;
            if (error == GM_Error_t32.Error_None)
            {
                style = (GM_LineStyle_um)Marshal.PtrToStructure(dest, typeof(GM_LineStyle_um));
            }
            else
            {
                style = new GM_LineStyle_um();
            }
            aLineStyle = new GM_LineStyle_t(style);
            Marshal.FreeCoTaskMem(dest);
            return error;
        }
        public static GM_Error_t32 AddCustomLineClass(
            String aName,                     // The display name for this feature type
            GM_LineStyle_t aStyle,                  // The drawing style for the new feature
            out LineFeatureClass_t16 aFeatureCode // Returns the new feature code for later reference when using this feature
        )
        {
            GM_LineStyle_um style = aStyle.ToUMLineStyle();
            return GM_DLLImports.GM_AddCustomLineClass(aName, ref style, out aFeatureCode);
        }
        // This function lets the user select a line style.  The selected line style and name
        // are returned if the user OKs the dialog.  If the user cancels the dialog the function
        // returns false and the aStyle and aName fields are unchanged.
        public static GM_Error_t32 SelectLineStyle(
            out GM_LineStyle_t aLineStyle            // The optional line style settings.  If NULL whatever the default line style will be used.
        )
        {
            IntPtr styleStorage = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_LineStyle_um)));
            GM_Error_t32 error = GM_DLLImports.GM_SelectLineStyle(styleStorage);
            GM_LineStyle_um style = (GM_LineStyle_um)Marshal.PtrToStructure(styleStorage, typeof(GM_LineStyle_um));
            aLineStyle = new GM_LineStyle_t(style);
            Marshal.FreeCoTaskMem(styleStorage);

            return error;
        }
        // This functions allows you to specify a new display style setting for the specified class.
        // After setting it the next time that view is drawn the new style settings will be used.
        public static GM_Error_t32 SetLineFeatureClassDrawStyle(
          LineFeatureClass_t16 aFeatureClass,              // The feature code for the given line class
            GM_LineStyle_t aLineStyle                // The optional line style settings.  If NULL whatever the default line style will be used.
        )
        {
            GM_LineStyle_um style = aLineStyle != null ? aLineStyle.ToUMLineStyle() : new GM_LineStyle_um();
            IntPtr stylePtr = IntPtr.Zero;
            if (aLineStyle != null)
            {
                stylePtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(style));
                Marshal.StructureToPtr(style, stylePtr, false);
            }
            GM_Error_t32 error = GM_DLLImports.GM_SetLineFeatureClassDrawStyle(aFeatureClass, stylePtr);

            if (aLineStyle != null)
            {
                Marshal.FreeCoTaskMem(stylePtr);
            }
            return error;
        }
        public static GM_Error_t32 AddCustomSymbol(
            String aSymbolFilename,           // The filename of the BMP or PNG file to load as a varying resolution symbol.
            String aSymbolName
        )
        {
            return GM_DLLImports.GM_AddCustomSymbol(aSymbolFilename, aSymbolName);
        }
        public static GM_Error_t32 RemoveCustomSymbol(
          String aSymbolName                // The name of the symbol to remove that was previously loaded with AddCustomSymbol
        )
        {
            return GM_DLLImports.GM_RemoveCustomSymbol(aSymbolName);
        }
        // This functions gets the current display style setting for the specified class.
        public static GM_Error_t32 GetPointFeatureClassDrawStyle(
          PointFeatureClass_t16 aFeatureClass,             // The feature code for the given point class
            out GM_PointStyle_t aPointStyle           // The optional point style settings.  If NULL whatever the default point style will be used.
        )
        {
            IntPtr dest = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_PointStyle_um)));
            GM_Error_t32 error = GM_DLLImports.GM_GetPointFeatureClassDrawStyle(aFeatureClass, dest);
            GM_PointStyle_um style;
            if (error == GM_Error_t32.Error_None)
            {
                style = (GM_PointStyle_um)Marshal.PtrToStructure(dest, typeof(GM_PointStyle_um));
            }
            else
            {
                style = new GM_PointStyle_um();
            }
            aPointStyle = new GM_PointStyle_t(style);
            Marshal.FreeCoTaskMem(dest);
            return error;
        }
        // This functions allows you to specify a new display style setting for the specified class.
        // After setting it the next time that view is drawn the new style settings will be used.
        public static GM_Error_t32 SetPointFeatureClassDrawStyle(
          PointFeatureClass_t16 aFeatureClass,             // The feature code for the given point class
            GM_PointStyle_t aPointStyle                // The optional point style settings.  If NULL whatever the default point style will be used.
        )
        {
            IntPtr stylePtr = IntPtr.Zero;
            if (aPointStyle != null)
            {
                GM_PointStyle_um style = aPointStyle.ToUMPointStyle();
                stylePtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_PointStyle_um)));
                Marshal.StructureToPtr(style, stylePtr, false);
            }

            GM_Error_t32 error = GM_DLLImports.GM_SetPointFeatureClassDrawStyle(aFeatureClass, stylePtr);

            if (aPointStyle != null)
            {
                Marshal.FreeCoTaskMem(stylePtr);
            }
            return error;
        }
        public static GM_Error_t32 AddCustomPointClass(
            String aName,                     // The display name for this feature type
            GM_PointStyle_t aStyle,                 // The drawing style for the new feature
            out PointFeatureClass_t16 aFeatureCode // Returns the new feature code for later reference when using this feature
        )
        {
            GM_PointStyle_um style = aStyle.ToUMPointStyle();
            return GM_DLLImports.GM_AddCustomPointClass(aName, ref style, out aFeatureCode);
        }
        public static String[] GetAvailableSymbolNames()
        {
            // The SDK returns an array of pointers to ANSI strings, one per symbol.
            IntPtr arrayPtr = GM_DLLImports.GM_GetAvailableSymbolNames(out uint listSize);
            string[] stringArray = new string[listSize];

            for (int i = 0; i < listSize; i++)
            {
                IntPtr namePtr = Marshal.ReadIntPtr(arrayPtr, i * IntPtr.Size);
                stringArray[i] = Marshal.PtrToStringAnsi(namePtr);
            }

            return stringArray;
        }

        // This function retrieves an area feature from the given layer for the given layer.
        // Valid only if the given layer is type GLT_AREA_FEATURES, use GM_GetLayerType
        // to determine if the layer is that type of a feature layer.
        public static GM_AreaFeature_t GetAreaFeatureEx(
            GM_Layer_t aLayer,                          // The layer that has the feature available.
            UInt32 aAreaIndex,                              // The area index to find, 0 for the first area in the layer.
            GM_GetFeatureFlags_t32 aFlags,      // Optional flags that control the layer retrieval
            object aReserved                            // Must be 0 for this version
        )
        {
            // We only have implementation for aReserved == 0 ( in other words IntPtr.Zero )
            if (aAreaIndex < aLayer.GetLayerInfo().mNumAreas)
            {
                IntPtr areaPtr = GM_DLLImports.GM_GetAreaFeatureEx(aLayer.Handle, aAreaIndex, aFlags, IntPtr.Zero);
                if (areaPtr == IntPtr.Zero)
                {
                    return null;
                }
                else
                {
                    return new GM_AreaFeature_t(areaPtr);
                }
            }
            return null;
        }

        // This function retrieves the information about the specified datum.
        public static GM_Error_t32 GetDatumInfo(
            DATUM aDatumCode,                     // The input datum code to search for
            out GM_DatumInfo_t aDatumInfo         // The returned information about the given datum
        )
        {
            IntPtr datumInfo = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_DatumInfo_um)));

            GM_Error_t32 error = GM_DLLImports.GM_GetDatumInfo(aDatumCode, datumInfo);

            aDatumInfo = new GM_DatumInfo_t((GM_DatumInfo_um)Marshal.PtrToStructure(datumInfo, typeof(GM_DatumInfo_um)));

            Marshal.FreeCoTaskMem(datumInfo);

            return error;
        }

        // This function sets the current callback to override the behavior of the next projection
        // related call in the SDK.  This lets you override the datum transformation step or even
        // completely overwrite the conversion from ground to lat and lon outputs.
        private static GM_QueryProjectionCallbackDef sQueryProjectionCallbackFunc;
        private static UM_QueryProjectionCallbackDef sUmQueryProjectionCallbackFunc;

        /// <summary>
        /// Trampoline the SDK calls: it asks the registered managed callback and hands its
        /// projection back as the native structure.
        /// </summary>
        private static byte UmQueryProjectionCallbackFunc(out GM_Projection_um aProj, GM_Point_t aInitialPos, out GM_ElevUnits_t8 aElevUnits)
        {
            byte result = sQueryProjectionCallbackFunc(out GM_Projection_t proj, aInitialPos, out aElevUnits);
            aProj = (proj == null) ? new GM_Projection_um() : proj.ToUMProj();
            return result;
        }

        public static void SetQueryProjectionCallback(
            GM_QueryProjectionCallbackDef aCallbackFunc      // The callback that should be called next, set this to null to remove the callback
        )
        {
            sQueryProjectionCallbackFunc = aCallbackFunc;
            sUmQueryProjectionCallbackFunc = (aCallbackFunc == null) ? null : new UM_QueryProjectionCallbackDef(UmQueryProjectionCallbackFunc);
            GM_DLLImports.GM_SetQueryProjectionCallback(sUmQueryProjectionCallbackFunc);
        }
        // This function gets the current projection.
        public static GM_Error_t32 GetProjection(out GM_Projection_t aProj)
        {
            GM_Error_t32 error = GM_DLLImports.GM_GetProjection(out GM_Projection_um umProj);

            // Wrapped whatever the error, so aProj is never null.
            aProj = new GM_Projection_t(umProj);

            return error;
        }
        // The GM_SetProjection doesn't let the bounds be specified as part of function,
        // but this is available to allow you to set an initial projection,
        // see more description in the description for the GM_SetProjection function.
        public static GM_Error_t32 SetProjectionEx(
            GM_Projection_t aProj,             // The input projection
            GM_Rectangle_t aLatLonRect,        // A rectangular bounding box in Lat/Lon space that will be used to define the coverage region for this projection.  This is only used for the local coordinate systems. This can be NULL to use the default bounds of a local coordinate system.
            object aReserved                       // Must be 0 for this version
        )
        {
            // Both inputs are optional and become null pointers when null.
            IntPtr rectPtr = IntPtr.Zero;
            if (aLatLonRect != null)
            {
                GM_Rectangle_um umRect = aLatLonRect.ToUMRectangle();
                rectPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(umRect, rectPtr, false);
            }

            IntPtr projPtr = IntPtr.Zero;
            if (aProj != null)
            {
                GM_Projection_um umProj = aProj.ToUMProj();
                projPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Projection_um)));
                Marshal.StructureToPtr(umProj, projPtr, false);
            }

            GM_Error_t32 error = GM_DLLImports.GM_SetProjectionEx(projPtr, rectPtr, IntPtr.Zero);
            if (aLatLonRect != null)
            {
                Marshal.FreeCoTaskMem(rectPtr);
            }
            if (aProj != null)
            {
                Marshal.FreeCoTaskMem(projPtr);
            }
            return error;
        }
        // This function loads the projection from the given Global Mapper projection file.
        // You can then use the AreProjectionsEquivalent to check with the current
        // projection and if they are different to switch to the newly
        // loaded projection.  Returns an error if the file could not be parsed.
        public static GM_Error_t32 LoadProjectionFile(
            String aFilename,
            out GM_Projection_t aProj
        )
        {
            GM_Error_t32 result = GM_DLLImports.GM_LoadProjectionFile(aFilename, out GM_Projection_um umProj);

            aProj = new GM_Projection_t(umProj);

            return result;
        }
        // This function searches for the specified EPSG code and returns the
        // corresponding projection.
        public static GM_Error_t32 LoadProjectionFromEPSGCode(
            uint aEpsgCode,                   // Input EPSG code to find projection for, i.e. 4326
            out GM_Projection_t aProj
        )
        {
            GM_Error_t32 result = GM_DLLImports.GM_LoadProjectionFromEPSGCode(aEpsgCode, out GM_Projection_um umProj);

            aProj = new GM_Projection_t(umProj);

            return result;
        }

        public static GM_Error_t32 LoadProjectionFromWKTString(String aStr, out GM_Projection_t aProj)
        {
            GM_Error_t32 result = GM_DLLImports.GM_LoadProjectionFromWKTString(aStr, out GM_Projection_um umProj);

            aProj = new GM_Projection_t(umProj);

            return result;
        }
        // This function gets the base projection for the input projection, which can be
        // any Global Mapper projection type.  If the input projection is not a custom
        // or created projection the returned value is the same as aProjIn.
        public static GM_Error_t32 GetBaseProjection(GM_Projection_t aProjIn, out GM_Projection_t aProjBase)
        {
            IntPtr inPtr = IntPtr.Zero;
            if (aProjIn != null)
            {
                GM_Projection_um inProj = aProjIn.ToUMProj();
                inPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Projection_um)));
                Marshal.StructureToPtr(inProj, inPtr, false);
            }
            // A null input goes out as a null pointer. The result is wrapped whatever the error.
            GM_Error_t32 result = GM_DLLImports.GM_ProjectionGetBase(inPtr, out GM_Projection_um umProj);
            aProjBase = new GM_Projection_t(umProj);
            if (aProjIn != null)
            {
                Marshal.FreeCoTaskMem(inPtr);
            }
            return result;
        }

        // This function saves the given projection to a Global Mapper projection definition file.  
        // aReserved must be 0 at this time.
        public static GM_Error_t32 SaveProjectionToFile(
            String aFilename,                  // Input projection filename to save to
            GM_Projection_t aProj,                   // Input projection to save - can be any type
            uint aReserved                                     // Currently must be passed as 0
        )
        {
            if (aProj == null)
            {
                return GM_Error_t32.Error_InvalidParam;
            }
            GM_Projection_um umProj = aProj.ToUMProj();
            return GM_DLLImports.GM_SaveProjectionToFile(aFilename, ref umProj, aReserved);
        }

        // This function saves the given projection to a string that defines a Global Mapper projection definition file. The
        // maximum string length must be specified and at least 3000 bytes of storage must be allocated (doesn't have to be initialized
        // before call)
        public static GM_Error_t32 SaveProjectionToString(
            GM_Projection_t aProj,                   // Input projection to save - can be any type
            out String aProjStr,              // Output string that defines the projection
            uint aMaxLength,                                 // The maximum length to use when returning the string, at least 3000 bytes must be allocated in the callers buffer
            uint aReserved                                   // Currently must be passed as 0
        )
        {
            if (aProj == null)
            {
                aProjStr = "";
                return GM_Error_t32.Error_InvalidParam;
            }
            GM_Projection_um umProj = aProj.ToUMProj();
            // The buffer capacity follows aMaxLength. The comment above asks for at least 3000.
            StringBuilder sb = new StringBuilder(Convert.ToInt32(aMaxLength));
            GM_Error_t32 result = GM_DLLImports.GM_SaveProjectionToString(ref umProj, sb, aMaxLength, aReserved);
            aProjStr = sb.ToString();
            return result;
        }
        // This function creates a new datum definition based on the given input variables, and the given defined reference point.
        public static GM_Error_t32 AddCustomDatum(
            ref GM_DatumInfo_t aDatumInfo,                         // input datum definition
            out DATUM aDatumCode                                 // returns newly created datum code
        )
        {
            return GM_DLLImports.GM_AddCustomDatum(ref aDatumInfo, out aDatumCode);
        }
        // This function creates a new ellipsoid definition based on the given input variables.
        public static GM_Error_t32 AddCustomEllipsoid(
            String aEllipsoidName,                 // The name of the new ellipsoid
            Double aSemiMajor,                     // The ellipsoid semi-major axis in meters
            Double aSemiMinor                      // The ellipsoid semi-minor axis in meters
        )
        {
            return GM_DLLImports.GM_AddCustomEllipsoid(aEllipsoidName, aSemiMajor, aSemiMinor);
        }

        public static GM_Error_t32 AreProjectionsEquivalent(GM_Projection_t aProj1, GM_Projection_t aProj2, out bool aEquivalent)
        {
            // Both projections are required; a null one throws during conversion.
            GM_Projection_um umProj1 = aProj1.ToUMProj();
            GM_Projection_um umProj2 = aProj2.ToUMProj();

            GM_Error_t32 result = GM_DLLImports.GM_AreProjectionsEquivalent(ref umProj1, ref umProj2, out byte equiv);
            aEquivalent = Convert.ToBoolean(equiv);
            return result;
        }

        // This function gets updated latitude and longitude coordinates from the given MGRS coordinate.
        public static GM_Error_t32 DecodeMGRSCoordinates(
            String aMgrsStr,                  // The input MGRS coordinate string
            out Double aX, out Double aY,            // The returned X and Y of the location in the specified projection coordinates
            bool aLatLon                           // Whether or not the output should be in lat/lon
        )
        {
            return GM_DLLImports.GM_DecodeMGRSCoordinates(aMgrsStr, out aX, out aY, Convert.ToByte(aLatLon));
        }

        // Gets the list of builtin projections available in the SDK.
        public static GM_ProjectionInfo_t[] GetAvailableProjectionList()
        {
            IntPtr entryListPtr = GM_DLLImports.GM_GetAvailableProjectionList(out uint entryCount);
            GM_ProjectionInfo_t[] entryList_t = new GM_ProjectionInfo_t[entryCount];

            for (int i = 0; i < entryCount; i++)
            {
                IntPtr entryPtr = Types.GM_Constants.PointerAdd(entryListPtr, i * Marshal.SizeOf(typeof(GM_ProjectionInfo_um)));
                entryList_t[i] = new GM_ProjectionInfo_t((GM_ProjectionInfo_um)Marshal.PtrToStructure(entryPtr, typeof(GM_ProjectionInfo_um)));
            }
            return entryList_t;
        }
        // This function gets the MGRS coordinate from the given input latitude and longitude coordinates.
        public static GM_Error_t32 GetMGRSCoordinates(
            Double aX, Double aY,            // The input X and Y units
            bool aLatLon,                          // The units of the input X and Y
            out String aMgrsStr               // The output MGRS string
        )
        {
            // The buffer has a capacity of 40 characters for the returned MGRS string.
            StringBuilder sb = new StringBuilder(40);
            GM_Error_t32 result = GM_DLLImports.GM_GetMGRSCoordinates(aX, aY, Convert.ToByte(aLatLon), sb);
            aMgrsStr = sb.ToString();
            return result;
        }

        // This function pops up the projection selection dialog box and lets the user
        // choose a projection.  The settings for the selected projection are then
        // returned in aSelProj. If no projection is selected or an error occurs the return will not be false
        // and the output projection will not be valid
        public static GM_Error_t32 SelectProjection(out GM_Projection_t aSelProj, GM_Projection_t aInitProj)
        {
            IntPtr inProjPtr = IntPtr.Zero;
            if (aInitProj != null)
            {
                GM_Projection_um inProj = aInitProj.ToUMProj();
                inProjPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Projection_um)));
                Marshal.StructureToPtr(inProj, inProjPtr, false);
            }

            // Calls the extended dialog with no position and flags set to 0.
            GM_Error_t32 result = GM_DLLImports.GM_SelectProjectionEx(out GM_Projection_um outProj, inProjPtr, IntPtr.Zero, 0, IntPtr.Zero);

            aSelProj = new GM_Projection_t(outProj);

            if (aInitProj != null)
            {
                Marshal.FreeCoTaskMem(inProjPtr);
            }
            return result;
        }
        // This function pops up the projection selection dialog box and lets the user
        // choose a projection.  The settings for the selected projection are then
        // returned in aSelProj.
        public static GM_Error_t32 SelectProjectionEx(
            out GM_Projection_t aSelProj,                 // Output selected projection if any
            GM_Projection_t aInitProj,                // Input projection for initial defaults, set to NULL to use default initial defaults
            Point aDlgPos,                  // Position of the top left corner of the dialog
            GM_SelectProjFlags_t32 aFlags,// Flags used when defining the output projection
            object aReserved                  // Reserved for future use, must be NULL
        )
        {
            IntPtr inProjPtr = IntPtr.Zero;
            if (aInitProj != null)
            {
                GM_Projection_um inProj = aInitProj.ToUMProj();
                inProjPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Projection_um)));
                Marshal.StructureToPtr(inProj, inProjPtr, false);
            }

            // The dialog position is always sent and always freed.
            IntPtr posPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(Point)));
            Marshal.StructureToPtr(aDlgPos, posPtr, false);

            GM_Error_t32 result = GM_DLLImports.GM_SelectProjectionEx(out GM_Projection_um outProj, inProjPtr, posPtr, aFlags, IntPtr.Zero);

            aSelProj = new GM_Projection_t(outProj);

            if (aInitProj != null)
            {
                Marshal.FreeCoTaskMem(inProjPtr);
            }
            Marshal.FreeCoTaskMem(posPtr);
            return result;
        }

        public static GM_LayerList_t GetPackageLayerList(GM_Package_t aPackage)
        {
            IntPtr listPtr = GM_DLLImports.GM_GetPackageLayerList(aPackage._Handle, out UInt32 layerCount);
            return _PtrToLayerList(listPtr, layerCount);
        }
        public static GM_Package_t LoadPackage(String aFilename, GM_LoadFlags_t32 aLoadFlags)
        {
            GM_Error_t32 result = GM_Error_t32.Error_None;

            // An empty filename opens a file picker filtered to package files. Cancelling or any
            // picker error throws GM_Exception.
            if (aFilename == "")
            {
                result = SelectFile(out aFilename, "Global Mapper Package (*.gmp)|*.gmp", "", IntPtr.Zero);

                if (result != GM_Error_t32.Error_None)
                {
                    throw new GM_Exception(result);
                }
            }

            // Load failures throw instead of returning an error code.
            result = GM_DLLImports.GM_LoadPackage(aFilename, out IntPtr handle, aLoadFlags);
            if (result != GM_Error_t32.Error_None)
            {
                throw new GM_Exception(result);
            }
            return new GM_Package_t(handle);
        }
        // This function draws the given list at the specified location
        public static GM_Error_t32 DrawPackageList(
            IntPtr aDC,                                   // The device context to draw to
            GM_Package_t[] aPackageList,              // The list of packages to draw
            GM_DrawFlags_t32 aDrawFlags,              // Flags to control the drawing
            GM_Rectangle_t aWorldBounds,                // Optional rectangle in world coordinates of the area to draw, including orientation
            int aLeftPixel, int aTopPixel,                // The top left pixel of the region to draw
            int aPixelWidth, int aPixelHeight             // The width and height of the region in pixels to draw the image to
        )
        {
            // aPackageList is required; each package handle fills one pointer slot in the array.
            IntPtr listPtr = Marshal.AllocCoTaskMem(aPackageList.Length * IntPtr.Size);
            for (int i = 0; i < aPackageList.Length; i++)
            {
                IntPtr Dest = Types.GM_Constants.PointerAdd(listPtr, IntPtr.Size * i);
                Marshal.StructureToPtr(aPackageList[i]._Handle, Dest, false);
            }

            IntPtr worldBoundsPtr = IntPtr.Zero;
            if (aWorldBounds != null)
            {
                GM_Rectangle_um umWorldBounds = aWorldBounds.ToUMRectangle();
                worldBoundsPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(umWorldBounds, worldBoundsPtr, false);
            }

            GM_Error_t32 error = GM_DLLImports.GM_DrawPackageList(
                  aDC, listPtr, Convert.ToUInt32(aPackageList.Length),
                  aDrawFlags, worldBoundsPtr,
                  aLeftPixel, aTopPixel, aPixelWidth, aPixelHeight
              );
            Marshal.FreeCoTaskMem(listPtr);

            if (aWorldBounds != null)
            {
                Marshal.FreeCoTaskMem(worldBoundsPtr);
            }

            return error;
        }
        // set the progress callback for the current thread only (which allows setting a unique callback for this thread)
        public static GM_Error_t32 SetProgressCallbackThread(
          GM_ProgressCallbackFunc aCallbackFunc
        )
        {
            return GM_DLLImports.GM_SetProgressCallbackThread(aCallbackFunc);
        }

        public static GM_Error_t32 LogMessage(GM_LogLevel_t8 level, string message)
        {
            return GM_DLLImports.GM_LogMessage(level, message);
        }
        public static GM_Error_t32 UpdatePyUsage()
        {
            return GM_DLLImports.GM_UpdatePyUsage();
        }
        public static void RestoreDefaultSettings()
        {
            GM_DLLImports.GM_RestoreDefaultSettings();
        }
    }
}
