/*
 * Argument for setting many analysis values at once. An overlay entity id and an analysis base
 * name are shared by all entries, and a list groups ValueArg entries under ingredient ids. The
 * four constructors fill it differently: the parameterless one leaves the list null and
 * OverlayEntityId at 0, and one wraps a single ingredient into a one-element list. Another takes a
 * prepared list, and the last omits the overlay entity, so it stays 0.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class SetIngredientAnalysisValuesBatchProcessingArg : CustomFunctionArgument
    {
        public SetIngredientAnalysisValuesBatchProcessingArg()
        {
            
        }

        /// <summary>
        /// ValueArg.IngredientId is neither set nor compared with the wrapper's ingredientId here,
        /// so each ValueArg keeps whatever the caller put in it.
        /// </summary>
        public SetIngredientAnalysisValuesBatchProcessingArg(int ingredientId, int overlayEntityId,
            string analysisBaseName, List<ValueArg> valueArgs)
        {
            this.OverlayEntityId = overlayEntityId;
            this.AnalysisBaseName = analysisBaseName;
            this.IngredientIdValueArgs = new List<IngredientIdValueArg>()
            {
                new IngredientIdValueArg()
                {
                    IngredientId = ingredientId,
                    ValueArgs = valueArgs
                }
            };
        }

        public SetIngredientAnalysisValuesBatchProcessingArg(int overlayEntityId,
            string analysisBaseName, List<IngredientIdValueArg> ingredientIdValueArgs)
        {
            this.OverlayEntityId = overlayEntityId;
            this.AnalysisBaseName = analysisBaseName;
            this.IngredientIdValueArgs = ingredientIdValueArgs;
        }

        public SetIngredientAnalysisValuesBatchProcessingArg(string analysisBaseName,
            List<IngredientIdValueArg> ingredientIdValueArgs)
        {
            this.AnalysisBaseName = analysisBaseName;
            this.IngredientIdValueArgs = ingredientIdValueArgs;
        }

        public int OverlayEntityId { get; set; }
        public string AnalysisBaseName { get; set; }

        public List<IngredientIdValueArg> IngredientIdValueArgs { get; set; }

        public class IngredientIdValueArg
        {
            public int IngredientId { get; set; }
            public List<ValueArg> ValueArgs { get; set; }
        }

        public class ValueArg
        {
            public int IngredientId { get; set; }
            public int NutrientId { get; set; }
            public double? EditValue { get; set; }
        }
    }
}
