/*
 * Argument for setting one analysis value of a lot: the analysis base name, the value (null
 * allowed), the nutrient id and the lot id. All are fixed once constructed, since the setters are
 * private.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class SetBatchProcessingLotAnalysisValueArg : CustomFunctionArgument
    {
        public SetBatchProcessingLotAnalysisValueArg(string analysisBaseName, double? analysisValue, int nutrientId, int lotId)
        {
            this.AnalysisBaseName = analysisBaseName;
            this.AnalysisValue = analysisValue;
            this.NutrientId = nutrientId;
            this.LotId = lotId;
        }

        public string AnalysisBaseName { get; private set; }
        public double? AnalysisValue { get; private set; }
        public int NutrientId { get; private set; }
        public int LotId { get; private set; }
    }
}
