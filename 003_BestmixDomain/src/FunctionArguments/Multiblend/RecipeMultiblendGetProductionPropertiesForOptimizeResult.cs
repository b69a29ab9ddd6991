/*
 * Returns production property rows for optimization in three separate lists, one each for
 * ingredients, included recipes and included products. It also returns the ids of included
 * products that have any production properties at all. All four lists are stored as given and
 * cannot be reassigned.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend.Models;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendGetProductionPropertiesForOptimizeResult : CustomFunctionArgument
    {
        public RecipeMultiblendGetProductionPropertiesForOptimizeResult(
            IList<RecipeMultiblendProductionPropertiesRowModel> ingredientProductionProperties,
            IList<RecipeMultiblendProductionPropertiesRowModel> includedRecipeProductionProperties,
            IList<RecipeMultiblendProductionPropertiesRowModel> includedProductProductionProperties,
            IList<int> includedProductIdsWithAnyProductionProperties)
        {
            IngredientProductionProperties = ingredientProductionProperties;
            IncludedRecipeProductionProperties = includedRecipeProductionProperties;
            IncludedProductProductionProperties = includedProductProductionProperties;
            // A flat id list kept beside the row lists; like them, it may be null if the caller
            // passed null.
            IncludedProductIdsWithAnyProductionProperties = includedProductIdsWithAnyProductionProperties;
        }

        public IList<RecipeMultiblendProductionPropertiesRowModel> IngredientProductionProperties { get; }
        public IList<RecipeMultiblendProductionPropertiesRowModel> IncludedRecipeProductionProperties { get; }
        public IList<RecipeMultiblendProductionPropertiesRowModel> IncludedProductProductionProperties { get; }
        public IList<int> IncludedProductIdsWithAnyProductionProperties { get; }
    }
}
