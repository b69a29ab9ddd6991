/*
 * Row types for the formula compare report: a composition row that adds prices, limits and a
 * constraint type, and a declaration row that holds values, limits, non-water and rehydrated
 * percentages, and five priorities. Prices are stored as set but returned only when the current
 * permission set allows showing prices.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Security;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.Dtos.Report
{
    public class ReportFormulaCompareCompositionRow : ReportRecipeBaseCompareConsolidatedCompositionRow
    {
        private double? _materialPrice;
        public double? MaterialPrice
        {
            // The check runs on every read against PermissionSet.Current, so the same row can
            // return a price in one permission context and null in another. The setter stores the
            // value regardless.
            get => PermissionSet.Current.ShowPrices ? _materialPrice : null;
            set => _materialPrice = value;
        }

        private double? _materialHistoricalPrice;
        public double? MaterialHistoricalPrice
        {
            get => PermissionSet.Current.ShowPrices ? _materialHistoricalPrice : null;
            set => _materialHistoricalPrice = value;
        }

        public double? Maximum { get; set; }
        public double? Minimum { get; set; }

        public double? LowerLimit { get; set; }
        public double? UpperLimit { get; set; }

        public string ConstraintTypeDisplayValue { get; set; }
        
    }

    public class ReportFormulaCompareDeclarationRow : ReportFormulaCompareRow
    {
        public string LayoutComponentDisplayValue { get; set; }

        public string DeclarationIngredientDescription { get; set; }

        /// <summary>
        /// Every numeric member is nullable, so any of these columns can be left empty.
        /// </summary>
        public double? Value { get; set; }
        public double? Target { get; set; }

        public double? Maximum { get; set; }
        public double? Minimum { get; set; }
        public double? PercentRehydrated { get; set; }
        public double? PercentNonWater { get; set; }
        public double? NonWaterRehydratedMinimum { get; set; }
        public double? NonWaterRehydratedMaximum { get; set; }
        public double? PercentNonWaterValue { get; set; }
        public double? NonWaterValueMinimum { get; set; }
        public double? NonWaterValueMaximum { get; set; }

        public int? Priority1 { get; set; }
        public int? Priority2 { get; set; }
        public int? Priority3 { get; set; }
        public int? Priority4 { get; set; }
        public int? Priority5 { get; set; }

    }
}
