/*
 * Lists the two sources a multiblend list can come from, each with a default display text; only
 * Dimension also declares a plural text, "Dimensions", next to its singular one.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixMultiblendListsSource : NorrorelEnumWithPluralName, IHasTranslateToken
    {
        [DefaultTranslation("Multiblend project")]
        public static BestmixMultiblendListsSource MultiblendProject;

        [DefaultTranslation("Dimension")]
        [DefaultTranslationPlural("Dimensions")]
        public static BestmixMultiblendListsSource Dimension;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
