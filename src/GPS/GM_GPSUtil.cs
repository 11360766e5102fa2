/*
 * Connects native GPS tracking to managed code. The three start functions store the caller's
 * delegate in one static field and hand the native side a fixed trampoline. The trampoline turns
 * each event's data pointer into a GM_Point_t, or null, before calling that delegate, so the
 * latest start call decides which delegate receives events. GPSRenderVessel copies optional bounds
 * into CoTaskMem for the duration of its native call. The remaining getters forward to
 * GM_DLLImports, with GPSGetTime turning a seconds-plus-fraction pair into a DateTime.
 */
using System;
using System.Runtime.InteropServices;
using GlobalMapper.Types;

namespace GlobalMapper.GPS
{
    public static class GM_GPSUtil
    {
        /// <summary>
        /// Shared by all three start functions; GPSStopTracking leaves it unchanged.
        /// </summary>
        private static GM_GPSCallbackFunc sGPSCallbackFunc = null;
        /// <summary>
        /// The one trampoline handed to the native side, kept here so that it lives while
        /// tracking runs.
        /// </summary>
        private static readonly UM_GPSCallbackFunc sUmGPSCallbackFunc = UmGPSCallbackFunc;
        private static void UmGPSCallbackFunc(GM_gps_event_t32 aEvent, IntPtr aEventData)
        {
            // A zero event-data pointer reaches the delegate as a null point, so handlers must
            // accept null.
            if (aEventData == IntPtr.Zero)
            {
                sGPSCallbackFunc(aEvent, null);
            }
            else
            {
                // Copies the native point into a new managed GM_Point_t, so the delegate receives
                // its own object rather than a view of native memory.
                GM_Point_t newPoint = (GM_Point_t)Marshal.PtrToStructure(aEventData, typeof(GM_Point_t));
                sGPSCallbackFunc(aEvent, newPoint);
            }
        }

        public static GM_Error_t32 GPSRenderVessel(IntPtr aDC, GM_Rectangle_t aWorldBounds, GM_PixelRect_t aPixelRect, uint aVesselHeight, uint aVesselWidth, uint aVesselColor)
        {
            IntPtr ptrWorldBounds = IntPtr.Zero;
            // Follows the same pattern as Set3DView: a null argument stays IntPtr.Zero, otherwise
            // its unmanaged form is copied into CoTaskMem sized for the unmanaged struct.
            if (aWorldBounds != null)
            {
                GM_Rectangle_um worldBounds = aWorldBounds.ToUMRectangle();
                ptrWorldBounds = Marshal.AllocCoTaskMem(
                                 Marshal.SizeOf(typeof(GM_Rectangle_um)));
                Marshal.StructureToPtr(worldBounds, ptrWorldBounds, false);
            }
            IntPtr ptrPixelRect = IntPtr.Zero;
            if (aPixelRect != null)
            {
                GM_PixelRect_um pixelRect = aPixelRect.ToUMPixelRect();
                ptrPixelRect = Marshal.AllocCoTaskMem(
                               Marshal.SizeOf(typeof(GM_PixelRect_um)));
                Marshal.StructureToPtr(pixelRect, ptrPixelRect, false);
            }
            GM_Error_t32 result = GM_DLLImports.GM_GPSRenderVessel(aDC, ptrWorldBounds, ptrPixelRect, aVesselHeight, aVesselWidth, aVesselColor);
            // The frees follow the allocation's null checks, so each allocated block is freed once
            // after the native call returns.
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

        public static GM_Error_t32 GPSStartTrackingNMEAFile(string aFilename, GM_gps_nmea_flags_t32 aNmeaFlags, GM_GPSCallbackFunc aCallbackFunc, object aReserved)
        {
            sGPSCallbackFunc = aCallbackFunc;
            UM_GPSCallbackFunc wrappedFunc = null;
            if (aCallbackFunc != null)
            {
                wrappedFunc = sUmGPSCallbackFunc;
            }
            // aReserved is not forwarded; the native call receives IntPtr.Zero in its place.
            return GM_DLLImports.GM_GPSStartTrackingNMEAFile(aFilename, aNmeaFlags, wrappedFunc, IntPtr.Zero);
        }

        public static GM_Error_t32 GPSStartTrackingSerial(GM_gps_format_t8 aFormat, byte aPort, UInt32 aBaud, GM_GPSCallbackFunc aCallbackFunc, UInt32 aReserved)
        {
            sGPSCallbackFunc = aCallbackFunc;
            UM_GPSCallbackFunc wrappedFunc = null;
            if (aCallbackFunc != null)
            {
                wrappedFunc = sUmGPSCallbackFunc;
            }
            // Unlike the NMEA start, this call forwards aReserved unchanged.
            return GM_DLLImports.GM_GPSStartTrackingSerial(aFormat, aPort, aBaud, wrappedFunc, aReserved);
        }

        public static GM_Error_t32 GPSStartTrackingUSB(GM_GPSCallbackFunc aCallbackFunc, uint aReserved)
        {
            sGPSCallbackFunc = aCallbackFunc;
            UM_GPSCallbackFunc wrappedFunc = null;
            if (aCallbackFunc != null)
            {
                wrappedFunc = sUmGPSCallbackFunc;
            }
            return GM_DLLImports.GM_GPSStartTrackingUSB(wrappedFunc, aReserved);
        }

        public static GM_Error_t32 GPSStopTracking()
        {
            return GM_DLLImports.GM_GPSStopTracking();
        }

        public static GM_Error_t32 GPSGetAltitude(out float aAltitude)
        {
            return GM_DLLImports.GM_GPSGetAltitude(out aAltitude);
        }

        public static GM_Error_t32 GPSGetBearing(out float aBearing)
        {
            return GM_DLLImports.GM_GPSGetBearing(out aBearing);
        }

        public static GM_Error_t32 GPSGetFixInfo(out float aHorzPosError, out float aVertPosError, out float aPDOP, out UInt32 aNumSats)
        {
            return GM_DLLImports.GM_GPSGetFixInfo(out aHorzPosError, out aVertPosError, out aPDOP, out aNumSats);
        }

        /// <summary>
        /// Returns the fix type directly rather than an error code, so there is no status to check
        /// here.
        /// </summary>
        public static GM_gps_fix_t8 GPSGetFixType()
        {
            return GM_DLLImports.GM_GPSGetFixType();
        }

        public static GM_Error_t32 GPSGetLocation(out GM_Point_t aCurPos, bool aGetLatLon)
        {
            // Convert.ToByte turns aGetLatLon into 1 for true and 0 for false.
            return GM_DLLImports.GM_GPSGetLocation(out aCurPos, Convert.ToByte(aGetLatLon));
        }

        public static GM_Error_t32 GPSGetTime(out DateTime aFixTime)
        {
            long secondsSince1970;
            double fractionalSeconds;
            GM_Error_t32 result = GM_DLLImports.GM_GPSGetTimeEx(out secondsSince1970, out fractionalSeconds);
            // Whole and fractional seconds are summed: 86400 and 0.5 give 86400.5, which
            // AddSeconds turns into one day and half a second past the base value.
            double totalSeconds = Convert.ToDouble(secondsSince1970) + fractionalSeconds;
            // The base DateTime has Kind Unspecified. aFixTime is computed even when result
            // reports an error, and a total outside the DateTime range makes AddSeconds throw
            // ArgumentOutOfRangeException.
            aFixTime = new DateTime(1970, 1, 1).AddSeconds(totalSeconds);
            return result;
        }

        public static GM_Error_t32 GPSGetVelocity(out float aVelocity)
        {
            return GM_DLLImports.GM_GPSGetVelocity(out aVelocity);
        }
    }
}
