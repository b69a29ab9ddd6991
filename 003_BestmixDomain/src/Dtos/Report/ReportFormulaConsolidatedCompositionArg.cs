/*
 * Immutable bundle of report-wide settings that each consolidated composition value reads to scale
 * amounts and limits, pick constraint labels and resolve the unit text.
 */
using Norrorel.Framework.Reporting;

namespace Bestmix.Domain.Dtos.Report
{
    public class ReportFormulaConsolidatedCompositionArg
    {
        /// <summary>
        /// No Equals override exists here, so two instances holding equal values still count as
        /// different when the value's Arg setter compares them.
        /// </summary>
        public ReportFormulaConsolidatedCompositionArg(double percentageFactor, double batchFactor, string displayTypeName, int? unitSystemId, int reportLanguageId, bool isRecipeBase)
        {
            PercentageFactor = percentageFactor;
            BatchFactor = batchFactor;
            DisplayTypeName = displayTypeName;
            UnitSystemId = unitSystemId;
            ReportLanguageId = reportLanguageId;
            IsRecipeBase = isRecipeBase;
        }

        public double PercentageFactor { get; }
        public double BatchFactor { get; }
        public string DisplayTypeName { get; }
        public int? UnitSystemId { get; }
        public int ReportLanguageId { get; }
        public bool IsRecipeBase { get; }
    }
}
