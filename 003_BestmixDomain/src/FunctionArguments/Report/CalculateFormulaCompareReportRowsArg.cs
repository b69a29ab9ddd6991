/*
 * Holds three lists of formula compare report rows, one each for composition, quality and prices.
 * There is no constructor, so all three are null until set.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Report;

namespace Bestmix.Domain.FunctionArguments.Report
{
    public class CalculateFormulaCompareReportRowsArg : CustomFunctionArgument
    {
        public List<ReportFormulaCompareCompositionRow> ReportFormulaCompareCompositionRows { get; set; }
        public List<ReportFormulaCompareQualityRow> ReportFormulaCompareQualityRows { get; set; }
        public List<ReportFormulaComparePricesRow> ReportFormulaComparePricesRows { get; set; }
    }
}
