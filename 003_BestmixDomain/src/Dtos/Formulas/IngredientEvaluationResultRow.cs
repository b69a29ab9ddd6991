/*
 * Carries one material's evaluation result as immutable values: the material key, an optimization
 * status given by name, and the optional visual total price and amount as an absolute value, a
 * percentage and a dry-matter percentage.
 */
namespace Bestmix.Domain.Dtos.Formulas
{
    public class IngredientEvaluationResultRow
    {
        public IngredientEvaluationResultRow(
            MaterialTypedKey materialTypedKey,
            string optimizationStatusName,
            double? visualTotalPrice,
            double? visualAmountAbsolute,
            double? visualAmountPercentage,
            double? visualAmountPercentageDM)
        {
            // Each value is set only here, since every property is get-only.
            MaterialTypedKey = materialTypedKey;
            OptimizationStatusName = optimizationStatusName;
            VisualTotalPrice = visualTotalPrice;
            VisualAmountAbsolute = visualAmountAbsolute;
            VisualAmountPercentage = visualAmountPercentage;
            VisualAmountPercentageDM = visualAmountPercentageDM;
        }

        public MaterialTypedKey MaterialTypedKey { get; }

        public string OptimizationStatusName { get; }

        public double? VisualTotalPrice { get; }

        public double? VisualAmountAbsolute { get; }

        public double? VisualAmountPercentage { get; }

        public double? VisualAmountPercentageDM { get; }
    }
}
