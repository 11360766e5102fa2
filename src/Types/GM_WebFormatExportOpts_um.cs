/*
 * Internal option set for one web export: map name and description, zoom levels, raster tile
 * format, flags, translucency, X and Y resolution, tile size, file and path names, and an
 * unmanaged umTileCount pointer.
 */
using System;

namespace GlobalMapper.Types
{
    internal struct GM_WebFormatExportOpts_um
    {
        public string umMapName;
        public int umMaxZoomLevel;
        public UInt32 umNumZoomLevels;
        public GM_RasterExportFormat_t32 umFormat;
        /// <summary>
        /// Holds an OR of GM_WebExportFlags_t32 bits; zero is DEFAULT_WEB_EXPORT.
        /// </summary>
        public GM_WebExportFlags_t32 umFlags;
        public string umApiKey;
        public string umBgMapName;                
        public Double umTranslucency;              
        public Double umXRes;                  
        public Double umYRes;                  
        public string umWWTilePath;
        public IntPtr umTileCount;             
        public string umCustomTileFName;
        public string umMapDescription;    
        public string umMapType;                      
        public UInt32 umTileSize;               
    }
}
