/*
 * Search item for the recipe analysis history grid. Initialize copies each of a grid row's columns
 * into the matching settable property and overwrites any earlier values. The old and new values
 * are kept as object.
 */
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail.Search
{
    public class AuditTrailRecipeAnalysisHistorySearchItem : ISearchItem<AuditTrailRecipeAnalysisHistoryGridDataRow>
    {
        public string Code { get; set; }

        public string Description { get; set; }

        public string ExtendedDescription { get; set; }

        public string Dimension { get; set; }

        public string Unit { get; set; }

        public string Field { get; set; }

        public object VisualOldValue { get; set; }

        public object VisualNewValue { get; set; }

        public string SubRecipe { get; set; }

        /// <summary>
        /// A null row throws NullReferenceException at the first read. Each call fully replaces the
        /// nine copied values.
        /// </summary>
        public void Initialize(AuditTrailRecipeAnalysisHistoryGridDataRow row)
        {
            Code = row.Code;
            Description = row.Description;
            ExtendedDescription = row.ExtendedDescription;
            Dimension = row.Dimension;
            Unit = row.Unit;
            Field = row.Field;
            // The properties are typed object, so the row's values pass through unchanged.
            VisualOldValue = row.VisualOldValue;
            VisualNewValue = row.VisualNewValue;
            SubRecipe = row.SubRecipe;
        }
    }

}
