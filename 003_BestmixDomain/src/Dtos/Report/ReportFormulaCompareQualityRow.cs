/*
 * Holds one nutrient's quality values for a formula in a comparison report: the value plus its
 * minimum, maximum, limits and target, each nullable so an absent bound stays null.
 */
using System;

namespace Bestmix.Domain.Dtos.Report
{
    public class ReportFormulaCompareQualityRow : ReportFormulaCompareRow
    {
        public int NutrientId { get; set; }

        public int UnitId { get; set; }

        public string Type { get; set; }

        public string TypeName { get; set; }

        public double? Value { get; set; }

        public int? Sequence { get; set; }

        public double? Minimum { get; set; }

        public double? Maximum { get; set; }

        public double? LowerLimit { get; set; }

        public double? UpperLimit { get; set; }

        public double? Target { get; set; }
    }
}
