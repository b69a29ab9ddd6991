/*
 * Search item for the list-of-ingredients history grid. Initialize copies a grid row's label,
 * description, dimension, field and old and new values. Here a label takes the place of a code.
 */
namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail.Search
{
    public class AuditTrailRecipeListOfIngredientsHistorySearchItem : ISearchItem<AuditTrailRecipeListOfIngredientsHistoryGridDataRow>
    {
        public string Label { get; set; }

        public string Description { get; set; }

        public string Dimension { get; set; }

        public string Field { get; set; }

        public object VisualOldValue { get; set; }

        public object VisualNewValue { get; set; }

        /// <summary>
        /// A null row throws NullReferenceException at the first read.
        /// </summary>
        public void Initialize(AuditTrailRecipeListOfIngredientsHistoryGridDataRow row)
        {
            Label = row.Label;
            Description = row.Description;
            Dimension = row.Dimension;
            Field = row.Field;
            VisualOldValue = row.VisualOldValue;
            VisualNewValue = row.VisualNewValue;
        }
    }
}
