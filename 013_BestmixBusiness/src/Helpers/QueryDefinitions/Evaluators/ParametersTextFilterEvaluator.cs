/*
 * Applies the filter's text operator to a formula's text parameter value. Entries whose persisted
 * value is empty, or whose Value is null, are treated like a missing parameter and follow the
 * no-value rule.
 */
using Bestmix.Business.Helpers.QueryDefinitions.Helpers;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.Helpers.QueryDefinitions.Evaluators;

public static class ParametersTextFilterEvaluator
{
    public static bool Evaluate(Formula formula, StringParameterFilterClause filter)
    {
        // SingleOrDefault throws if more than one entry for the parameter has a persisted value.
        var parameterValue = formula.ParameterValues.SingleOrDefault(x => x.ParameterId == filter.ParameterId && x.PersistedValue.IsNotNullOrEmpty());
        if (parameterValue != null)
        {
            if (parameterValue.Value?.ToString() is { } textValue)
            {
                return Evaluate(filter, textValue);
            }
        }

        // Do not query entities without values in the parameter of the type Text with the operators NotStarts, NotContains & NotEnds
        return StringComparisonHelper.QueryEntitiesWithoutStringValues(filter.OperatorName);
    }

    /// <summary>
    /// The operator name is interpreted by StringComparisonHelper.Compare, with the formula's value
    /// as the first argument and the filter value as the third.
    /// </summary>
    private static bool Evaluate(StringParameterFilterClause filter, string entityValue)
    {
        return StringComparisonHelper.Compare(entityValue, filter.OperatorName, filter.Value);
    }
}
