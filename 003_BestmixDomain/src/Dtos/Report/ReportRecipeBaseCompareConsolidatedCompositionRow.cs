using System;

namespace Bestmix.Domain.Dtos.Report
{
    /// <summary>
    /// compare row in formula compare rapport, for consolidated composition
    /// </summary>
    public class ReportRecipeBaseCompareConsolidatedCompositionRow : ReportFormulaCompareRow
    {
        /// <summary>
        /// the associated material id
        /// </summary>
        public int MaterialId { get; set; }

        /// <summary>
        /// associated material type name
        /// </summary>
        public string MaterialTypeName { get; set; }

        /// <summary>
        /// Overlay description
        /// </summary>
        public string OverlayDescription { get; set; }

        /// <summary>
        /// percentage value
        /// </summary>
        public Double? Percentage { get; set; }

        /// <summary>
        /// Weight value
        /// </summary>
        public Double? Weight { get; set; }

        /// <summary>
        /// Batch value
        /// </summary>
        public Double? Batch { get; set; }

        /// <summary>
        /// Consolidated maximum value
        /// </summary>
        public Double? ConsolidatedMaximum { get; set; }

        /// <summary>
        /// Consolidated minimum value
        /// </summary>
        public Double? ConsolidatedMinimum { get; set; }

        /// <summary>
        /// Consolidated lowerlimit value
        /// </summary>
        public Double? ConsolidatedLowerLimit { get; set; }

        /// <summary>
        /// Consolidated upperlimit value
        /// </summary>
        public Double? ConsolidatedUpperLimit { get; set; }

        /// <summary>
        /// constraint type
        /// </summary>
        public string ConstraintTypeDisplayValue { get; set; }
    }
}
