/*
 * Argument for setting the detail values of one ingredient: its id, an optional template id, an
 * analysis base name, an ingredient detail price base name and an optional equation id. The
 * nullable ids stay null when not supplied.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class SetIngredientDetailValueBatchProcessingArg : CustomFunctionArgument
    {
        public SetIngredientDetailValueBatchProcessingArg(int ingredientId, int? templateId,
            string analysisBaseName, string ingredientDetailPriceBaseName, int? equationId)
        {
            this.IngredientId = ingredientId;
            this.TemplateId = templateId;
            this.AnalysisBaseName = analysisBaseName;
            this.IngredientDetailPriceBaseName = ingredientDetailPriceBaseName;
            this.EquationId = equationId;
        }

        public int IngredientId { get; set; }
        public int? TemplateId { get; set; }
        public string AnalysisBaseName { get; set; }
        public string IngredientDetailPriceBaseName { get; set; }
        public int? EquationId { get; set; }
    }
}
