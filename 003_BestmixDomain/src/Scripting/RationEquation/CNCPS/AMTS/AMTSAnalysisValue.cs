/*
 * Pairs a code string with a domain analysis value, exposing the code and the wrapped value's
 * nutrient id.
 */
namespace Bestmix.Domain.Scripting.RationEquation.CNCPS.AMTS
{
    public class AMTSAnalysisValue
    {
        public AMTSAnalysisValue(string code, Bestmix.Domain.Blobs.AnalysisValue analysiValue)
        {
            AMTSCode = code;
            AnalysiValue = analysiValue;
        }

        protected Bestmix.Domain.Blobs.AnalysisValue AnalysiValue { get; }

        public string AMTSCode { get; }

        public int NutrientId => AnalysiValue.NutrientId;
    }
}
