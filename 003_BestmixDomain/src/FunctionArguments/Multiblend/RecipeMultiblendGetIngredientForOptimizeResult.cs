/*
 * Returns ingredient row models for optimization; the IList is stored by reference, so later
 * changes to it show to every reader of this result.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend.Models;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendGetIngredientForOptimizeResult : CustomFunctionArgument
    {
        public RecipeMultiblendGetIngredientForOptimizeResult(IList<RecipeMultiblendIngredientRowModel> ingredients)
        {
            Ingredients = ingredients;
        }

        public IList<RecipeMultiblendIngredientRowModel> Ingredients { get; }
    }
}
