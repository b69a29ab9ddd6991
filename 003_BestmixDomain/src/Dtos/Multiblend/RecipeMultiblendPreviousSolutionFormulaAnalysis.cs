/*
 * Keeps previous-solution analysis rows per formula, nested by dimension id, site id and formula
 * typed id, each holding a list.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend.PreviousSolution;

namespace Bestmix.Domain.Dtos.Multiblend
{
    public class RecipeMultiblendPreviousSolutionFormulaAnalysis
    {
        public RecipeMultiblendPreviousSolutionFormulaAnalysis()
        {
            AnalysisValuesByFormulaTypedIdBySiteIdByDimensionId = new Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, List<PreviousSolutionFormulaAnalysis>>>>();
        }

        /// <summary>
        /// This is a public field without readonly, so callers can replace the dictionary. Clear
        /// and HasPreviousSolutionData act on whichever instance it holds at the time.
        /// </summary>
        public Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, List<PreviousSolutionFormulaAnalysis>>>> AnalysisValuesByFormulaTypedIdBySiteIdByDimensionId;

        public void Clear()
        {
            AnalysisValuesByFormulaTypedIdBySiteIdByDimensionId.Clear();
        }

        public bool HasPreviousSolutionData => AnalysisValuesByFormulaTypedIdBySiteIdByDimensionId.Count != 0;
    }
}
