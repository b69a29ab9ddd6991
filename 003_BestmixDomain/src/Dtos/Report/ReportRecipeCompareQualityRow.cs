/*
 * Extends the formula quality comparison row with an optional value for an alternative site.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Security;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.Dtos.Report
{
    public class ReportRecipeCompareQualityRow : ReportFormulaCompareQualityRow
    {
        public double? AlternativeSiteValue { get; set; }
    }
}
