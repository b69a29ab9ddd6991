/*
 * Holds four formula filter operators as NorrorelEnum static fields with default labels. Two test
 * whether an ingredient is offered in a formula and two whether it is present in the solution,
 * each pair being a test and its negation.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Ingredient.Enums;

public class IngredientFormulaFilterOperator : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Offered in")]
    public static IngredientFormulaFilterOperator OfferedIn;
    [DefaultTranslation("Not offered in")] 
    public static IngredientFormulaFilterOperator NotOfferedIn;
    [DefaultTranslation("Is present in the solution")] 
    public static IngredientFormulaFilterOperator IsPresentInTheSolution;
    [DefaultTranslation("Is not present in the solution")] 
    public static IngredientFormulaFilterOperator IsNotPresentInTheSolution;
    public NorrorelTranslateToken TranslateToken { get; set; }
}
