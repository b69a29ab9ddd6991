/*
 * Selects the ingredients and sites whose overlay analysis data is requested; the empty
 * constructor leaves both lists null, and the other stores them by reference.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class GetIngredientSiteOverlayAnalysisDataArg : CustomFunctionArgument
    {
        public GetIngredientSiteOverlayAnalysisDataArg() { }
        public GetIngredientSiteOverlayAnalysisDataArg(List<int> ingredientIds, List<int> siteIds)
        {
            IngredientIds = ingredientIds;
            SiteIds = siteIds;
        }

        public List<int> IngredientIds { get; set; }
        public List<int> SiteIds { get; set; }
    }
}
