/*
 * Search item for the parameter settings history grid. Initialize copies a grid row's columns into
 * settable properties. This item has no extended description, but it carries site, customer and a
 * nullable version number.
 */
namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail.Search
{
    public class AuditTrailParametersSettingsHistorySearchItem : ISearchItem<AuditTrailParameterSettingsHistoryGridDataRow>
    {
        public string Code { get; set; }

        public string Description { get; set; }

        public string Site { get; set; }

        public string Customer { get; set; }

        public int? Version { get; set; }

        public string Dimension { get; set; }

        public string Field { get; set; }

        public object VisualOldValue { get; set; }

        public object VisualNewValue { get; set; }

        public string SubRecipe { get; set; }

        /// <summary>
        /// A null row throws NullReferenceException at the first read. A repeated call replaces all
        /// ten values.
        /// </summary>
        public void Initialize(AuditTrailParameterSettingsHistoryGridDataRow row)
        {
            Code = row.Code;
            Description = row.Description;
            Site = row.Site;
            Customer = row.Customer;
            // Version is an int?, so a row without a version leaves this null rather than zero.
            Version = row.Version;
            Dimension = row.Dimension;
            Field = row.Field;
            VisualOldValue = row.VisualOldValue;
            VisualNewValue = row.VisualNewValue;
            SubRecipe = row.SubRecipe;
        }
    }

}
