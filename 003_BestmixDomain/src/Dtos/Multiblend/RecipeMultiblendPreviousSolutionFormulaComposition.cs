/*
 * Keeps previous-solution composition values per formula, nested by dimension id, site id and
 * formula typed id. Each formula maps to a holder of values keyed by node id.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Multiblend
{
    public class RecipeMultiblendPreviousSolutionFormulaComposition
    {
        public RecipeMultiblendPreviousSolutionFormulaComposition()
        {
            FormulaCompositionValuesByFormulaTypedIdBySiteIdByDimensionId = new Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, RecipeMultiblendPreviousSolutionFormulaCompositionValues>>>();
        }

        public Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, RecipeMultiblendPreviousSolutionFormulaCompositionValues>>> FormulaCompositionValuesByFormulaTypedIdBySiteIdByDimensionId { get; }

        public void Clear()
        {
            FormulaCompositionValuesByFormulaTypedIdBySiteIdByDimensionId.Clear();
        }

        /// <summary>
        /// Counts only dimension-level entries, so a dimension added with empty inner maps still
        /// reports data.
        /// </summary>
        public bool HasPreviousSolutionData => FormulaCompositionValuesByFormulaTypedIdBySiteIdByDimensionId.Count != 0;
    }
}
