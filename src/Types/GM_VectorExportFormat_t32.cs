/*
 * Codes for vector export formats, numbered 0 to 10 without gaps; Export_NumVectorFormats (11)
 * counts them and can bound a loop or an array.
 */
namespace GlobalMapper.Types
{
    public enum GM_VectorExportFormat_t32 : uint
    {
        Export_DXF = 0x00000000,
        Export_Shapefile = 0x00000001,
        Export_KML = 0x00000002,
        Export_MapInfo_MIF = 0x00000003,
        Export_MapInfo_TAB = 0x00000004,
        Export_WaspMap = 0x00000005,
        Export_SimpleText = 0x00000006,
        Export_CSV = 0x00000007,
        Export_SVG = 0x00000008,
        Export_SpatialDB = 0x00000009,
        /// <summary>
        /// Unlike its neighbours this member has a GM_ prefix, but it is still the next code in
        /// sequence, 10.
        /// </summary>
        GM_Export_DWG = 0x0000000A,
        Export_NumVectorFormats = 0x0000000B
    }
}
