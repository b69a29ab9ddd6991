/*
 * Matches a formula's domain subtype name against the subtype selected by the filter operator.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula;

namespace Bestmix.Business.Helpers.QueryDefinitions.Evaluators;

public static class FormulaTypeFilterEvaluator
{
    public static bool Evaluate(Formula formula, FormulaTypeFilter filter)
    {
        // The recipe and product operators map to the same two subtypes, so PercentualRecipes and
        // PercentualProducts give identical results. Unknown operators throw.
        return filter.OperatorName switch
        {
            "PercentualRecipes" => formula.DomainSubTypeName == BestmixRecipeSubType.PercentualRecipe.Name,
            "AbsoluteRecipes" => formula.DomainSubTypeName == BestmixRecipeSubType.AbsoluteRecipe.Name,
            "PercentualProducts" => formula.DomainSubTypeName == BestmixRecipeSubType.PercentualRecipe.Name,
            "AbsoluteProducts" => formula.DomainSubTypeName == BestmixRecipeSubType.AbsoluteRecipe.Name,
            _ => throw new ArgumentOutOfRangeException(nameof(filter.OperatorName))
        };
    }
}
