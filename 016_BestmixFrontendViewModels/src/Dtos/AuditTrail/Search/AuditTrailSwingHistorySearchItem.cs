/*
 * Search item for the swing history grid. Initialize copies a grid row's code, texts, site,
 * customer, dimension, field, old and new values, old and new deviation types and sub-recipe. Here
 * deviation types take the place of the old and new types that other history items carry.
 */
namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail.Search
{
    public class AuditTrailSwingHistorySearchItem : ISearchItem<AuditTrailSwingHistoryGridDataRow>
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

        public string OldDeviationType { get; set; }

        public string NewDeviationType { get; set; }

        public string SubRecipe { get; set; }

        /// <summary>
        /// A null row throws NullReferenceException at the first read. A second call overwrites all
        /// twelve properties.
        /// </summary>
        public void Initialize(AuditTrailSwingHistoryGridDataRow row)
        {
            Code = row.Code;
            Description = row.Description;
            ExtendedDescription = row.ExtendedDescription;
            Site = row.Site;
            Customer = row.Customer;
            Dimension = row.Dimension;
            Field = row.Field;
            VisualOldValue = row.VisualOldValue;
            VisualNewValue = row.VisualNewValue;
            // The old and new deviation types are copied as plain strings, without any lookup.
            OldDeviationType = row.OldDeviationType;
            NewDeviationType = row.NewDeviationType;
            SubRecipe = row.SubRecipe;
        }
    }
}
