/*
 * Defines three ingredient text properties: code, description and extended description. The fields
 * are typed as the base NorrorelEnum, so reaching TranslateToken needs a cast to this class.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Ingredient.Enums;

public class IngredientStringProperty : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Code")]
    public static NorrorelEnum Code;

    [DefaultTranslation("Description")]
    public static NorrorelEnum Description;

    [DefaultTranslation("Extended description")]
    public static NorrorelEnum ExtendedDescription;

    public NorrorelTranslateToken TranslateToken { get; set; }
}
