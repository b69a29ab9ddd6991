/*
 * Holds multiblend recipe stock overview rows and finds one by building a temporary row and
 * matching its domain key.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
	public class RecipeMultiblendMaterialStockOverviewRowCollection : OverwritableCollection<RecipeMultiblendMaterialStockOverviewRow>
	{
		public RecipeMultiblendMaterialStockOverviewRowCollection()
			: base()
		{
		}

		public RecipeMultiblendMaterialStockOverviewRowCollection(IEnumerable<RecipeMultiblendMaterialStockOverviewRow> items)
		: base()
		{
			AddRange(items);
		}

		public RecipeMultiblendMaterialStockOverviewRow Find(NorrorelTypedId materialTypedId, int siteId, int? mappedDimensionId, BestmixStockSubType stockType)
		{
			// Only the key fields are set, so the key comes from the same row logic as for stored
			// rows and matches their key format.
			string domainKey = new RecipeMultiblendMaterialStockOverviewRow
			{
				Id = materialTypedId.Id,
				MaterialTypeName = materialTypedId.DomainTypeName,
				SiteId = siteId,
				DimensionId = mappedDimensionId,
				StockTypeName = ((NorrorelEnum)stockType).Name,
			}.DomainKey;

			return GetByDomainKey(domainKey);
		}
	}
}
