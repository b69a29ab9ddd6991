/*
 * Returns declaration data: the nested ingredient and category result, the composition component
 * ids, those ids grouped per combination id, and layout components indexed by id. The
 * parameterless constructor leaves every property null.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class RecipeGetDeclarationDataResult : CustomFunctionArgument
    {
        public RecipeGetDeclarationDataResult() { }

        public RecipeGetDeclarationDataResult(
            RecipeGetDeclarationIngredientAndCategoriesResult recipeGetDeclarationIngredientAndCategoriesResult,
            List<int> compositionComponentIds,
            Dictionary<int, List<int>> compositionComponentIdByCombinationId, 
            List<LayoutComponent> layoutComponents)
        {
            RecipeGetDeclarationIngredientAndCategoriesResult = recipeGetDeclarationIngredientAndCategoriesResult;
            CompositionComponentIds = compositionComponentIds;
            CompositionComponentIdByCombinationId = compositionComponentIdByCombinationId;
            // Turns the list into a dictionary keyed by Id; for example, components with Ids 3 and
            // 7 give keys 3 and 7. A duplicate Id throws ArgumentException, and a null list throws
            // ArgumentNullException.
            LayoutComponentsById = layoutComponents.ToDictionary(x => x.Id);
        }

        public RecipeGetDeclarationIngredientAndCategoriesResult RecipeGetDeclarationIngredientAndCategoriesResult { get; set; }

        public List<int> CompositionComponentIds { get; set; }

        public Dictionary<int, List<int>> CompositionComponentIdByCombinationId { get; set; }

        public Dictionary<int, LayoutComponent> LayoutComponentsById { get; set; }
    }
}
