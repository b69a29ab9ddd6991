/*
 * Returns the declaration data for optimization as four lists: declaration ingredients,
 * declaration categories, declaration sets and layout components. Unlike
 * RecipeGetDeclarationDataResult, which indexes layout components by id, this class keeps them as
 * a plain list, so a lookup by id needs a search.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class RecipeGetDeclarationDataForOptimizeResult : CustomFunctionArgument
    {
        public RecipeGetDeclarationDataForOptimizeResult(
            List<DeclarationIngredient> declarationIngredients,
            List<DeclarationCategory> declarationCategories,
            List<DeclarationSet> declarationSets,
            List<LayoutComponent> layoutComponents)
        {
            DeclarationIngredients = declarationIngredients;
            DeclarationCategories = declarationCategories;
            DeclarationSets = declarationSets;
            LayoutComponents = layoutComponents;
        }

        public List<DeclarationIngredient> DeclarationIngredients { get; set; }
        public List<DeclarationCategory> DeclarationCategories { get; set; }
        public List<DeclarationSet> DeclarationSets { get; set; }
        public List<LayoutComponent> LayoutComponents { get; set; }
    }
}
