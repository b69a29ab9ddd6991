/*
 * Extends the formula comparison report argument with recipe base rows for consolidated
 * composition, allergens and claims, plus external constraint and declaration rows.
 */
using System.Collections.Generic;
using Bestmix.Domain.Dtos.Report;

namespace Bestmix.Domain.FunctionArguments.Report
{
    /// <summary>
    /// No constructor is declared, so instances come from a parameterless one that needs the base
    /// class to have one too; all five lists start null.
    /// </summary>
    public class CalculateRecipeBaseCompareReportRowsArg : CalculateFormulaCompareReportRowsArg
    {
        public List<ReportRecipeBaseCompareConsolidatedCompositionRow>
            ReportFormulaCompareConsolidatedCompositionRows
        {
            get;
            set;
        }

        public List<ReportRecipeBaseCompareAllergensRow> ReportFormulaCompareAllergensRows { get; set; }
        public List<ReportRecipeBaseCompareClaimsRow> ReportFormulaCompareClaimsRows { get; set; }
        public List<ReportFormulaCompareExternalConstraintRow> ReportFormulaCompareExternalConstraintRows { get; set; }
        public List<ReportFormulaCompareDeclarationRow> ReportFormulaCompareDeclarationRows { get; set; }
        
    }
}
