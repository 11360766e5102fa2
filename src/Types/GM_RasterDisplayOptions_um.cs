/*
 * Gives the native layout of raster display options: contrast, sampling, blending, transparency,
 * per-channel color adjustment, band selection and color grading, ending with a transparent-color
 * list given as a pointer and count.
 */
using System;
using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct GM_RasterDisplayOptions_um
    {
        public uint umSize;

        public GM_ContrastMode_t8 umContrastMode;

        public byte umAutoClipCollar;

        public byte umColorIntensity;

        public GM_SamplingMethod_t8 umSamplingMethod;

        public byte umTextureMap;

        public GM_BlendMode_t8 umBlendMode;

        public ushort umTranslucency;

        public byte umTransparent;

        public uint umTransparentColor;

        public byte umTransparentColorDist;

        /// <summary>
        /// sbyte allows negative percentages, so a channel can be lowered as well as raised, within
        /// -128 to 127.
        /// </summary>
        public sbyte umRedAdjustPercent;

        public sbyte umGreenAdjustPercent;

        public sbyte umBlueAdjustPercent;

        public byte umBandLayoutValid;

        public byte umBandIdxRed;

        public byte umBandIdxGreen;

        public byte umBandIdxBlue;

        public double umContrastNumStdDev;

        public byte umContrastShared;

        public byte umColorGradeValid;

        public byte umColorGradeRedInMin;

        public byte umColorGradeRedInMax;

        public byte umColorGradeRedOutMin;

        public byte umColorGradeRedOutMax;

        /// <summary>
        /// The grading fields run red, blue, green, not RGB order. Sequential layout ties their
        /// native offsets to this order, so they must not be reordered.
        /// </summary>
        public byte umColorGradeBlueInMin;

        public byte umColorGradeBlueInMax;

        public byte umColorGradeBlueOutMin;

        public byte umColorGradeBlueOutMax;

        public byte umColorGradeGreenInMin;

        public byte umColorGradeGreenInMax;

        public byte umColorGradeGreenOutMin;

        public byte umColorGradeGreenOutMax;

        public float umColorGradeSaturation;

        /// <summary>
        /// Pointer to the transparent colors. The number of entries is in
        /// umTransparentColorListSize, which follows it.
        /// </summary>
        public IntPtr umTransparentColorList;

        public uint umTransparentColorListSize;
    }
}
