using System;
using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
    /// <summary>
    /// Setup for combining two grids cell by cell. Layers cross as native handles; the
    /// properties below convert.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct GM_GridCombineSetup_t
    {
        IntPtr _Layer1;
        IntPtr _Layer2;
        public GM_CombineOp_t8 mCombineOp;
        public GM_CombineOpFlags_t32 mFlags;
        /// <summary>
        /// The value the CombineOp_KeepFirstIfSecondGTVal and CombineOp_KeepFirstIfSecondLTVal
        /// operations compare against.
        /// </summary>
        public double mAddValue;

        public GM_Layer_t mLayer1
        {
            get { return new GM_Layer_t(_Layer1, false); }
            set { _Layer1 = (value == null) ? IntPtr.Zero : value.Handle; }
        }
        public GM_Layer_t mLayer2
        {
            get { return new GM_Layer_t(_Layer2, false); }
            set { _Layer2 = (value == null) ? IntPtr.Zero : value.Handle; }
        }
    }
}
