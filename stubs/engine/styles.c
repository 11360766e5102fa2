/*
 * Stand-in for the native mapping engine (not the engine itself): the draw styles of feature
 * classes. Every class starts with one plain style per feature type: a black dot, a black solid
 * line one pixel wide, a grey solid area with a black border.
 */
#include "gm.h"

#include <string.h>

void class_style(int aType, uint16_t aClass, Style *aStyle)
{
    (void)aClass;
    memset(aStyle, 0, sizeof(*aStyle));
    if (aType == FT_POINT) {
        aStyle->Point.Scale = 1.0f;
        aStyle->Point.Font.Color = 0xFF000000u;
    } else if (aType == FT_LINE) {
        aStyle->Line.PenWidth = 1;
        aStyle->Line.PenColor = 0xFF000000u;
        aStyle->Line.Font.Color = 0xFF000000u;
    } else {
        aStyle->Area.BorderPenWidth = 1;
        aStyle->Area.BorderPenColor = 0xFF000000u;
        aStyle->Area.BrushColor = 0xFF808080u;
        aStyle->Area.BrushStyle = 1;    /* BRUSH_SOLID */
        aStyle->Area.Font.Color = 0xFF000000u;
    }
}
