/*
 * Search item for the production parameters history grid. Initialize copies a grid row's code,
 * texts, unit, field, the old and new values and the sub-recipe into settable properties. There
 * are no site, customer or dimension columns here.
 */
namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail.Search
{
    public class AuditTrailProductionParametersHistorySearchItem : ISearchItem<AuditTrailProductionParametersHistoryGridDataRow>
    {
        public string Code { get; set; }

        public string Description { get; set; }

        public string ExtendedDescription { get; set; }

        public string Unit { get; set; }

        public string Field { get; set; }

        public object VisualOldValue { get; set; }

        public object VisualNewValue { get; set; }

        public string SubRecipe { get; set; }

        /// <summary>
        /// Reads row directly, so passing null throws NullReferenceException before any assignment.
        /// </summary>
        public void Initialize(AuditTrailProductionParametersHistoryGridDataRow row)
        {
            Code = row.Code;
            Description = row.Description;
            ExtendedDescription = row.ExtendedDescription;
            Unit = row.Unit;
            Field = row.Field;
            VisualOldValue = row.VisualOldValue;
            VisualNewValue = row.VisualNewValue;
            SubRecipe = row.SubRecipe;
        }
    }

}
