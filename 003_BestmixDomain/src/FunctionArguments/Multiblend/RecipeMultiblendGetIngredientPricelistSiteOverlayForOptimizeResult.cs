/*
 * Returns site overlay rows for ingredient price lists. The IList reference is fixed after
 * construction, but its contents can change as far as the caller's collection allows.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend.Models;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendGetIngredientPricelistSiteOverlayForOptimizeResult : CustomFunctionArgument
    {
        public RecipeMultiblendGetIngredientPricelistSiteOverlayForOptimizeResult(IList<RecipeMultiblendIngredientPricelistSiteOverlayRowModel> ingredientPricelistSiteOverlays)
        {
            IngredientPricelistSiteOverlays = ingredientPricelistSiteOverlays;
        }

        public IList<RecipeMultiblendIngredientPricelistSiteOverlayRowModel> IngredientPricelistSiteOverlays { get; }
    }
}
