/*
 * Keeps consumption-overview rows in an overwritable collection and looks one up by material and
 * site. The lookup goes through the row type's own DomainKey.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;


namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public class RecipeMultiblendMaterialConsumptionOverviewRowCollection : OverwritableCollection<RecipeMultiblendMaterialConsumptionOverviewRow>
    {
        public RecipeMultiblendMaterialConsumptionOverviewRowCollection()
        {
        }

        public RecipeMultiblendMaterialConsumptionOverviewRowCollection(IEnumerable<RecipeMultiblendMaterialConsumptionOverviewRow> items)
        {
            this.AddRange(items);
        }

        public RecipeMultiblendMaterialConsumptionOverviewRow Find(NorrorelTypedId materialTypedId, int siteId)
        {
            // A probe row holds only the key parts (id, material type name and site), so its
            // DomainKey matches the stored row's. The probe is never added to the collection.
            var row = new RecipeMultiblendMaterialConsumptionOverviewRow {
                Id = materialTypedId.Id,
                MaterialTypeName = materialTypedId.DomainTypeName,
                SiteId = siteId
            };
            return this.GetByDomainKey(row.DomainKey);
        }
    }
}
