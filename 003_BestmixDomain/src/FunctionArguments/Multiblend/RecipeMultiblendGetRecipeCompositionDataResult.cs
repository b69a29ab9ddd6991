/*
 * Returns recipe composition row models; the IList is stored by reference and the property has no
 * setter, so only its contents can change later.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend.Models;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendGetRecipeCompositionDataResult : CustomFunctionArgument
    {
        public RecipeMultiblendGetRecipeCompositionDataResult(IList<RecipeMultiblendRecipeCompositionRowModel> recipes)
        {
            Recipes = recipes;
        }

        public IList<RecipeMultiblendRecipeCompositionRowModel> Recipes { get; }
    }
}
