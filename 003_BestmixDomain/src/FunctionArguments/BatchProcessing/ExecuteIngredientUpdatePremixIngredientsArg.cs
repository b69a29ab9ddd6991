/*
 * Collects the options for updating premix ingredients: which ingredient ids to process, whether
 * to recalculate analysis and prices, the pricelist to use and the type names under which results
 * are saved. The single constructor takes every value, and all properties stay writable.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class ExecuteIngredientUpdatePremixIngredientsArg : CustomFunctionArgument
    {
        public ExecuteIngredientUpdatePremixIngredientsArg(List<int> selectedIngredientIds, bool recalculateAnalysis, string saveIngredientAnalysisTypeName, bool recalculatePrices, int? ingredientPricelistId, string saveIngredientPriceTypeName)
        {
            SelectedIngredientIds = selectedIngredientIds;
            RecalculateAnalysis = recalculateAnalysis;
            SaveIngredientAnalysisTypeName = saveIngredientAnalysisTypeName;
            RecalculatePrices = recalculatePrices;
            IngredientPricelistId = ingredientPricelistId;
            SaveIngredientPriceTypeName = saveIngredientPriceTypeName;
        }

        public List<int> SelectedIngredientIds { get; set; }
        public bool RecalculateAnalysis { get; set; }
        public string SaveIngredientAnalysisTypeName { get; set; }
        public bool RecalculatePrices { get; set; }
        /// <summary>
        /// Nullable and stored as given; the constructor does not tie it to RecalculatePrices being
        /// true.
        /// </summary>
        public int? IngredientPricelistId { get; set; }
        public string SaveIngredientPriceTypeName { get; set; }
    }
}
