/*
 * Argument for setting a single analysis value for one ingredient and nutrient on an overlay
 * entity, under a named analysis base; the value may be null. For many values at once,
 * SetIngredientAnalysisValuesBatchProcessingArg is used.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class SetIngredientAnalysisValueBatchProcessingArg : CustomFunctionArgument
    {
        public SetIngredientAnalysisValueBatchProcessingArg(int ingredientId, int nutrientId,
            int overlayEntityId, string analysisBaseName, double? value)
        {
            this.IngredientId = ingredientId;
            this.NutrientId = nutrientId;
            this.OverlayEntityId = overlayEntityId;
            this.AnalysisBaseName = analysisBaseName;
            this.Value = value;
        }

        public int IngredientId { get; set; }
        public int NutrientId { get; set; }
        public int OverlayEntityId { get; set; }
        public string AnalysisBaseName { get; set; }
        public double? Value { get; set; }
    }
}
