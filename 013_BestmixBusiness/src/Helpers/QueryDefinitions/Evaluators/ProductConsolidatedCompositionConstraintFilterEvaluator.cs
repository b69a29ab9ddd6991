/*
 * Decides whether a product formula passes a filter on one limit of a consolidated material
 * constraint. It finds the matching constraint that is not a concentrate, then picks the limit
 * named by the filter and compares it with the filter value. A missing constraint is handled by
 * the shared not-found rules.
 */
using Bestmix.Business.Helpers.QueryDefinitions.Helpers;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Product;

namespace Bestmix.Business.Helpers.QueryDefinitions.Evaluators;

public static class ProductConsolidatedCompositionConstraintFilterEvaluator
{
    public static bool Evaluate(Formula formula, ProductConsolidatedCompositionConstraintFilter filter, bool queryAsEmpty)
    {
        // SingleOrDefault throws if more than one non-concentrate constraint matches the material
        // id.
        var consolidatedMaterialConstraint = formula.ConsolidatedMaterialConstraints.SingleOrDefault(x => x.MaterialTypedId.Id == filter.MaterialId!.Value && !x.IsConcentrate);
        if (consolidatedMaterialConstraint == null)
        {
            return NumericComparisonHelper.HandleNotFoundOperatorClause(filter.ConstraintOperatorName, filter.Value, queryAsEmpty);
        }

        // Any constraint name other than LowerLimit, UpperLimit or Maximum reads Minimum.
        var entityValue = filter.ConstraintName == FormulaCompositionConstraint.LowerLimit.Name
            ? consolidatedMaterialConstraint.LowerLimit
            : filter.ConstraintName == FormulaCompositionConstraint.UpperLimit.Name
                ? consolidatedMaterialConstraint.UpperLimit
                : filter.ConstraintName == FormulaCompositionConstraint.Maximum.Name
                    ? consolidatedMaterialConstraint.Maximum
                    : consolidatedMaterialConstraint.Minimum;

        return Evaluate(filter, entityValue);
    }

    private static bool Evaluate(ProductConsolidatedCompositionConstraintFilter filter, double? value)
    {
        // A null limit throws instead of being treated as a missing value.
        return NumericComparisonHelper.Compare(value ?? throw new ArgumentNullException(nameof(value)), filter.ConstraintOperatorName, filter.Value, false);
    }
}
