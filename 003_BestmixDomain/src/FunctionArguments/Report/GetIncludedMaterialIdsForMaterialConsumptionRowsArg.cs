/*
 * Carries the ingredient, recipe and product ids to include, and recipe ids paired with linked
 * active product ids; these are the same four inputs that
 * CalculateMaterialConsumptionReportRowsArg takes.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Report
{
    public class GetIncludedMaterialIdsForMaterialConsumptionRowsArg : CustomFunctionArgument
    {
        public GetIncludedMaterialIdsForMaterialConsumptionRowsArg(
            List<int> includedIngredientIds,
            List<int> includedRecipeIds,
            List<int> includedProductIds,
            List<Tuple<int, int>> recipeIdsWithLinkedActiveProductIds)
        {
            // Every list is stored by reference; none is copied or checked for null.
            IncludedIngredientIds = includedIngredientIds;
            IncludedRecipeIds = includedRecipeIds;
            IncludedProductIds = includedProductIds;
            RecipeIdsWithLinkedActiveProductIds = recipeIdsWithLinkedActiveProductIds;
        }

        public List<int> IncludedIngredientIds { get; set; }

        public List<int> IncludedRecipeIds { get; set; }

        public List<int> IncludedProductIds { get; set; }

        public List<Tuple<int, int>> RecipeIdsWithLinkedActiveProductIds { get; set; }
    }
}
