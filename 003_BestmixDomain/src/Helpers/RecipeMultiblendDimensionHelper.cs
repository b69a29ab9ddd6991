/*
 * Answers dimension questions about one RecipeMultiblend: which dimension id to filter formulas
 * by, which formulas belong to that id, and where a dimension stands in the sequence of dimension
 * selections. A null mapped id, returned for blends that are not multi-dimension, means no
 * dimension filter, so GetProjectFormulas returns every formula.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Helpers
{
    public class RecipeMultiblendDimensionHelper
    {
        private readonly RecipeMultiblend _recipeMultiblend;

        public RecipeMultiblendDimensionHelper(RecipeMultiblend recipeMultiblend)
        {
            _recipeMultiblend = recipeMultiblend;
        }

        public int? GetMappedDimensionId(int currentDimensionId)
        {
            int? mappedDimensionId = null;
            if (_recipeMultiblend.IsMultiDimension)
            {
                mappedDimensionId = currentDimensionId;
            }
            return mappedDimensionId;
        }

        public FormulaProjectFormula GetProjectFormula(int? mappedDimensionId, NorrorelTypedId recipeTypedId)
        {
            return _recipeMultiblend.Formulas.Find(recipeTypedId, mappedDimensionId);
        }
        public FormulaProjectFormula GetProjectFormula(int? mappedDimensionId, int recipeId)
        {
            var recipeTypedId = NorrorelTypedId.Create(BestmixDomainType.Recipe, recipeId);
            return GetProjectFormula(mappedDimensionId, recipeTypedId);
        }

        public IEnumerable<FormulaProjectFormula> GetProjectFormulas(int? mappedDimensionId)
        {
            if (mappedDimensionId.HasValue)
            {
                return _recipeMultiblend.Formulas.Where(x => x.DimensionId == mappedDimensionId);
            }
            else
            {
                return _recipeMultiblend.Formulas;
            }
        }

        public HashSet<int> GetSetOfCurrentAndFutureDimensionIds(int currentDimensionId)
        {
            return GetOrderedSequenceOfCurrentAndFutureDimensionIds(currentDimensionId).ToHashSet();
        }

        public List<int> GetOrderedListOfCurrentAndFutureDimensionIds(int currentDimensionId)
        {
            return GetOrderedSequenceOfCurrentAndFutureDimensionIds(currentDimensionId).ToList();
        }

        private IEnumerable<int> GetOrderedSequenceOfCurrentAndFutureDimensionIds(int currentDimensionId)
        {
            // Selections are ordered by Sequence and everything before the current id is skipped,
            // so the result starts with the current id; if the current id is not among the
            // selections, the sequence is empty.
            var dimensionIds = _recipeMultiblend.DimensionSelections.OrderBy(x => x.Sequence).Select(x => x.EntityId)
                .SkipWhile(id => id != currentDimensionId);

            return dimensionIds;
        }

        public int GetFirstDimensionId()
        {
            var sequenceInfo = _recipeMultiblend.DimensionSelections.OrderBy(x => x.Sequence).FirstOrDefault();
            // With no dimension selections the result is -1.
            return sequenceInfo?.EntityId ?? -1;
        }

        public bool IsCurrentOrPassedDimension(int dimensionId, int currentDimensionId)
        {
            if (dimensionId == currentDimensionId)
            {
                return true;
            }
            // The list starts at the current id, so the current index is 0 and any later dimension
            // has a higher index, while an earlier or unknown dimension gets -1 and counts as
            // passed. Example: sequence 7, 3, 9 with current 3 gives the list 3, 9, so 7 returns
            // true and 9 returns false. If the current id is absent, both indexes are -1 and the
            // result is false.
            var dimensionIds = GetOrderedListOfCurrentAndFutureDimensionIds(currentDimensionId);
            var dimensionIdIndex = dimensionIds.IndexOf(dimensionId);
            var currentDimensionIdIndex = dimensionIds.IndexOf(currentDimensionId);
            return dimensionIdIndex < currentDimensionIdIndex;
        }
    }
}
