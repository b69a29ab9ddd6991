/*
 * Collects the material typed ids found in rations, split into normal, basis and concentrate sets
 * plus consolidated versions of the same three, together with a flag that blocks the consolidated
 * part. Partial results are combined by starting from CreateEmpty and calling MergeData once per
 * partial response. The three plain sets always grow by union. The consolidated sets are unioned
 * only until a merge carries the block flag; from then on they are emptied.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class GetMaterialTypedIdsFromRationsResponse
    {
        /// <summary>
        /// The sets are stored by reference, not copied, so MergeData later changes the very sets
        /// the caller passed in.
        /// </summary>
        public GetMaterialTypedIdsFromRationsResponse(HashSet<NorrorelTypedId> materialTypedIdsFromNormalRations, HashSet<NorrorelTypedId> materialTypedIdsFromBasis, HashSet<NorrorelTypedId> materialTypedIdsFromConcentrate, HashSet<NorrorelTypedId> materialTypedIdsFromConsolidatedComposition, HashSet<NorrorelTypedId> materialTypedIdsFromConsolidatedBasis, HashSet<NorrorelTypedId> materialTypedIdsFromConsolidatedConcentrate, bool isConsolidatedCompositionBlocked)
        {
            MaterialTypedIdsFromNormalRations = materialTypedIdsFromNormalRations;
            MaterialTypedIdsFromBasis = materialTypedIdsFromBasis;
            MaterialTypedIdsFromConcentrate = materialTypedIdsFromConcentrate;
            MaterialTypedIdsFromConsolidatedComposition = materialTypedIdsFromConsolidatedComposition;
            MaterialTypedIdsFromConsolidatedBasis = materialTypedIdsFromConsolidatedBasis;
            MaterialTypedIdsFromConsolidatedConcentrate = materialTypedIdsFromConsolidatedConcentrate;
            IsConsolidatedCompositionBlocked = isConsolidatedCompositionBlocked;
        }

        public HashSet<NorrorelTypedId> MaterialTypedIdsFromNormalRations { get; }
        public HashSet<NorrorelTypedId> MaterialTypedIdsFromBasis { get; }
        public HashSet<NorrorelTypedId> MaterialTypedIdsFromConcentrate { get; }
        public HashSet<NorrorelTypedId> MaterialTypedIdsFromConsolidatedComposition { get; }
        public HashSet<NorrorelTypedId> MaterialTypedIdsFromConsolidatedBasis { get; }
        public HashSet<NorrorelTypedId> MaterialTypedIdsFromConsolidatedConcentrate { get; }
        public bool IsConsolidatedCompositionBlocked { get; private set; }

        /// <summary>
        /// Each set is a new instance, so an accumulator built here never shares storage with a
        /// response merged into it.
        /// </summary>
        public static GetMaterialTypedIdsFromRationsResponse CreateEmpty()
        {
            return new GetMaterialTypedIdsFromRationsResponse(
                new HashSet<NorrorelTypedId>(),
                new HashSet<NorrorelTypedId>(),
                new HashSet<NorrorelTypedId>(),
                new HashSet<NorrorelTypedId>(),
                new HashSet<NorrorelTypedId>(),
                new HashSet<NorrorelTypedId>(),
                false
            );
        }

        public void MergeData(GetMaterialTypedIdsFromRationsResponse otherResponse)
        {
            if (otherResponse == null)
            {
                return;
            }

            // The flag is sticky: once any merged response is blocked, it stays true for every
            // later merge.
            IsConsolidatedCompositionBlocked |= otherResponse.IsConsolidatedCompositionBlocked;

            MaterialTypedIdsFromNormalRations.UnionWith(otherResponse.MaterialTypedIdsFromNormalRations);
            MaterialTypedIdsFromBasis.UnionWith(otherResponse.MaterialTypedIdsFromBasis);
            MaterialTypedIdsFromConcentrate.UnionWith(otherResponse.MaterialTypedIdsFromConcentrate);

            // Worked case: this holds consolidated {A}, and the other response is blocked and
            // holds {B}; the result has the flag set and all three consolidated sets empty. A null
            // other returns before this point, so it never clears an instance that was built
            // already blocked.
            if (IsConsolidatedCompositionBlocked)
            {
                MaterialTypedIdsFromConsolidatedComposition.Clear();
                MaterialTypedIdsFromConsolidatedBasis.Clear();
                MaterialTypedIdsFromConsolidatedConcentrate.Clear();
            }
            else
            {
                MaterialTypedIdsFromConsolidatedComposition.UnionWith(otherResponse.MaterialTypedIdsFromConsolidatedComposition);
                MaterialTypedIdsFromConsolidatedBasis.UnionWith(otherResponse.MaterialTypedIdsFromConsolidatedBasis);
                MaterialTypedIdsFromConsolidatedConcentrate.UnionWith(otherResponse.MaterialTypedIdsFromConsolidatedConcentrate);
            }
        }
    }
}
