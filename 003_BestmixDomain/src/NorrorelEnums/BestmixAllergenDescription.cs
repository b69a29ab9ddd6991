/*
 * Defines three translatable choices of which allergen text to use: description, extended
 * description or fixed declaration text.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums;

public class BestmixAllergenDescription : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Description")]
    public static BestmixAllergenDescription Description;
    [DefaultTranslation("Extended description")]
    public static BestmixAllergenDescription ExtendedDescription;
    [DefaultTranslation("Fixed declaration text")]
    public static BestmixAllergenDescription FixedDeclarationText;

    public NorrorelTranslateToken TranslateToken { get; set; }
}
