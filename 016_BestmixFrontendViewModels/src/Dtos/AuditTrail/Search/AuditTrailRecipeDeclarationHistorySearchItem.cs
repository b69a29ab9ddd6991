/*
 * Search item for the recipe declaration history grid. Initialize copies a grid row's declaration
 * set, parent display value, identifying texts, site, customer, version, dimension and field.
 * Unlike most sibling items, the old and new values here are strings rather than objects.
 */
using System;

namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail.Search
{

    public class AuditTrailRecipeDeclarationHistorySearchItem : ISearchItem<AuditTrailRecipeDeclarationHistoryGridDataRow>
    {
        public string DeclarationSet { get; set; }

        public string ParentDisplayValue { get; set; }

        public string Code { get; set; }

        public string Description { get; set; }

        public string ExtendedDescription { get; set; }

        public string Site { get; set; }

        public string Customer { get; set; }

        public int? Version { get; set; }

        public string Dimension { get; set; }

        public string Field { get; set; }

        public string VisualOldValue { get; set; }

        public string VisualNewValue { get; set; }

        /// <summary>
        /// A null row throws NullReferenceException on the first read of DeclarationSet.
        /// </summary>
        public void Initialize(AuditTrailRecipeDeclarationHistoryGridDataRow row)
        {
            DeclarationSet = row.DeclarationSet;
            ParentDisplayValue = row.ParentDisplayValue;
            Code = row.Code;
            Description = row.Description;
            ExtendedDescription = row.ExtendedDescription;
            Site = row.Site;
            Customer = row.Customer;
            Version = row.Version;
            Dimension = row.Dimension;
            Field = row.Field;
            // These are typed string, so the row must already hold text for these columns.
            VisualOldValue = row.VisualOldValue;
            VisualNewValue = row.VisualNewValue;
        }
    }
}
