using System;

namespace Bestmix.Domain.Dtos.Report
{
    /// <summary>
    /// compare row in formula compare rapport, forallergens
    /// </summary>
    public class ReportRecipeBaseCompareAllergensRow: ReportFormulaCompareRow
    {
        /// <summary>
        /// associated allergen id
        /// </summary>
        public int AllergenId { get; set; }

        /// <summary>
        /// calculated status
        /// </summary>
        public string CalculatedStatus { get; set; }

        /// <summary>
        /// declaration status
        /// </summary>
        public string DeclarationStatus { get; set; }

        /// <summary>
        /// The allergen value
        /// </summary>
        public Double? Value { get; set; }

        /// <summary>
        /// The value for allergen max CC
        /// </summary>
        public Double? MaxCCValue { get; set; }

        /// <summary>
        /// The unit for the allergen
        /// </summary>
        public String AllergenUnit { get; set; }

        /// <summary>
        /// the allergen particulate value
        /// </summary>
        public Double? ParticulateValue { get; set; }

        /// <summary>
        /// the cross contamination value
        /// </summary>
        public Double? TotalCcValue { get; set; }
    }
}
