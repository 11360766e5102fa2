using System.Runtime.InteropServices;

namespace GlobalMapper.Types
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct GM_RoughnessGridParams_um
    {
        /// <summary>
        /// Int-sized enum value that selects the land cover to roughness table.
        /// </summary>
        public GM_RoughnessTable_t umTable;

        public GM_RoughnessGridFlags_t32 umFlags;

        public GM_Rectangle_um umBounds;

        [MarshalAs(UnmanagedType.LPWStr)] public string umDesc; // description of the new grid, should account for the roughness table used

        public double umXSpacing;
        public double umYSpacing;
        /// <summary>
        /// One byte, where 0 is false; it sits last, so native padding after it follows the native
        /// rules.
        /// </summary>
        public byte umCreateAreas;
    }
}
