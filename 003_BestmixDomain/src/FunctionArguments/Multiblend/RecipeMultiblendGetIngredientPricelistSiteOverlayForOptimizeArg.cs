/*
 * Requests site overlays of ingredient price lists for optimization from two separate lists, price
 * list ids and site ids, both stored by reference.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendGetIngredientPricelistSiteOverlayForOptimizeArg : CustomFunctionArgument
    {
        public RecipeMultiblendGetIngredientPricelistSiteOverlayForOptimizeArg(List<int> ingredientPricelistIds, List<int> siteIds)
        {
            IngredientPricelistIds = ingredientPricelistIds;
            SiteIds = siteIds;
        }

        public List<int> IngredientPricelistIds { get; }
        public List<int> SiteIds { get; }
    }
}
