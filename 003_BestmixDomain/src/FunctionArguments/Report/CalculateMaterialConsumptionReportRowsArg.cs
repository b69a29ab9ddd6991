/*
 * Gathers the inputs for material consumption report rows: selected formula ids, selected recipe
 * and active product id pairs, the ingredient, recipe and product ids to include, and recipe ids
 * paired with linked active product ids.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Report
{
    public class CalculateMaterialConsumptionReportRowsArg : CustomFunctionArgument
    {
        public CalculateMaterialConsumptionReportRowsArg(
            List<int> selectedFormulasIds,
            List<int> includedIngredientIds,
            List<int> includedRecipeIds,
            List<int> includedProductIds,
            List<Tuple<int, int>> recipeIdsWithLinkedActiveProductIds,
            List<(int RecipeId, int ActiveProductId)> selectedRecipeAndActiveProductFormulaIds)
        {
            SelectedFormulasIds = selectedFormulasIds;
            IncludedIngredientIds = includedIngredientIds;
            IncludedRecipeIds = includedRecipeIds;
            IncludedProductIds = includedProductIds;
            RecipeIdsWithLinkedActiveProductIds = recipeIdsWithLinkedActiveProductIds;
            SelectedRecipeAndActiveProductFormulaIds = selectedRecipeAndActiveProductFormulaIds;
        }

        public List<int> SelectedFormulasIds { get; set; }

        /// <summary>
        /// Elements of the named value tuple can be read as RecipeId and ActiveProductId.
        /// </summary>
        public List<(int RecipeId, int ActiveProductId)> SelectedRecipeAndActiveProductFormulaIds { get; set; }

        public List<int> IncludedIngredientIds { get; set; }

        public List<int> IncludedRecipeIds { get; set; }

        public List<int> IncludedProductIds { get; set; }

        /// <summary>
        /// System.Tuple elements have no names and are read as Item1 and Item2, unlike the named
        /// pairs above.
        /// </summary>
        public List<Tuple<int, int>> RecipeIdsWithLinkedActiveProductIds { get; set; }
    }
}
