/*
 * Checks whether a formula's field-list parameter holds one of the filter's codes, or none of them
 * for IsNotIn, comparing without regard to case.
 */
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.Helpers.QueryDefinitions.Evaluators;

public static class ParametersFieldListFilterEvaluator
{
    public static bool Evaluate(Formula formula, ParametersFieldListFilter filter)
    {
        // Entries with an empty persisted value are ignored. SingleOrDefault throws if more than
        // one entry for the parameter has a value.
        var parameterValue = formula.ParameterValues.SingleOrDefault(x => x.ParameterId == filter.ParameterId && x.PersistedValue.IsNotNullOrEmpty());

        if (parameterValue != null)
        {
            // The persisted JSON is read as text so it can be compared with the codes.
            var value = parameterValue.PersistedValue.FromJson(Norrorel.Framework.NorrorelEnums.NorrorelDataType.Text).ToString();
            return filter.OperatorName switch
            {
                "IsIn" => filter.Codes.Any(x => x.Equals(value, StringComparison.OrdinalIgnoreCase)),
                "IsNotIn" => !filter.Codes.Any(x => x.Equals(value, StringComparison.OrdinalIgnoreCase)),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        // A formula without a value is never in the code list, so IsIn fails and IsNotIn passes.
        // queryAsEmpty is not consulted here.
        return filter.OperatorName switch
        {
            "IsIn" => false,
            "IsNotIn" => true,
            _ => throw new ArgumentOutOfRangeException()
        };
    }
}
