/*
 * Names the chart color palettes a user can choose. Each field carries a default translation and a
 * ColorPalette attribute that marks its palette type and category, and in the fields shown every
 * palette is marked Predefined and Chart. Instances expose TranslateToken, Type, Category and
 * ColorNames. GetPredefinedChartColorPalettes narrows the full list from the shared NorrorelEnum
 * helper to members whose Category is Chart and whose Type is Predefined. That filter reads only
 * the Type and Category properties, not the attributes, so its result depends on those properties
 * being set on each instance.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes.ColorAttributes;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;

namespace Norrorel.Framework.NorrorelEnums
{
    public class NorrorelColorPalette : NorrorelEnum, IHasTranslateToken
    {
        // Predefined chart color palettes
        [DefaultTranslation("Chameleon")]
        [ColorPalette(NorrorelColorPaletteType.Predefined, NorrorelColorPaletteCategory.Chart)]
        public static NorrorelColorPalette ChameleonPalette;
        [DefaultTranslation("Charts")]
        [ColorPalette(NorrorelColorPaletteType.Predefined, NorrorelColorPaletteCategory.Chart)]
        public static NorrorelColorPalette DXChartsPalette;
        [DefaultTranslation("In a fog")]
        [ColorPalette(NorrorelColorPaletteType.Predefined, NorrorelColorPaletteCategory.Chart)]
        public static NorrorelColorPalette InAFogPalette;
        [DefaultTranslation("Nature colors")]
        [ColorPalette(NorrorelColorPaletteType.Predefined, NorrorelColorPaletteCategory.Chart)]
        public static NorrorelColorPalette NatureColorsPalette;
        [DefaultTranslation("Northern lights")]
        [ColorPalette(NorrorelColorPaletteType.Predefined, NorrorelColorPaletteCategory.Chart)]
        public static NorrorelColorPalette NorthernLightsPalette;
        [DefaultTranslation("Office")]
        [ColorPalette(NorrorelColorPaletteType.Predefined, NorrorelColorPaletteCategory.Chart)]
        public static NorrorelColorPalette OfficePalette;
        [DefaultTranslation("Pastel kit")]
        [ColorPalette(NorrorelColorPaletteType.Predefined, NorrorelColorPaletteCategory.Chart)]
        public static NorrorelColorPalette PastelKitPalette;
        [DefaultTranslation("Terracotta pie")]
        [ColorPalette(NorrorelColorPaletteType.Predefined, NorrorelColorPaletteCategory.Chart)]
        public static NorrorelColorPalette TerracottaPiePalette;
        [DefaultTranslation("The trees")]
        [ColorPalette(NorrorelColorPaletteType.Predefined, NorrorelColorPaletteCategory.Chart)]
        public static NorrorelColorPalette TheTreesPalette;
        [DefaultTranslation("Office 2013")]
        [ColorPalette(NorrorelColorPaletteType.Predefined, NorrorelColorPaletteCategory.Chart)]
        public static NorrorelColorPalette Office2013Palette;
        [DefaultTranslation("Blue warm")]
        [ColorPalette(NorrorelColorPaletteType.Predefined, NorrorelColorPaletteCategory.Chart)]
        public static NorrorelColorPalette BlueWarmPalette;
        [DefaultTranslation("Blue")]
        [ColorPalette(NorrorelColorPaletteType.Predefined, NorrorelColorPaletteCategory.Chart)]
        public static NorrorelColorPalette BluePalette;
        [DefaultTranslation("Blue II")]
        [ColorPalette(NorrorelColorPaletteType.Predefined, NorrorelColorPaletteCategory.Chart)]
        public static NorrorelColorPalette BlueIIPalette;
        [DefaultTranslation("Blue green")]
        [ColorPalette(NorrorelColorPaletteType.Predefined, NorrorelColorPaletteCategory.Chart)]
        public static NorrorelColorPalette BlueGreenPalette;
        [DefaultTranslation("Green")]
        [ColorPalette(NorrorelColorPaletteType.Predefined, NorrorelColorPaletteCategory.Chart)]
        public static NorrorelColorPalette GreenPalette;
        [DefaultTranslation("Green yellow")]
        [ColorPalette(NorrorelColorPaletteType.Predefined, NorrorelColorPaletteCategory.Chart)]
        public static NorrorelColorPalette GreenYellowPalette;
        [DefaultTranslation("Yellow")]
        [ColorPalette(NorrorelColorPaletteType.Predefined, NorrorelColorPaletteCategory.Chart)]
        public static NorrorelColorPalette YellowPalette;
        [DefaultTranslation("Yellow orange")]
        [ColorPalette(NorrorelColorPaletteType.Predefined, NorrorelColorPaletteCategory.Chart)]
        public static NorrorelColorPalette YellowOrangePalette;
        [DefaultTranslation("Orange")]
        [ColorPalette(NorrorelColorPaletteType.Predefined, NorrorelColorPaletteCategory.Chart)]
        public static NorrorelColorPalette OrangePalette;
        [DefaultTranslation("Orange red")]
        [ColorPalette(NorrorelColorPaletteType.Predefined, NorrorelColorPaletteCategory.Chart)]
        public static NorrorelColorPalette OrangeRedPalette;
        [DefaultTranslation("Red orange")]
        [ColorPalette(NorrorelColorPaletteType.Predefined, NorrorelColorPaletteCategory.Chart)]
        public static NorrorelColorPalette RedOrangePalette;
        [DefaultTranslation("Red")]
        [ColorPalette(NorrorelColorPaletteType.Predefined, NorrorelColorPaletteCategory.Chart)]
        public static NorrorelColorPalette RedPalette;
        [DefaultTranslation("Red violet")]
        [ColorPalette(NorrorelColorPaletteType.Predefined, NorrorelColorPaletteCategory.Chart)]
        public static NorrorelColorPalette RedVioletPalette;
        [DefaultTranslation("Violet")]
        [ColorPalette(NorrorelColorPaletteType.Predefined, NorrorelColorPaletteCategory.Chart)]
        public static NorrorelColorPalette VioletPalette;
        [DefaultTranslation("Violet II")]
        [ColorPalette(NorrorelColorPaletteType.Predefined, NorrorelColorPaletteCategory.Chart)]
        public static NorrorelColorPalette VioletIIPalette;
        [DefaultTranslation("Marquee")]
        [ColorPalette(NorrorelColorPaletteType.Predefined, NorrorelColorPaletteCategory.Chart)]
        public static NorrorelColorPalette MarqueePalette;
        [DefaultTranslation("Slipstream")]
        [ColorPalette(NorrorelColorPaletteType.Predefined, NorrorelColorPaletteCategory.Chart)]
        public static NorrorelColorPalette SlipstreamPalette;

        /// <summary>
        /// Satisfies IHasTranslateToken. None of the members in this class read it, and the filter
        /// below does not depend on it.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }
        /// <summary>
        /// Compared against NorrorelColorPaletteType.Predefined by GetPredefinedChartColorPalettes.
        /// A palette with any other Type is left out of that result, even when its Category is
        /// Chart.
        /// </summary>
        public NorrorelColorPaletteType Type { get; set; }
        /// <summary>
        /// Compared against NorrorelColorPaletteCategory.Chart by the same filter. Type and
        /// Category must both match for a palette to be included.
        /// </summary>
        public NorrorelColorPaletteCategory Category { get; set; }
        /// <summary>
        /// This list has no initializer, so it stays null until something assigns it.
        /// GetPredefinedChartColorPalettes never reads it, so a palette with null or empty
        /// ColorNames still passes the filter.
        /// </summary>
        public List<string> ColorNames { get; set; }


        public static NorrorelColorPalette GetByName(string name)
        {
            // Lookup by declared field name goes through the shared helper typed to this class, so
            // the caller gets a NorrorelColorPalette without casting.
            return GetByName<NorrorelColorPalette>(name);
        }

        public static List<NorrorelColorPalette> GetAll()
        {
            // This list is the source that GetPredefinedChartColorPalettes filters, so any member
            // returned here can appear in that result once its Type and Category match.
            return GetAll<NorrorelColorPalette>();
        }

        public static List<NorrorelColorPalette> GetPredefinedChartColorPalettes()
        {
            // Each call runs GetAll again and builds a new list, so callers may change the
            // returned list without affecting later calls. Example: GetAll returns ten palettes,
            // eight have Category Chart and Type Predefined, and two differ in either value. The
            // result then holds those eight, in GetAll's order, because Where keeps the order of
            // its input.
            return GetAll().Where(p => p.Category == NorrorelColorPaletteCategory.Chart && p.Type == NorrorelColorPaletteType.Predefined).ToList();
        }
    }
}
