/*
 * Names the ingredient price lists and sites to fetch overlay prices for; both start null.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class GetIngredientPricelistSiteOverlayPricesDataArg : CustomFunctionArgument
    {
        public List<int> IngredientPriceListIds { get; set; }
        public List<int> SiteIds { get; set; }
    }
}
