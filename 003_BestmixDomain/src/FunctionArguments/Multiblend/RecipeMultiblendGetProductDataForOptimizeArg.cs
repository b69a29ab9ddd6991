/*
 * Requests product data for optimization for a list of recipe ids, plus a boolean asking to
 * side-load historical analysis for main products; both are fixed at construction.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendGetProductDataForOptimizeArg : CustomFunctionArgument
    {
        public RecipeMultiblendGetProductDataForOptimizeArg(List<int> recipeIds, bool sideLoadHistoricalAnalysisForMainProducts)
        {
            RecipeIds = recipeIds;
            SideLoadHistoricalAnalysisForMainProducts = sideLoadHistoricalAnalysisForMainProducts;
        }

        public List<int> RecipeIds { get; }
        public bool SideLoadHistoricalAnalysisForMainProducts { get; }
    }
}
