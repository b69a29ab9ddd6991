/*
 * Looks up consolidated material overview rows by the same domain key the rows compute for
 * themselves. The lookup builds a throwaway row from the material's typed id, site and optional
 * dimension, reads its DomainKey, and passes that string to the inherited GetByDomainKey.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public class
        RecipeMultiblendConsolidatedMaterialOverviewRowCollection : OverwritableCollection<
            RecipeMultiblendConsolidatedMaterialOverviewRow>
    {
        public RecipeMultiblendConsolidatedMaterialOverviewRowCollection()
        {
        }

        public RecipeMultiblendConsolidatedMaterialOverviewRowCollection(
            IEnumerable<RecipeMultiblendConsolidatedMaterialOverviewRow> items)
        {
            AddRange(items);
        }

        public RecipeMultiblendConsolidatedMaterialOverviewRow Find(NorrorelTypedId materialTypedId, int siteId, int? dimensionId)
        {
            // The temporary row is never added to the collection; it exists only so key building
            // stays in one place, inside the row class.
            string domainKey = new RecipeMultiblendConsolidatedMaterialOverviewRow
            {
                Id = materialTypedId.Id,
                MaterialTypeName = materialTypedId.DomainTypeName,
                SiteId = siteId,
                DimensionId = dimensionId,
            }.DomainKey;

            return GetByDomainKey(domainKey);
        }
    }
}
