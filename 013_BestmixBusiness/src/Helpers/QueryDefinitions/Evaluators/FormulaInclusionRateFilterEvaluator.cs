/*
 * Compares a formula's inclusion rate, on product or on dry matter as the filter chooses, against
 * the filter value using the filter's operator. When the chosen rate is null, the not-found rule
 * decides the result according to queryAsEmpty.
 */
using Bestmix.Business.Helpers.QueryDefinitions.Helpers;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;

namespace Bestmix.Business.Helpers.QueryDefinitions.Evaluators;

public static class FormulaInclusionRateFilterEvaluator
{
    public static bool Evaluate(Formula formula, InclusionRateFilter filter, bool queryAsEmpty)
    {
        // The dry-matter key here is spelled OnDm. Any other base name throws.
        double? value = filter.InclusionRateBaseName switch
        {
            "OnProduct" => formula.InclusionRate,
            "OnDm" => formula.InclusionRateDM,
            _ => throw new ArgumentOutOfRangeException()
        };

        return value.HasValue
            ? NumericComparisonHelper.Compare(value.Value, filter.OperatorName, filter.Value, false)
            : NumericComparisonHelper.HandleNotFoundOperatorClause(filter.OperatorName, filter.Value, queryAsEmpty);
    }
}
