/*
 * Requests ingredient price lists for optimization by id, together with a customer overlay id. The
 * overlay id is one non-nullable int, not a list, and both values are fixed at construction.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendGetIngredientPricelistForOptimizeArg : CustomFunctionArgument
    {
        public RecipeMultiblendGetIngredientPricelistForOptimizeArg(List<int> ingredientPricelistIds, int customerOverlayId)
        {
            IngredientPricelistIds = ingredientPricelistIds;
            CustomerOverlayId = customerOverlayId;
        }

        public List<int> IngredientPricelistIds { get; }
        public int CustomerOverlayId { get; }
    }
}
