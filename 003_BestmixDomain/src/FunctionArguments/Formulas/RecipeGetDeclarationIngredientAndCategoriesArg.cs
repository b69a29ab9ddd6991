/*
 * Carries the declaration set ids whose declaration ingredients and categories are to be fetched;
 * the list stays settable.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class RecipeGetDeclarationIngredientAndCategoriesArg : CustomFunctionArgument
    {
        public RecipeGetDeclarationIngredientAndCategoriesArg(List<int> declarationSetIds)
        {
            DeclarationSetIds = declarationSetIds;
        }

        public List<int> DeclarationSetIds { get; set; }
    }
}
