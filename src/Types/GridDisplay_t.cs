/*
 * Grid display choice: a lat/lon grid, a grid in the view projection, or no grid; the default
 * value 0 is eLatLonGrid.
 */
namespace GlobalMapper.Types
{
    public enum GridDisplay_t : byte
    {
        eLatLonGrid = 0,
        eViewProjGrid = 1,
        eNoGrid = 2
    }
}
