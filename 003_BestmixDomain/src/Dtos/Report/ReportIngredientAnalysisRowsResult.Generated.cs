/*
 * Wraps the list of nutrient analysis rows built for a report; the constructor stores the given
 * list reference as it is, and the setter can replace it.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Newtonsoft.Json;


namespace Bestmix.Domain.Dtos.Report
{
    public class ReportIngredientAnalysisRowsResult
    {
        public ReportIngredientAnalysisRowsResult(List<ReportIngredientAnalysisRow> rawIngredientAnalysisRows)
        {
            RawIngredientAnalysisRows = rawIngredientAnalysisRows;
        }

        public List<ReportIngredientAnalysisRow> RawIngredientAnalysisRows { get; set; }
    }
}
