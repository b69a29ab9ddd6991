/*
 * Decides whether a product formula passes a filter on a consolidated composition value. It takes
 * the single non-concentrate entry for the material, then compares either its ingoing weight or
 * its percentage with the filter value. When the material is absent, the shared not-found rules
 * decide the result.
 */
using Bestmix.Business.Helpers.QueryDefinitions.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Product;

namespace Bestmix.Business.Helpers.QueryDefinitions.Evaluators;

public static class ProductConsolidatedCompositionFilterEvaluator
{
    public static bool Evaluate(Formula formula, ProductConsolidatedCompositionValueFilter filter, bool queryAsEmpty)
    {
        var consolidatedCompositionValue = formula.ConsolidatedComposition.Values.SingleOrDefault(x => x.IngredientId == filter.MaterialId!.Value && !x.IsConsolidatedConcentrate);
        if (consolidatedCompositionValue == null)
        {
            return NumericComparisonHelper.HandleNotFoundOperatorClause(filter.OperatorName, filter.Value, queryAsEmpty);
        }

        // Any value type other than IngoingWeight compares the percentage.
        if (filter.ValueTypeName == FormulaCompositionValueType.IngoingWeight.Name)
        {
            // Ingoing weight in percentual recipes is scaled to a percentage before comparing. For
            // example, 0.25 becomes 25.
            var entityValue = formula.DomainSubTypeName == BestmixRecipeSubType.PercentualRecipe.Name
                ? consolidatedCompositionValue.IngoingWeight * 100
                : consolidatedCompositionValue.IngoingWeight;
            return Evaluate(filter, entityValue);
        }
        else
        {
            var entityValue = consolidatedCompositionValue.Percentage;
            return Evaluate(filter, entityValue);
        }
    }

    private static bool Evaluate(ProductConsolidatedCompositionValueFilter filter, double? value)
    {
        // A null value throws instead of taking the not-found path.
        return NumericComparisonHelper.Compare(value ?? throw new ArgumentNullException(nameof(value)), filter.OperatorName, filter.Value, false);
    }
}
