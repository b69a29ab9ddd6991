/*
 * Decides whether a Recipe or Product formula passes a text filter on its code, description or
 * extended description. It picks the property by filter name and formula type, then hands the
 * value to the shared string comparison with the filter's operator and value.
 */
using Bestmix.Business.Helpers.QueryDefinitions.Helpers;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;

namespace Bestmix.Business.Helpers.QueryDefinitions.Evaluators;

public static class StringFilterEvaluator
{
    public static bool Evaluate(Formula formula, StringFilter filter)
    {
        return filter.PropertyName switch
        {
            "Code" when formula is Recipe recipe => Evaluate(filter, recipe.Code),
            "Code" when formula is Product product => Evaluate(filter, product.Code),
            "Description" when formula is Recipe recipe => Evaluate(filter, recipe.DescriptionText ?? string.Empty),
            "Description" when formula is Product product => Evaluate(filter, product.DescriptionText ?? string.Empty),
            "ExtendedDescription" when formula is Recipe recipe => Evaluate(filter, recipe.ExtendedDescriptionText ?? string.Empty),
            "ExtendedDescription" when formula is Product product => Evaluate(filter, product.ExtendedDescriptionText ?? string.Empty),
            _ => throw new ArgumentOutOfRangeException(nameof(formula)),
        };
    }

    private static bool Evaluate(StringFilter filter, string entityValue)
    {
        return StringComparisonHelper.Compare(entityValue, filter.OperatorName, filter.Value);
    }
}
