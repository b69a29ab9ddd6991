/*
 * Enumerates the choices for limiting a recipe query by customer: all recipes, only general
 * recipes, or only customer-specific recipes. Each value has a default translation text and a
 * TranslateToken that can be set.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Recipe.Enums;

public class RecipeCustomerSpecificFilter : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("All recipes")]
    public static RecipeCustomerSpecificFilter All;

    [DefaultTranslation("General recipes")]
    public static RecipeCustomerSpecificFilter General;

    [DefaultTranslation("Customer specific recipes")]
    public static RecipeCustomerSpecificFilter CustomerSpecific;

    public NorrorelTranslateToken TranslateToken { get; set; }
}
