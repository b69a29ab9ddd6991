/*
 * Returns ingredient site overlay row models for optimization; the property cannot be reassigned,
 * and the IList is held exactly as passed, including null.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend.Models;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendGetIngredientSiteOverlayForOptimizeResult : CustomFunctionArgument
    {
        public RecipeMultiblendGetIngredientSiteOverlayForOptimizeResult(IList<RecipeMultiblendIngredientSiteOverlayRowModel> ingredientSiteOverlays)
        {
            IngredientSiteOverlays = ingredientSiteOverlays;
        }

        public IList<RecipeMultiblendIngredientSiteOverlayRowModel> IngredientSiteOverlays { get; }
    }
}
