/*
 * Search item for the main material constraints history grid. Initialize copies every shown column
 * from a grid row into settable properties, overwriting any earlier values. Unlike most of the
 * other history search items, the old and new values here are nullable doubles, so a missing value
 * stays null.
 */
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail.Search
{
    public class AuditTrailMainMaterialConstraintsHistorySearchItem : ISearchItem<AuditTrailMainMaterialConstraintsHistoryGridDataRow>
    {
        public string Code { get; set; }

        public string Description { get; set; }

        public string ExtendedDescription { get; set; }

        public string Site { get; set; }

        public string Customer { get; set; }

        public string Dimension { get; set; }

        public string SubRecipe { get; set; }

        public string SubRecipeExtendedDescription { get; set; }

        public string Field { get; set; }

        public double? VisualOldValue { get; set; }

        public double? VisualNewValue { get; set; }

        public string OldType { get; set; }

        public string NewType { get; set; }

        /// <summary>
        /// Reads from row without a null check, so a null row throws NullReferenceException before
        /// any property is set.
        /// </summary>
        public void Initialize(AuditTrailMainMaterialConstraintsHistoryGridDataRow row)
        {
            Code = row.Code;
            Description = row.Description;
            ExtendedDescription = row.ExtendedDescription;
            Site = row.Site;
            Customer = row.Customer;
            Dimension = row.Dimension;
            SubRecipe = row.SubRecipe;
            SubRecipeExtendedDescription = row.SubRecipeExtendedDescription;
            Field = row.Field;
            // These are copied as double?, so a null in the row stays null here rather than
            // becoming zero.
            VisualOldValue = row.VisualOldValue;
            VisualNewValue = row.VisualNewValue;
            OldType = row.OldType;
            NewType = row.NewType;
        }
    }
}
