/*
 * Argument for setting the overlay price values of one ingredient: the ingredient and overlay
 * entity ids and an optional currency override that defaults to null. It also holds a list of
 * entries, each pairing an ingredient pricelist id with an edit value that may be null.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class SetIngredientOverlayPriceValuesBatchProcessingArg : CustomFunctionArgument
    {
        public SetIngredientOverlayPriceValuesBatchProcessingArg(int ingredientId, int overlayEntityId,
            List<ValueArg> valueArgs, int? overrideCurrencyId = null)
        {
            this.IngredientId = ingredientId;
            this.OverlayEntityId = overlayEntityId;
            this.ValueArgs = valueArgs;
            this.OverrideCurrencyId = overrideCurrencyId;
        }

        public int IngredientId { get; set; }
        public int OverlayEntityId { get; set; }
        public int? OverrideCurrencyId { get; set; }
        public List<ValueArg> ValueArgs { get; set; }

        public class ValueArg
        {
            public int IngredientPricelistId { get; set; }
            public double? EditValue { get; set; }
        }
    }
}
