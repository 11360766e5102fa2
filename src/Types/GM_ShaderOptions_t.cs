using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
    /// <summary>
    /// Elevation shader display options, passed to the engine by ref and read back from the
    /// pointer it returns.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct GM_ShaderOptions_t
    {
        /// <summary>
        /// Internal so callers cannot set it; code that passes the struct to the engine fills it
        /// with the struct size.
        /// </summary>
        internal uint _Size;
    }
}
