/*
 * Represents named colors as instances that each wrap an ArgbColor holding alpha, red, green and
 * blue channels. The static fields, tagged with ArgbColor attributes, give the named colors used
 * across the UI. The conversion methods move values between this wrapper, hex or color-name
 * strings, CSS rgb() text and System.Drawing.Color, and each one builds a new NorrorelColor rather
 * than changing an existing one. GetByName and GetAll pass lookups to the shared NorrorelEnum
 * helpers typed to this class.
 */
using Norrorel.Framework.Attributes.ColorAttributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Norrorel.Framework.NorrorelEnums
{
    public class NorrorelColor : NorrorelEnum
    {
        [ArgbColor("#00000000")]
        public static NorrorelColor None;
        [ArgbColor("#00ffffff")]
        public static NorrorelColor Transparent;
        [ArgbColor("#ffd8d8d8")]
        public static NorrorelColor LightGray;
        [ArgbColor("#ffd7003c")]
        public static NorrorelColor Red;
        [ArgbColor("#fffdca40")]
        public static NorrorelColor Yellow;
        [ArgbColor("#ff000000")]
        public static NorrorelColor NormalText;
        [ArgbColor("#ffd7003c")]
        public static NorrorelColor Error;
        [ArgbColor("#fffdca40")]
        public static NorrorelColor Warning;
        [ArgbColor("#ffececec")]
        public static NorrorelColor Textbox_Readonly_Background;
        [ArgbColor("#fff4f4f4")]
        public static NorrorelColor Grid_AlternateRow;
        [ArgbColor("#1a13a552")]
        public static NorrorelColor Grid_FocusedCell;
        [ArgbColor("#1a16579e")]
        public static NorrorelColor Grid_AutoFilterFocus;
        [ArgbColor("#1a13a552")]
        public static NorrorelColor Grid_DragDropHeaderAllowDrop;
        [ArgbColor("#1ad7003c")]
        public static NorrorelColor Grid_DragDropHeaderCannotDrop;
        [ArgbColor("#ffffffff")]
        public static NorrorelColor Grid_RowBackground;
        [ArgbColor("#2616579e")]
        public static NorrorelColor TreeGridColor_LevelHighlightEvenRow;
        [ArgbColor("#1a16579e")]
        public static NorrorelColor TreeGridColor_LevelHighlightAlternateRow;
        [ArgbColor("#ff797979")]
        public static NorrorelColor Wizard_UnavailableItem;
        [ArgbColor("#ff16579e")]
        public static NorrorelColor Wizard_Highlight;
        [ArgbColor("#3316579e")]
        public static NorrorelColor Wizard_Shadow;
        [ArgbColor("#ff16579e")]
        public static NorrorelColor Tile_HighlightBorder;
        [ArgbColor("#ffd8d8d8")]
        public static NorrorelColor Tile_LightBorder;
        [ArgbColor("#ff797979")]
        public static NorrorelColor Tile_DarkBorder;
        [ArgbColor("#1a16579e")]
        public static NorrorelColor Tile_HighlightBackground;
        [ArgbColor("#fff4f4f4")]
        public static NorrorelColor Navigation_Header;
        [ArgbColor("#fff4f4f4")]
        public static NorrorelColor GroupBox_Header;
        [ArgbColor("#fff4f4f4")]
        public static NorrorelColor GroupBox_Header_Collapsed;
        [ArgbColor("#ffffffff")]
        public static NorrorelColor AuditFooter_Background;
        [ArgbColor("#ffd8d8d8")]
        public static NorrorelColor AuditFooter_Border;
        [ArgbColor("#fff4f4f4")]
        public static NorrorelColor LayoutPanel_Header;
        [ArgbColor("#fff4f4f4")]
        public static NorrorelColor NorrorelTabItem_Normal_HeaderBackground;
        [ArgbColor("#ffffffff")]
        public static NorrorelColor NorrorelTabItem_Selected_HeaderBackground;
        [ArgbColor("#1a16579e")]
        public static NorrorelColor NorrorelTabItem_Hover_HeaderBackground;
        [ArgbColor("#0000ffff")]
        public static NorrorelColor NorrorelTabItem_Focused_HeaderBackground;
        [ArgbColor("#ff16579e")]
        public static NorrorelColor NorrorelTabItem_Alternative_HeaderForeground;
        [ArgbColor("#ff16579e")]
        public static NorrorelColor NorrorelTabItem_Hover_HeaderForeground;
        [ArgbColor("#ffececec")]
        public static NorrorelColor NorrorelHeaderedContentControl_HeaderBackground;
        [ArgbColor("#ff16579e")]
        public static NorrorelColor ButtonBackgroundBlue;
        [ArgbColor("#ff999999")]
        public static NorrorelColor DisabledReadOnlyText;
        // Additional hardcoded colors that we will want to be able to set in UI
        [ArgbColor("00ffffff")]
        public static NorrorelColor DashboardBackground;
        [ArgbColor("4000D400")]
        public static NorrorelColor DashboardValidDropBackground;
        [ArgbColor("00D400")]
        public static NorrorelColor DashboardValidDropBorder;
        [ArgbColor("40FF0000")]
        public static NorrorelColor DashboardInvalidDropBackground;
        [ArgbColor("FF0000")]
        public static NorrorelColor DashboardInvalidDropBorder;
        [ArgbColor("2000D4FF")]
        public static NorrorelColor DashboardDragPreviewBackground;
        [ArgbColor("00D4FF")]
        public static NorrorelColor DashboardDragPreviewBorder;
        [ArgbColor("000000")]
        public static NorrorelColor DashboardGridLines;
        [ArgbColor("20000000")]
        public static NorrorelColor DashboardTileBorder;
        [ArgbColor("00D4FF")]
        public static NorrorelColor DashboardSelectedTileBorder;
        
        /// <summary>
        /// Chains to an ArgbColor with all four channels zero. A default color therefore has alpha
        /// 0 and is fully transparent black, never null.
        /// </summary>
        public NorrorelColor()
            : this(new ArgbColor(0,0,0,0))
        {
        }

        /// <summary>
        /// Rejecting null here lets every conversion method below read the ArgbColor channels
        /// without a null check of its own.
        /// </summary>
        public NorrorelColor(ArgbColor argbColor)
        {
            if (argbColor == null)
            {
                throw new ArgumentNullException("argbColor");
            }

            ArgbColor = argbColor;
        }

        /// <summary>
        /// Channel order in this class is alpha, red, green, blue. FromDrawingColor shows this
        /// order when it passes c.A, c.R, c.G and c.B to the ArgbColor constructor.
        /// </summary>
        public ArgbColor ArgbColor { get; set; }

        public string ToHtmlStyleColor()
        {
            // Alpha is dropped. A color with Alpha 128, Red 10, Green 20 and Blue 30 becomes
            // "rgb(10,20,30)", so a semi-transparent color shows as opaque wherever this string is
            // used.
            return $"rgb({ArgbColor.Red},{ArgbColor.Green},{ArgbColor.Blue})";
        }

        /// <summary>
        /// Accepted input:
        /// hex value format eg "#ff16579e" [alpha|red|green|blue], single byte values (00ff) or full colors (0016579e)
        /// hex value format eg "16579e" [red|green|blue], single byte values (00ff) or full colors (0016579e)
        /// hex color name or named color, eg Blue or "blue"/"#blue". all standard colors and more, see <see cref="System.Drawing.KnownColor"/>.
        /// </summary>
        /// <param name="hexValueOrName">Hex value or color name.</param>
        /// <see cref="System.Drawing.KnownColor"/>
        public static NorrorelColor FromHexValueOrName(string hexValueOrName)
        {
            // Parsing, and what happens on text that is neither hex nor a known color name, are
            // decided in ArgbColor.FromHexValueOrName. Its result is always wrapped in a new
            // instance, so a null from that call would make the constructor throw
            // ArgumentNullException.
            return new NorrorelColor(ArgbColor.FromHexValueOrName(hexValueOrName));
        }

        /// <summary>
        /// Produces hex value as color string in form #aarrggbb , i.e. full alpha,red,green and blue but in hexadecimal format.
        /// </summary>
        public string ToHexValue()
        {
            // Formatting belongs entirely to ArgbColor.ToHexValue, so the output here matches what
            // the wrapped value produces on its own.
            return ArgbColor.ToHexValue();
        }

        /// <summary>
        /// NorrorelColor from <see cref="System.Drawing.Color"/>
        /// </summary>
        /// <param name="c">The drawing color.</param>
        public static NorrorelColor FromDrawingColor(System.Drawing.Color c)
        {
            // Copies only the four channel bytes. The named-color identity of the
            // System.Drawing.Color is not kept, so a later ToDrawingColor gives an unnamed color
            // with the same ARGB values.
            return new NorrorelColor(new ArgbColor(c.A, c.R, c.G, c.B));
        }
         
        /// <summary>
        /// NorrorelColor from <see cref="System.Drawing.Color"/>, if null will get default color (<see cref="NorrorelColor()"/>).
        /// </summary>
        /// <param name="c">The drawing color or null.</param>
        public static NorrorelColor FromDrawingColor(System.Drawing.Color? c)
        {
            // A null Color? gives the fully transparent default from the parameterless
            // constructor, not null, so callers always receive an instance they can convert
            // further.
            if (!c.HasValue)
            {
                return new NorrorelColor();
            }

            return FromDrawingColor(c.Value);
        }

        /// <summary>
        /// <see cref="System.Drawing.Color"/> from NorrorelColor
        /// </summary>
        public System.Drawing.Color ToDrawingColor()
        {
            // Color.FromArgb takes alpha first and then red, green and blue. This matches the
            // order FromDrawingColor reads them in, so a round trip keeps all four channel values.
            return System.Drawing.Color.FromArgb(ArgbColor.Alpha, ArgbColor.Red, ArgbColor.Green, ArgbColor.Blue);
        }

        public NorrorelColor WithOpacity(double opacity)
        {
            // Returns a new wrapper around whatever ArgbColor.WithOpacity gives back, and this
            // instance's ArgbColor property is not reassigned. How opacity maps onto alpha, and
            // which range it accepts, are decided inside ArgbColor.WithOpacity.
            return new NorrorelColor(ArgbColor.WithOpacity(opacity));
        }


        public static NorrorelColor GetByName(string name)
        {
            // Looks up a declared field name through the shared helper typed to this class. Colors
            // built by the factory methods above are separate instances created on the spot.
            return GetByName<NorrorelColor>(name);
        }

        public static List<NorrorelColor> GetAll()
        {
            // Returns the members through the shared NorrorelEnum helper, typed as NorrorelColor
            // so callers need no cast.
            return GetAll<NorrorelColor>();
        }
    }
}
