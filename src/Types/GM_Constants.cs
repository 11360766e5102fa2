using System;

namespace GlobalMapper.Types
{
    /// <summary>
    /// Helpers shared by the wrappers that walk native memory.
    /// </summary>
    public static class GM_Constants
    {
        /// <summary>
        /// Returns the base pointer moved by a byte offset. The sum is taken in 64 bits, so it
        /// holds for addresses above 2 GB.
        /// </summary>
        public static IntPtr PointerAdd(IntPtr aBase, int aOffset)
        {
            return new IntPtr(aBase.ToInt64() + aOffset);
        }
    }
}
