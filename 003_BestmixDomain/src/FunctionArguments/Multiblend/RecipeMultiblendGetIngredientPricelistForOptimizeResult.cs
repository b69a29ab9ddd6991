/*
 * Returns ingredient price list row models for optimization; the IList is stored as given, so
 * whether it can be modified depends on the collection the caller supplied.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend.Models;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendGetIngredientPricelistForOptimizeResult : CustomFunctionArgument
    {
        public RecipeMultiblendGetIngredientPricelistForOptimizeResult(IList<RecipeMultiblendIngredientPricelistRowModel> ingredientPricelists)
        {
            IngredientPricelists = ingredientPricelists;
        }

        public IList<RecipeMultiblendIngredientPricelistRowModel> IngredientPricelists { get; }
    }
}
