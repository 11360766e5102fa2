/*
 * Numbers the kinds of online data source as 32-bit unsigned codes, with no gaps from 0x00 to
 * 0x1a.
 */
namespace GlobalMapper.Types
{
    /// <summary>
    /// The uint base type fixes each value at 32 bits, which matches the umType field of
    /// GM_OnlineSourceInfo_um when it is marshaled.
    /// </summary>
    public enum GM_OnlineSourceType_t32 : uint
    {
        SourceType_WMS                  = 0x00,
        SourceType_WMTS                 = 0x01,
        SourceType_WFS                  = 0x02,
        SourceType_WCS                  = 0x03,
        SourceType_IntermapWebSite      = 0x04,
        SourceType_OSM                  = 0x05,
        SourceType_TMS                  = 0x06,
        SourceType_GoogleMaps           = 0x07,
        SourceType_SpatialOnDemand      = 0x08,
        SourceType_MapMart              = 0x09,
        SourceType_IntermapGMS          = 0x0a,
        SourceType_DigitalGlobeWMS      = 0x0b,
        SourceType_ServerLimit          = 0x0c,
        SourceType_WebSite              = 0x0d,
        SourceType_External             = 0x0e,
        SourceType_GvlfLidar            = 0x0f,
        SourceType_VWorldDEM            = 0x10,
        SourceType_GeoPackage           = 0x11,
        SourceType_MBTiles              = 0x12,
        SourceType_RMaps                = 0x13,
        SourceType_REST_FeatureService  = 0x14,
        SourceType_DynamicWFS           = 0x15,
        SourceType_DynamicWMS           = 0x16,
        SourceType_DynamicWMTS          = 0x17,
        SourceType_MVT                  = 0x18,
        SourceType_Entwine              = 0x19,
        SourceType_DynamicEntwine       = 0x1a,

        /// <summary>
        /// This is not a real source kind. It takes the next value, 0x1b (27), which equals the
        /// number of defined kinds, so it can bound loops and range checks. A new kind must go
        /// above it to keep that true.
        /// </summary>
        SourceType_NumTypes
    }
}
