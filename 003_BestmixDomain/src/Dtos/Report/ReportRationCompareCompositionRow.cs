using System;

namespace Bestmix.Domain.Dtos.Report
{
    /// <summary>
    /// compare row in formula compare rapport (extention contains concentrate option)
    /// </summary>
    public class ReportRationCompareCompositionRow : ReportFormulaCompareCompositionRow
    {
        /// <summary>
        /// is this a Concentrate
        /// </summary>
        public bool Concentrate { get; set; }

        /// <summary>
        /// Percentage concentrate
        /// </summary>
        public Double? PercentageConcentrate { get; set; }

        /// <summary>
        /// Percentage Dry Matter
        /// </summary>
        public Double? PercentageDM { get; set; }
    }
}
