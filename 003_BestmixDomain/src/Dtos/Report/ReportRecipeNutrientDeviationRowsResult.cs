/*
 * Wraps a list of nutrient deviation rows as a result. The constructor keeps the passed list
 * reference itself, so later changes to that list show through.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Report
{
    public sealed class ReportRecipeNutrientDeviationRowsResult
    {
        public ReportRecipeNutrientDeviationRowsResult(List<ReportRecipeNutrientDeviationRow> rawRecipeNutrientDeviationRows)
        {
            RawRecipeNutrientDeviationRows = rawRecipeNutrientDeviationRows;
        }

        public List<ReportRecipeNutrientDeviationRow> RawRecipeNutrientDeviationRows { get; set; }
    }
}
