/*
 * Raster export formats numbered from 0 (GeoTIFF) upward by one. Export_NumRasterFormats is 14,
 * the count, and new formats go before it.
 */
namespace GlobalMapper.Types
{
    public enum GM_RasterExportFormat_t32 : uint
    {
        Export_GeoTIFF,
        Export_JPG,
        Export_PNG,
        Export_Erdas_Imagine,
        Export_BMP,
        Export_ECW,
        Export_BIL_Raster,
        Export_JPEG2000,
        Export_NITF,
        Export_BIP,
        Export_BSQ,
        Export_EsriGDB_Raster,
        Export_CADRG_CIB,
        Export_GMG_WebTiles,

        Export_NumRasterFormats
    }
}
