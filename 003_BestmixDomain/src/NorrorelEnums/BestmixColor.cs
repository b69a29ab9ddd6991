/*
 * Names the application's colors as static NorrorelColor fields, each valued by an ArgbColor
 * attribute written as #AARRGGBB. The first hex pair is opacity, and the other three are red,
 * green and blue. Many entries reuse one RGB value at different opacities; for example, Green is
 * ff and LightGreen is 1a on 13a550.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.ColorAttributes;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixColor : NorrorelColor
    {
        // Basic colors
        [ArgbColor("#ffffffff")]
        public static NorrorelColor White;
        [ArgbColor("#ff000000")]
        public static NorrorelColor Black;
        [ArgbColor("#ffee9a1b")]
        public static NorrorelColor Orange;
        [ArgbColor("#ff13a550")]
        public static NorrorelColor Green;
        /// <summary>
        /// Alpha 1a is 26 of 255, about 10 percent, so the Light colors are faint tints of the
        /// full-strength RGB values.
        /// </summary>
        [ArgbColor("#1a16579e")]
        public static NorrorelColor LightBlue;
        [ArgbColor("#1a13a550")]
        public static NorrorelColor LightGreen;
        [ArgbColor("#1afdca40")]
        public static NorrorelColor LightYellow;
        [ArgbColor("#1ad7003c")]
        public static NorrorelColor LightRed;
        [ArgbColor("#ff797979")]
        public static NorrorelColor DarkGray;

        // Grid cell colors
        [ArgbColor("#4dffffff")]
        public static NorrorelColor GridCellColorWhite;
        /// <summary>
        /// Alpha 4d is 77 of 255, about 30 percent, and six of the eleven grid cell colors use it.
        /// </summary>
        [ArgbColor("#4d000000")]
        public static NorrorelColor GridCellColorBlack;
        [ArgbColor("#fff8d6a4")]
        public static NorrorelColor GridCellColorDarkOrange;
        [ArgbColor("#fffae5c6")]
        public static NorrorelColor GridCellColorLightOrange;
        [ArgbColor("#4dfdca40")]
        public static NorrorelColor GridCellColorYellow;
        /// <summary>
        /// Alpha 80 is 128 of 255, roughly half opacity.
        /// </summary>
        [ArgbColor("#80FFC200")]
        public static NorrorelColor GridCellColorYellowWarning;
        [ArgbColor("#4d13a550")]
        public static NorrorelColor GridCellColorGreen;
        [ArgbColor("#4d16579e")]
        public static NorrorelColor GridCellColorBlue;
        [ArgbColor("#ffeec3cf")]
        public static NorrorelColor GridCellColorDarkRed;
        [ArgbColor("#fff7ccd8")]
        public static NorrorelColor GridCellColorLightRed;
        [ArgbColor("#4d797979")]
        public static NorrorelColor GridCellColorDarkGray;

        // Other
        [ArgbColor("#fff4f4f4")]
        public static NorrorelColor IndexPanelBackground;
        /// <summary>
        /// These three constraint colors hold the same value as GridCellColorYellow but are
        /// separate fields, so each must be edited on its own.
        /// </summary>
        [ArgbColor("#4dfdca40")]
        public static NorrorelColor GridColor_ConstraintsValueEqual;
        [ArgbColor("#4dfdca40")]
        public static NorrorelColor GridColor_MinConstraintsValueEqual;
        [ArgbColor("#4dfdca40")]
        public static NorrorelColor GridColor_MaxConstraintsValueEqual;
        [ArgbColor("#4dd7003c")]
        public static NorrorelColor GridCellColorError;
        /// <summary>
        /// Warning and Success repeat Orange and Green at full opacity rather than at the 4d grid
        /// tint.
        /// </summary>
        [ArgbColor("#ffee9a1b")]
        public static NorrorelColor GridCellColorWarning;
        [ArgbColor("#ff13a550")]
        public static NorrorelColor GridCellColorSuccess;
        [ArgbColor("#ff16579e")]
        public static NorrorelColor GridCellColorFocused;
        [ArgbColor("#1a13a550")]
        public static NorrorelColor GridColor_HighLightedValue;
        [ArgbColor("#ff000000")]
        public static NorrorelColor GridCellDefaultTextColor;

        // Modes
        [ArgbColor("#0000ffff")]
        public static NorrorelColor Main;
        /// <summary>
        /// Alpha 00 makes this, like Main, fully transparent whatever its RGB part. Among the mode
        /// colors, only ConnectedUat is opaque.
        /// </summary>
        [ArgbColor("#0000ffff")]
        public static NorrorelColor Management;
        [ArgbColor("#ffd7003c")]
        public static NorrorelColor ConnectedUat;

        // Optimize
        [ArgbColor("#6613a550")]
        public static NorrorelColor OptimizeOptimal;
        /// <summary>
        /// The optimize colors use alpha 66, which is 102 of 255 or 40 percent.
        /// </summary>
        [ArgbColor("#66ee9a1b")]
        public static NorrorelColor OptimizeSubOptimal;
        [ArgbColor("#66d7003c")]
        public static NorrorelColor OptimizeInfeasible;

        // Blom
        [ArgbColor("#ffd8d8d8")]
        public static NorrorelColor ProductOnlyMaterial;
        /// <summary>
        /// Alpha cc is 204 of 255, about 80 percent. Each Alternate entry is its partner's d8d8d8
        /// at that lower opacity.
        /// </summary>
        [ArgbColor("#ccd8d8d8")]
        public static NorrorelColor ProductOnlyMaterialAlternate;
        [ArgbColor("#ffd8d8d8")]
        public static NorrorelColor DratavikAddedIngredient;
        [ArgbColor("#ccd8d8d8")]
        public static NorrorelColor DratavikAddedIngredientAlternate;

        // Advisor chart
        [ArgbColor("#1ad7003c")] // Red with 10% opacity
        public static NorrorelColor ConflictingConstraints;

        // Modern UI
        [ArgbColor("#ffa5a5a5")]
        public static NorrorelColor TextMutedDisabled;

        public BestmixColor()
        {
        }
    }
}
