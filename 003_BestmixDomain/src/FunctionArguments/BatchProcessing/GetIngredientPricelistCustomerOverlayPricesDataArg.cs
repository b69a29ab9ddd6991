/*
 * Names the ingredient price lists and customers to fetch overlay prices for; both lists start
 * null.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class GetIngredientPricelistCustomerOverlayPricesDataArg : CustomFunctionArgument
    {
        public List<int> IngredientPriceListIds { get; set; }
        public List<int> CustomerIds { get; set; }
    }
}
