/*
 * Immutable argument for replacing ingredient price values. It carries the same fields as the
 * fixed cost variant plus nested dictionaries of visual values keyed by two integer ids, named for
 * ingredient and pricelist.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class ReplaceIngredientPriceValuesBatchProcessingArg : CustomFunctionArgument
    {
        public ReplaceIngredientPriceValuesBatchProcessingArg(HashSet<int> ingredientIds,
            HashSet<int> ingredientPricelistIds, int overlayEntityId, Dictionary<int, Dictionary<int, double?>> visualValuesPerIngredientIdPerPricelisId, string selectedReplaceOptionName, double? numericDoubleInput, double? numericDoubleOldValue, int? overrideCurrencyId = null)
        {
            this.IngredientIds = ingredientIds;
            this.IngredientPricelistIds = ingredientPricelistIds;
            this.OverlayEntityId = overlayEntityId;
            this.SelectedReplaceOptionName = selectedReplaceOptionName;

            this.NumericDoubleInput = numericDoubleInput;
            this.NumericDoubleOldValue = numericDoubleOldValue;
            this.OverrideCurrencyId = overrideCurrencyId;
            // A null dictionary is replaced by an empty one, so code reading
            // VisualValuesPerIngredientIdPerPricelistId can index or enumerate it without a null
            // check. The id sets get no such default.
            this.VisualValuesPerIngredientIdPerPricelistId = visualValuesPerIngredientIdPerPricelisId ?? new Dictionary<int, Dictionary<int, double?>>();
        }

        public HashSet<int> IngredientIds { get; }
        public HashSet<int> IngredientPricelistIds { get; }
        public int OverlayEntityId { get; }
        public string SelectedReplaceOptionName { get; }
        public double? NumericDoubleInput { get; }
        public double? NumericDoubleOldValue { get; }
        public int? OverrideCurrencyId { get; }
        public Dictionary<int, Dictionary<int, double?>> VisualValuesPerIngredientIdPerPricelistId { get; }
    }
}
