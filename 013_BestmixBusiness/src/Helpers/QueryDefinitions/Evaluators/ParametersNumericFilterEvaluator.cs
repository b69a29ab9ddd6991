/*
 * Compares a formula's numeric parameter value against the filter using the filter's operator.
 * When the formula holds no persisted value for the parameter, the not-found rule applies instead.
 */
using Bestmix.Business.Helpers.QueryDefinitions.Helpers;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.Helpers.QueryDefinitions.Evaluators;

public static class ParametersNumericFilterEvaluator
{
    public static bool Evaluate(Formula formula, NumericParameterFilterClause filter, bool queryAsEmpty)
    {
        // Only entries with a persisted value count. SingleOrDefault throws if several such
        // entries share the parameter id.
        var parameterValue = formula.ParameterValues.SingleOrDefault(x => x.ParameterId == filter.ParameterId && x.PersistedValue.IsNotNullOrEmpty());

        // An entry that is present but has a null Value reaches the private overload, which throws
        // ArgumentNullException instead of applying the not-found rule.
        return parameterValue != null
            ? Evaluate(filter, (double?)parameterValue.Value)
            : NumericComparisonHelper.HandleNotFoundOperatorClause(filter.OperatorName, filter.Value, queryAsEmpty);
    }

    private static bool Evaluate(NumericParameterFilterClause filter, double? value)
    {
        if (value == null)
        {
            throw new ArgumentNullException(nameof(value));
        }

        return NumericComparisonHelper.Compare(value.Value, filter.OperatorName, filter.Value, false);
    }
}
