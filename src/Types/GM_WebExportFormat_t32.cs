/*
 * Codes for tiled web export formats; Export_VirtualEarth and Export_BingMaps share value 1, so
 * both names mean one format, and ToString may return either name.
 */
namespace GlobalMapper.Types
{
    public enum GM_WebExportFormat_t32 : uint
    {
        Export_GoogleMaps = 0x00000000,
        Export_VirtualEarth = 0x00000001,
        Export_BingMaps = 0x00000001,
        Export_KMLRaster = 0x00000002,
        Export_WorldWind = 0x00000003,
        Export_TMS = 0x00000004,
        Export_OSM = 0x00000005,
        Export_MBTiles = 0x00000006,
        Export_RMaps = 0x00000007,
        Export_Zoomify = 0x00000008,
        Export_GeoPackage = 0x00000009,
        Export_MBVTiles = 0x0000000a,
        /// <summary>
        /// Counts the distinct codes 0 to 10; because of the shared value 1, there are 12 names for
        /// 11 codes.
        /// </summary>
        Export_NumWebFormats = 0x0000000B
    }
}
