/*
 * Asks for a stocklist's values at the listed sites; both values are get-only and set by the
 * constructor.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Stocklists
{
	public class GetStocklistSiteValuesArg : CustomFunctionArgument
	{
		public GetStocklistSiteValuesArg(int stocklistId, List<int> siteIds)
		{
			StocklistId = stocklistId;
			SiteIds = siteIds;
		}

		public int StocklistId { get; }

		public List<int> SiteIds { get; }
	}
}
