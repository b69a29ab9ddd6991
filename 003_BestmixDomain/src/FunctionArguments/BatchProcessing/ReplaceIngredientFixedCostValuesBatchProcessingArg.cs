/*
 * Immutable argument for replacing the fixed cost values of ingredients. It holds the ingredient
 * id set, the ingredient pricelist id set, the overlay entity, the name of the chosen replace
 * option, the numeric input and old value, and an optional currency override. All properties are
 * getter-only, so values are fixed at construction, and the sets are stored as passed, including
 * null.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class ReplaceIngredientFixedCostValuesBatchProcessingArg : CustomFunctionArgument
    {
        public ReplaceIngredientFixedCostValuesBatchProcessingArg(HashSet<int> ingredientIds,
            HashSet<int> ingredientPricelistIds, int overlayEntityId, string selectedReplaceOptionName, double? numericDoubleInput, double? numericDoubleOldValue, int? overrideCurrencyId = null)
        {
            this.IngredientIds = ingredientIds;
            this.IngredientPricelistIds = ingredientPricelistIds;
            this.OverlayEntityId = overlayEntityId;
            this.SelectedReplaceOptionName = selectedReplaceOptionName;

            this.NumericDoubleInput = numericDoubleInput;
            this.NumericDoubleOldValue = numericDoubleOldValue;
            this.OverrideCurrencyId = overrideCurrencyId;
        }

        public HashSet<int> IngredientIds { get; }
        public HashSet<int> IngredientPricelistIds { get; }
        public int OverlayEntityId { get; }
        public string SelectedReplaceOptionName { get; }
        public double? NumericDoubleInput { get; }
        public double? NumericDoubleOldValue { get; }
        public int? OverrideCurrencyId { get; }
    }
}
