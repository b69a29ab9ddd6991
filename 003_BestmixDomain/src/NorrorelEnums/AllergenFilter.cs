/*
 * Defines three translatable allergen filter choices. The CrossContamination field's default text
 * adds the abbreviation in parentheses.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums;

public class AllergenFilter : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("All")]
    public static AllergenFilter All;
    [DefaultTranslation("Present")]
    public static AllergenFilter Present;
    [DefaultTranslation("Cross-contamination (CC)")]
    public static AllergenFilter CrossContamination;

    public NorrorelTranslateToken TranslateToken { get; set; }
}
