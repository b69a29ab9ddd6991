/*
 * Wraps the site values for a stocklist in a get-only list.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Stocklists
{
	public class GetStocklistSiteValuesResult : CustomFunctionArgument
	{
		public GetStocklistSiteValuesResult(List<StocklistSiteValues> siteValues)
		{
			// Throws ArgumentNullException on null, so SiteValues is never null; an empty list is
			// accepted.
			SiteValues = siteValues ?? throw new ArgumentNullException(nameof(siteValues));
		}

		public List<StocklistSiteValues> SiteValues { get; }
	}
}
