/*
 * Requests production properties for optimization for ingredients, included recipes and included
 * products at a set of sites.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendGetProductionPropertiesForOptimizeArg : CustomFunctionArgument
    {
        public RecipeMultiblendGetProductionPropertiesForOptimizeArg(List<int> ingredientIds, List<int> includedRecipeIds, List<int> includedProductIds, List<int> siteIds)
        {
            // Each of the three id lists is normalized: null or empty becomes null, and a
            // non-empty list is kept by reference. For example, an empty ingredient list gives
            // null, while [4, 7] stays [4, 7]. SiteIds is not normalized.
            IngredientIds = ingredientIds?.Count > 0 ? ingredientIds : null;
            IncludedRecipeIds = includedRecipeIds?.Count > 0 ? includedRecipeIds : null;
            IncludedProductIds = includedProductIds?.Count > 0 ? includedProductIds : null;
            SiteIds = siteIds;
        }

        public List<int> IngredientIds { get; }
        public List<int> IncludedRecipeIds { get; }
        public List<int> IncludedProductIds { get; }
        public List<int> SiteIds { get; }
    }
}
