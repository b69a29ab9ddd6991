/*
 * Offers three choices for narrowing ingredients by customer: all of them, only general ones, or
 * only customer-specific ones. Each is a NorrorelEnum static field whose attribute gives its
 * default label.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Ingredient.Enums;

public class IngredientCustomerSpecificFilter : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("All ingredients")] public static IngredientCustomerSpecificFilter All;
    [DefaultTranslation("General ingredients")] public static IngredientCustomerSpecificFilter General;
    [DefaultTranslation("Customer specific ingredients")] public static IngredientCustomerSpecificFilter CustomerSpecific;
    public NorrorelTranslateToken TranslateToken { get; set; }
}
