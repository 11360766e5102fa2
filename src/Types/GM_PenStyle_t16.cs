/*
 * Numbers line pen styles as 16-bit codes in groups, each starting at a fixed base and bracketed
 * by FIRST and LAST markers. The groups are basic styles from 0, directed side patterns from 8,
 * directed tracks at 64, both-sides no-line at 112, solid-with-symbol at 128, end symbols at 256,
 * custom dashes at 320, elevation-shaded at 384, offset lines at 448 and additional styles at
 * 1024. A style's group is found by checking FIRST <= value <= LAST, and each LAST_PLUS_ONE is the
 * exclusive end. The largest value, 1026, fits easily in ushort.
 */
namespace GlobalMapper.Types
{
    public enum GM_PenStyle_t16 : ushort
    {
        PEN_SOLID=0,
        PEN_DASH,
        PEN_DOT,
        PEN_DASHDOT,
        PEN_DASHDOTDOT,
        PEN_NULL,
        PEN_RAILROAD,
        PEN_STRIPED,

        /// <summary>
        /// This takes the next value after PEN_STRIPED (7), so it is 8, and PEN_LEFT_FACING_LINE
        /// shares that value as the group's first real style.
        /// </summary>
        PEN_FIRST_DIRECTED,
        PEN_LEFT_FACING_LINE = PEN_FIRST_DIRECTED,
        PEN_RIGHT_FACING_LINE,
        PEN_COMB_LONG_TEETH_LEFT,
        PEN_COMB_LONG_TEETH_RIGHT,
        PEN_COMB_WIDE_SPACED_LEFT,
        PEN_COMB_WIDE_SPACED_RIGHT,
        PEN_COMB_ALTERNATING_LEFT,
        PEN_COMB_ALTERNATING_RIGHT,
        PEN_COMB_COUPLED_LEFT,
        PEN_COMB_COUPLED_RIGHT,
        PEN_COMB_TRIPLET_LEFT,
        PEN_COMB_TRIPLET_RIGHT,
        PEN_RAKE_NARROW_SPACED_LEFT,
        PEN_RAKE_NARROW_SPACED_RIGHT,
        PEN_RAKE_LARGE_SPACED_LEFT,
        PEN_RAKE_LARGE_SPACED_RIGHT,
        PEN_MINUS_SIGNS_LEFT,
        PEN_MINUS_SIGNS_RIGHT,
        PEN_PLUS_SIGNS_LEFT,
        PEN_PLUS_SIGNS_RIGHT,
        PEN_DOTS_LEFT,
        PEN_DOTS_RIGHT,
        PEN_T_SHAPED_LEFT,
        PEN_T_SHAPED_RIGHT,
        PEN_RECTS_LEFT,
        PEN_RECTS_RIGHT,
        PEN_SQUARES_LEFT,
        PEN_SQUARES_RIGHT,
        PEN_HALF_CIRCLE_NARROW_LEFT,
        PEN_HALF_CIRCLE_NARROW_RIGHT,
        PEN_HALF_CIRCLE_WIDE_LEFT,
        PEN_HALF_CIRCLE_WIDE_RIGHT,
        PEN_DIAMONDS_LEFT,
        PEN_DIAMONDS_RIGHT,
        PEN_T_SHAPED_LEFT_NO_LINE,
        PEN_T_SHAPED_RIGHT_NO_LINE,
        PEN_SCALLOP_LEFT,
        PEN_SCALLOP_RIGHT,
        PEN_SCALLOP_BOTH,
        /// <summary>
        /// FIRST + 38 is 46, the value PEN_SCALLOP_BOTH reaches by auto-increment (39 styles from
        /// 8). If a directed style is added without raising this offset, it falls outside the range
        /// check.
        /// </summary>
        PEN_LAST_DIRECTED = PEN_FIRST_DIRECTED + 38,
        /// <summary>
        /// This is 47, one past the last directed style.
        /// </summary>
        PEN_LAST_DIRECTED_PLUS_ONE,

        /// <summary>
        /// The explicit 64 leaves 48 to 63 unassigned, so codes in that gap match no style.
        /// </summary>
        PEN_FIRST_DIRECTED_TRACK = 64,
        PEN_V_TRACK_FORWARD = PEN_FIRST_DIRECTED_TRACK,
        PEN_V_TRACK_REVERSE,
        PEN_C_TRACK_FORWARD,
        PEN_C_TRACK_REVERSE,
        PEN_ARROW_TRACK_FORWARD,
        PEN_ARROW_TRACK_REVERSE,
        PEN_V_TRACK_SOLID_FORWARD,
        PEN_V_TRACK_SOLID_REVERSE,
        /// <summary>
        /// FIRST + 7 is 71, which is PEN_V_TRACK_SOLID_REVERSE, the eighth track style counting
        /// from 64.
        /// </summary>
        PEN_LAST_DIRECTED_TRACK = PEN_FIRST_DIRECTED_TRACK + 7,
        PEN_LAST_DIRECTED_TRACK_PLUS_ONE,

        PEN_FIRST_BOTH_SIDES_NO_LINE = 112,
        PEN_MINUS_SIGNS_BOTH_NO_LINE = PEN_FIRST_BOTH_SIDES_NO_LINE,
        /// <summary>
        /// The offset is 0 because the group holds one style: FIRST and LAST are both 112, and
        /// PLUS_ONE is 113.
        /// </summary>
        PEN_LAST_BOTH_SIDES_NO_LINE = PEN_FIRST_BOTH_SIDES_NO_LINE + 0,
        PEN_LAST_BOTH_SIDES_NO_LINE_PLUS_ONE,

        PEN_FIRST_SOLID_SYMBOL = 128,
        PEN_SOLID_WITH_X = PEN_FIRST_SOLID_SYMBOL,
        PEN_SOLID_DIAMONDS,
        PEN_SOLID_EMPTY_DIAMONDS,
        PEN_SOLID_CIRCLES,
        PEN_SOLID_EMPTY_CIRCLES,
        /// <summary>
        /// FIRST + 4 is 132, which is PEN_SOLID_EMPTY_CIRCLES, the fifth style counting from 128.
        /// </summary>
        PEN_LAST_SOLID_SYMBOL = PEN_FIRST_SOLID_SYMBOL + 4,
        PEN_LAST_SOLID_SYMBOL_PLUS_ONE,

        PEN_FIRST_END_SYMBOL = 256,
        PEN_ARROW_TO_START = PEN_FIRST_END_SYMBOL,
        PEN_ARROW_TO_END,
        PEN_EMPTY_CIRCLE_AT_START,
        PEN_EMPTY_CIRCLE_AT_END,
        PEN_STRIPED_BLACK_EDGES,
        PEN_ARROW_TO_BOTH_ENDS,
        PEN_ARROW_TO_START_DASHED,
        PEN_ARROW_TO_END_DASHED,
        PEN_ARROW_TO_BOTH_ENDS_DASHED,
        PEN_MAP_LAYOUT_ARROWS_START,
        PEN_MLE_EMPTY_CIRCLE_AT_START,
        PEN_MLE_EMPTY_CIRCLE_AT_END,
        PEN_MLE_ARROW_TO_END,
        PEN_MLE_SOLID_CIRCLE_TO_END,
        PEN_MLE_SOLID_SQUARE_TO_END,
        PEN_MLE_EMPTY_SQUARE_TO_END,
        PEN_MLE_FEATHERS_TO_END,
        PEN_MLE_EQUILAT_TO_END,
        PEN_MLE_HALFNHALF_TO_END,
        PEN_MLE_SOLID_CIRCLE_TO_START,
        PEN_MLE_SOLID_SQUARE_TO_START,
        PEN_MLE_EMPTY_SQUARE_TO_START,
        PEN_MLE_FEATHERS_TO_START,
        PEN_MAP_LAYOUT_ARROWS_END,
        /// <summary>
        /// FIRST + 23 is 279, which is PEN_MAP_LAYOUT_ARROWS_END, the 24th end-symbol style
        /// counting from 256.
        /// </summary>
        PEN_LAST_END_SYMBOL = PEN_FIRST_END_SYMBOL + 23,
        PEN_LAST_END_SYMBOL_PLUS_ONE,

        PEN_FIRST_CUSTOM_DASH_STYLE = 320,
        PEN_DASH_VERY_SHORT_WIDE_SPACED = PEN_FIRST_CUSTOM_DASH_STYLE,
        PEN_DASH_SHORT_WIDE_SPACED,
        PEN_DASH_LONG_WIDE_SPACED,
        PEN_DASH_ULTRA_SHORT_CLOSE_SPACED,
        PEN_DASH_LONG_CLOSE_SPACED,
        /// <summary>
        /// FIRST + 4 is 324, which is PEN_DASH_LONG_CLOSE_SPACED.
        /// </summary>
        PEN_LAST_CUSTOM_DASH_STYLE = PEN_FIRST_CUSTOM_DASH_STYLE + 4,
        PEN_LAST_CUSTOM_DASH_STYLE_PLUS_ONE,

        PEN_FIRST_ELEVATION_STYLE = 384,
        PEN_ELEV_SHADED_SOLID = PEN_FIRST_ELEVATION_STYLE,
        PEN_ELEV_SHADED_DASH,
        PEN_ELEV_SHADED_DOT,
        PEN_ELEV_SHADED_DASHDOT,
        PEN_ELEV_SHADED_DASHDOTDOT,
        /// <summary>
        /// FIRST + 4 is 388, which is PEN_ELEV_SHADED_DASHDOTDOT.
        /// </summary>
        PEN_LAST_ELEVATION_STYLE = PEN_FIRST_ELEVATION_STYLE + 4,
        PEN_LAST_ELEVATION_STYLE_PLUS_ONE,

        PEN_FIRST_OFFSET_LINE_STYLE = 448,
        PEN_OFFSET_LINE_LEFT = PEN_FIRST_OFFSET_LINE_STYLE,
        PEN_OFFSET_LINE_RIGHT,
        PEN_OFFSET_LINE_LEFT_COMB,
        PEN_OFFSET_LINE_RIGHT_COMB,
        PEN_OFFSET_LINE_LEFT_COMB_LONG_TEETH,
        PEN_OFFSET_LINE_RIGHT_COMB_LONG_TEETH,
        PEN_OFFSET_LINE_LEFT_COMB_WIDE_SPACED,
        PEN_OFFSET_LINE_RIGHT_COMB_WIDE_SPACED,
        /// <summary>
        /// FIRST + 7 is 455, which is PEN_OFFSET_LINE_RIGHT_COMB_WIDE_SPACED.
        /// </summary>
        PEN_LAST_OFFSET_LINE_STYLE = PEN_FIRST_OFFSET_LINE_STYLE + 7,
        PEN_LAST_OFFSET_LINE_STYLE_PLUS_ONE,

        PEN_FIRST_ADDITIONAL_STYLE = 1024,
        PEN_RAILROAD_WIDE = PEN_FIRST_ADDITIONAL_STYLE,
        PEN_RAILROAD_DOUBLE,
        /// <summary>
        /// This is 1026, one past PEN_RAILROAD_DOUBLE (1025), so it is the exclusive end of the
        /// last group. Because of the gaps between groups, it is not a count of defined styles.
        /// </summary>
        PEN_NUM_STYLES = PEN_FIRST_ADDITIONAL_STYLE + 2,

        /// <summary>
        /// This is 6, the same value as PEN_RAILROAD (SOLID 0 through RAILROAD 6). Since two names
        /// share the value, converting 6 to text may yield either name.
        /// </summary>
        PEN_FIRST_STYLIZED = 6,
    }
}
