using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula;

namespace Bestmix.Business.Helpers.QueryDefinitions.Evaluators;

public static class ParametersBooleanFilterEvaluator
{
    public static bool Evaluate(Formula formula, FormulaParametersBooleanFilter filter)
    {
        // Checks whether to return true when the value of a type bool is false
        var parameterValue = formula.ParameterValues?.SingleOrDefault(x => x.ParameterId == filter.ParameterId);
        // An unparsable value becomes false, so it matches a filter looking for false.
        if (parameterValue != null)
        {
            bool.TryParse(parameterValue.Value?.ToString(), out var booleanValue);
            return booleanValue == filter.Value;
        }

        // if the value is false, then when the Value has not been set, return true
        if (filter.Value == false)
        {
            return true;
        }

        return false;
    }
}
