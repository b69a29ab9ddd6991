/*
 * Requests ingredient site overlays for optimization from separate ingredient id and site id
 * lists, both stored by reference and fixed at construction.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendGetIngredientSiteOverlayForOptimizeArg : CustomFunctionArgument
    {
        public RecipeMultiblendGetIngredientSiteOverlayForOptimizeArg(List<int> ingredientIds, List<int> siteIds)
        {
            IngredientIds = ingredientIds;
            SiteIds = siteIds;
        }

        public List<int> IngredientIds { get; }
        public List<int> SiteIds { get; }
    }
}
