/*
 * Bundles an analysis value with its nutrient constraint and Swing nutrient constraint so they
 * travel as one object.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;

namespace Bestmix.Domain.Dtos.Report
{
    public class ReportFormulaCompareQualityNutrientsAnalysis
    {
        public AnalysisValue AnalysisValue { get; set; }
        public NutrientConstraint NutrientConstraint { get; set; }
        public SwingNutrientConstraint SwingNutrientConstraint { get; set; }
    }
}
