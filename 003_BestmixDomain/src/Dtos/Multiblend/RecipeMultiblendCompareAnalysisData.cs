using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend.CompareAnalysis;

namespace Bestmix.Domain.Dtos.Multiblend
{
    /// <summary>
    /// Wrapper for comparison analysis; the linked product analysis is created once and cannot be
    /// replaced.
    /// </summary>
    public class RecipeMultiblendCompareAnalysisData
    {
        public RecipeMultiblendCompareAnalysisData()
        {
            this.LinkedProductRecalculatedAnalysis = new RecipeMultiblendLinkedProductRecalculatedAnalysis();
        }

        public RecipeMultiblendLinkedProductRecalculatedAnalysis LinkedProductRecalculatedAnalysis { get; }
    }
}
