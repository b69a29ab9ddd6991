/*
 * Holds market overview rows for multiblend materials and finds one by rebuilding its domain key
 * from a material's typed id, a site and an optional dimension.
 */
using Norrorel.Framework.Core;

using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Multiblend.Rows;

public class RecipeMultiblendMaterialMarketOverviewRowCollection : OverwritableCollection<RecipeMultiblendMaterialMarketOverviewRow>
{
    public RecipeMultiblendMaterialMarketOverviewRowCollection()
    {
    }

    public RecipeMultiblendMaterialMarketOverviewRowCollection(IEnumerable<RecipeMultiblendMaterialMarketOverviewRow> items)
    {
        AddRange(items);
    }

    public RecipeMultiblendMaterialMarketOverviewRow? Find(NorrorelTypedId materialTypedId, int siteId, int? mappedDimensionId)
    {
        // A throwaway row carrying only the key fields is built so the key comes from the row's
        // own DomainKey rule rather than being assembled here.
        string domainKey = new RecipeMultiblendMaterialMarketOverviewRow
        {
            Id = materialTypedId.Id,
            MaterialTypeName = materialTypedId.DomainTypeName,
            SiteId = siteId,
            DimensionId = mappedDimensionId
        }.DomainKey;

        return GetByDomainKey(domainKey);
    }
}
