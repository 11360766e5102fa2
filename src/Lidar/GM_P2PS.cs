using System;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using GlobalMapper.Types;

namespace GlobalMapper.Lidar
{
    /// <summary>
    /// This structure provides information on GPS fit error/residual
    /// </summary>
    public struct GM_GpsFitError_t
    {
        /// <summary>
        /// Specifies whether the results are valid.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool mValid;
        /// <summary>
        /// Min distance between GPS and estimated camera positions after bundle adjustmen / registration (meters)
        /// </summary>
        public Double mMin;
        /// <summary>
        /// Mean distance between GPS and estimated camera positions after bundle adjustmen / registration (meters)
        /// </summary>
        public Double mMean;
        /// <summary>
        /// Median distance between GPS and estimated camera positions after bundle adjustmen / registration (meters)
        /// </summary>
        public Double mMedian;
        /// <summary>
        /// Max distance between GPS and estimated camera positions after bundle adjustmen / registration (meters)
        /// </summary>
        public Double mMax;

        /// <summary>
        /// Main constructor for a GM_GpsFitError_t structure.
        /// </summary>
        public GM_GpsFitError_t(bool aValid = false) {
            // The distances start at zero; the value is marked valid only when aValid says so.
            mValid = aValid;
            mMin = 0.0;
            mMean = 0.0;
            mMedian = 0.0;
            mMax = 0.0;
        }
    }

    /// <summary>
    /// This class stores a specific pixel-wgs84 location pair
    /// to be used in control points for pixel-to-points and in extra points for other processes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class GM_P2PImagePixel_t
    {
        /// <summary>
        /// The pixel of a location within an image.
        /// </summary>
        public GM_Point_t mPixelPos;
        /// <summary>
        /// The filename of an image containing a location.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string mImageFilename;

        /// <summary>
        /// Main constructor for a GM_P2PImagePixel_t structure.
        /// </summary>
        public GM_P2PImagePixel_t(string mImageFilename = null) { 
            this.mImageFilename = mImageFilename;
        }
    }

    /// <summary>
    /// This class stores a control point for pixel-to-points.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class GM_P2PControlPoint_t
    {
        /// <summary>
        /// The name of the point.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string mName;
        /// <summary>
        /// The wgs84 location of the point (longitude/X is stored in X, latitude and Y is stored in Y, and elevation in Z).
        /// </summary>
        public GM_Point3D_t mLatLonPos;
        /// <summary>
        /// A list of GM_P2PImagePixel_t objects specifying the pixel location in the images for control point.
        /// </summary>
        public GM_P2PImagePixel_t mImagePixelList;
        /// <summary>
        /// The size of mImagePixelList.
        /// </summary>
        public UInt32 mImagePixelCount;
        /// <summary>
        /// Main constructor for a GM_P2PControlPoint_t structure.
        /// </summary>
        public GM_P2PControlPoint_t(string mName = null,
                                    GM_P2PImagePixel_t mImagePixelList = null,
                                    UInt32 mImagePixelCount = 0) { 
            this.mName = mName;
            this.mImagePixelList = mImagePixelList;
            this.mImagePixelCount = mImagePixelCount;
        }
    }
}
