/*
 * Search item for the nutrient constraints history grid. Initialize copies a grid row's columns
 * into settable properties. The row's SubItem column lands in this item's SubRecipe property, so
 * the two names differ across the mapping.
 */
using System;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail.Search
{

    public class AuditTrailNutrientConstraintsHistorySearchItem : ISearchItem<AuditTrailNutrientConstraintsHistoryGridDataRow>
    {
        public string Code { get; set; }

        public string Description { get; set; }

        public string ExtendedDescription { get; set; }

        public string Dimension { get; set; }

        public string Unit { get; set; }

        public string Type { get; set; }

        public string Field { get; set; }

        public object VisualOldValue { get; set; }

        public object VisualNewValue { get; set; }

        public string SubRecipe { get; set; }

        /// <summary>
        /// A null row throws NullReferenceException at the first read, before any property is set.
        /// </summary>
        public void Initialize(AuditTrailNutrientConstraintsHistoryGridDataRow row)
        {
            Code = row.Code;
            Description = row.Description;
            ExtendedDescription = row.ExtendedDescription;
            Dimension = row.Dimension;
            Unit = row.Unit;
            Type = row.Type;
            Field = row.Field;
            VisualOldValue = row.VisualOldValue;
            VisualNewValue = row.VisualNewValue;
            // Renamed on copy: the grid calls it SubItem, and this item exposes it as SubRecipe.
            SubRecipe = row.SubItem;
        }
    }

}
