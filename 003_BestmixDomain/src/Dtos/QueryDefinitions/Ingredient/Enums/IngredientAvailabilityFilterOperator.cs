/*
 * Defines the two availability filter operators, available in and not available in, as
 * NorrorelEnum static fields with default labels, one the negation of the other.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Ingredient.Enums;

public class IngredientAvailabilityFilterOperator: NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Available in")]
    public static IngredientAvailabilityFilterOperator Available;
    [DefaultTranslation("Not available in")] 
    public static IngredientAvailabilityFilterOperator NotAvailable;
    public NorrorelTranslateToken TranslateToken { get; set; }
}
