/*
 * Search item for the material constraints history grid. Initialize copies each column of a grid
 * row into settable properties, including the action and sub-item columns. The old and new values
 * are typed object, so whatever value the row holds is kept as it is.
 */
using System;

namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail.Search
{
    public class AuditTrailMaterialConstraintsHistorySearchItem : ISearchItem<AuditTrailMaterialConstraintsHistoryGridDataRow>
    {
        public string Code { get; set; }

        public string Description { get; set; }

        public string ExtendedDescription { get; set; }

        public string Site { get; set; }

        public string Customer { get; set; }

        public string Dimension { get; set; }

        public string Field { get; set; }

        public object VisualOldValue { get; set; }

        public object VisualNewValue { get; set; }

        public string OldType { get; set; }

        public string NewType { get; set; }

        public string Action { get; set; }

        public string SubItem { get; set; }

        /// <summary>
        /// A null row fails on its first read, and nothing is assigned. Calling this again
        /// overwrites every property with the new row's values.
        /// </summary>
        public void Initialize(AuditTrailMaterialConstraintsHistoryGridDataRow row)
        {
            Code = row.Code;
            Description = row.Description;
            ExtendedDescription = row.ExtendedDescription;
            Site = row.Site;
            Customer = row.Customer;
            Dimension = row.Dimension;
            Field = row.Field;
            // The properties are typed object, so the row's values are stored without conversion.
            VisualOldValue = row.VisualOldValue;
            VisualNewValue = row.VisualNewValue;
            OldType = row.OldType;
            NewType = row.NewType;
            Action = row.Action;
            SubItem = row.SubItem;
        }
    }

}
