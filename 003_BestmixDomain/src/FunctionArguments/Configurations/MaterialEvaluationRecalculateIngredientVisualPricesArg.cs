/*
 * Identifies a single ingredient and a price type name for recalculating that ingredient's visual
 * prices in a material evaluation.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Configurations
{
    public class MaterialEvaluationRecalculateIngredientVisualPricesArg : CustomFunctionArgument
    {
        public MaterialEvaluationRecalculateIngredientVisualPricesArg(int ingredientId, string priceTypeName)
        {
            IngredientId = ingredientId;
            PriceTypeName = priceTypeName;
        }

        public int IngredientId { get; }
        public string PriceTypeName { get; }
    }
}
