/*
 * Search item for the recipe composition history grid. Initialize copies a grid row's columns into
 * settable properties, including a nullable version, the old and new types, the action and the
 * sub-recipe. The assignments are independent of one another, so the order in which they are
 * written does not matter.
 */
using System;

namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail.Search
{

    public class AuditTrailRecipeCompositionHistorySearchItem : ISearchItem<AuditTrailRecipeCompositionHistoryGridDataRow>
    {
        public string Code { get; set; }

        public string Description { get; set; }

        public string ExtendedDescription { get; set; }

        public string Site { get; set; }

        public string Customer { get; set; }

        public int? Version { get; set; }

        public string Dimension { get; set; }

        public string Field { get; set; }

        public string OldType { get; set; }

        public string NewType { get; set; }

        public object VisualOldValue { get; set; }

        public object VisualNewValue { get; set; }

        public string Action { get; set; }

        public string SubRecipe { get; set; }

        /// <summary>
        /// A null row throws NullReferenceException at the first read, before any property changes.
        /// </summary>
        public void Initialize(AuditTrailRecipeCompositionHistoryGridDataRow row)
        {
            Code = row.Code;
            Description = row.Description;
            ExtendedDescription = row.ExtendedDescription;
            Site = row.Site;
            Customer = row.Customer;
            // Stays null when the row has no version, because both sides are int?.
            Version = row.Version;
            Dimension = row.Dimension;
            OldType = row.OldType;
            NewType = row.NewType;
            VisualOldValue = row.VisualOldValue;
            VisualNewValue = row.VisualNewValue;
            Action = row.Action;
            SubRecipe = row.SubRecipe;
            // Field is assigned last, but since each assignment is independent, moving it would
            // change nothing.
            Field = row.Field;
        }
    }
}
