using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
    /// <summary>
    /// How gaps in a generated grid are filled. A class with sequential layout, so it is
    /// embedded by value at the end of the native grid generation setup.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class GM_FillGapsParams_t
    {
        public GM_GridGapFillAlg_t8 mGapFillAlg;
    }
}
