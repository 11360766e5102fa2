/*
 * Stand-in for the native mapping engine (not the engine itself): reading the cells of grid
 * layers. A cell's value is its stored value in the layer's elevation units, turned to metres,
 * with the layer's elevation overrides applied (scale and offset, then the valid range: values
 * outside it are clamped when ClampVals says so and else no data; no-data cells take the void
 * elevation when VoidValid says so).
 */
#include "gm.h"

#include <math.h>

/* The continuous (column, row) of a position in the layer's projection; 1 when inside the grid. */
int grid_locate(const Layer *aLayer, double aX, double aY, double *aCol, double *aRow)
{
    const double *g = aLayer->GeoTransform;
    double det = g[1] * g[5] - g[2] * g[4], dx = aX - g[0], dy = aY - g[3];
    if (aLayer->Width <= 0 || det == 0)
        return 0;
    *aCol = (g[5] * dx - g[2] * dy) / det;
    *aRow = (g[1] * dy - g[4] * dx) / det;
    return *aCol >= 0 && *aRow >= 0 && *aCol < aLayer->Width && *aRow < aLayer->Height;
}

/* The value of a cell in metres; 0 when it has none (outside, no data, out of the valid range). */
int grid_value(const Layer *aLayer, int aCol, int aRow, float *aValue)
{
    const GM_ElevationOverrides_t *o = &aLayer->ElevOverrides;
    if (aLayer->Values == NULL || aCol < 0 || aRow < 0 || aCol >= aLayer->Width || aRow >= aLayer->Height)
        return 0;
    float v = aLayer->Values[(long)aRow * aLayer->Width + aCol];
    if (v == aLayer->NoData || isnan(v)) {
        if (!o->VoidValid)
            return 0;
        *aValue = o->VoidElev;
        return 1;
    }
    v = (float)((v * elev_unit_meters(aLayer->ElevUnits)) * o->Scale + o->Offset);
    if (o->MinValid && v < o->MinElev) {
        if (!o->ClampVals)
            return 0;
        v = o->MinElev;
    }
    if (o->MaxValid && v > o->MaxElev) {
        if (!o->ClampVals)
            return 0;
        v = o->MaxElev;
    }
    *aValue = v;
    return 1;
}

/* The lowest and highest cell values; 0 when the grid has none. */
int grid_range(const Layer *aLayer, float *aLow, float *aHigh)
{
    int any = 0;
    float v;
    for (int r = 0; r < aLayer->Height; r++)
        for (int c = 0; c < aLayer->Width; c++)
            if (grid_value(aLayer, c, r, &v)) {
                if (!any || v < *aLow) *aLow = v;
                if (!any || v > *aHigh) *aHigh = v;
                any = 1;
            }
    return any;
}
