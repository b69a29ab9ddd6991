/*
 * Selects the ingredients and customers whose overlay analysis data is requested; the empty
 * constructor allows filling by setters, and the other stores both lists by reference.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class GetIngredientCustomerOverlayAnalysisDataArg : CustomFunctionArgument
    {
        public GetIngredientCustomerOverlayAnalysisDataArg() { }
        public GetIngredientCustomerOverlayAnalysisDataArg(List<int> ingredientIds, List<int> customerIds)
        {
            IngredientIds = ingredientIds;
            CustomerIds = customerIds;
        }

        public List<int> IngredientIds { get; set; }
        public List<int> CustomerIds { get; set; }
    }
}
