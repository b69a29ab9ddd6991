/*
 * Holds one external constraint's values for a formula in a comparison report, linked to the
 * formula through the inherited FormulaId. The numeric fields are nullable, so a missing weight,
 * percentage, batch, limit or ingredient count stays null rather than reading as zero.
 */
namespace Bestmix.Domain.Dtos.Report
{
    public class ReportFormulaCompareExternalConstraintRow : ReportFormulaCompareRow
    {
        public int ExternalConstraintId { get; set; }

        public string Code { get; set; }

        public string Description { get; set; }

        public string ExtendedDescription { get; set; }

        public string ExternalConstraintTypeName { get; set; }

        public string ExternalConstraintTypeDisplayValue { get; set; }

        public double? Weight { get; set; }

        public double? Percentage { get; set; }

        public double? Batch { get; set; }

        public int? IngredientsUsed { get; set; }

        public double? Maximum { get; set; }

        public double? Minimum { get; set; }

        public double? LowerLimit { get; set; }

        public double? UpperLimit { get; set; }

        public string ConstraintTypeDisplayValue { get; set; }
    }
}
