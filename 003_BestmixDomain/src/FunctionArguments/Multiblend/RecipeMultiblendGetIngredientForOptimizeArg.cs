/*
 * Requests ingredient rows for optimization by ingredient id, together with one customer id; both
 * are fixed at construction.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendGetIngredientForOptimizeArg : CustomFunctionArgument
    {
        public RecipeMultiblendGetIngredientForOptimizeArg(List<int> ingredientIds, int customerId)
        {
            IngredientIds = ingredientIds;
            CustomerId = customerId;
        }

        public List<int> IngredientIds { get; }
        public int CustomerId { get; }
    }
}
