/*
 * Returns a set of material typed ids and whether the consolidated composition is blocked. Both
 * values are fixed at construction, and the type has no base class.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing;

public class DetermineMaterialTypedIdsFromRecipesResponse
{
   public DetermineMaterialTypedIdsFromRecipesResponse(HashSet<NorrorelTypedId> materialTypedIds, bool isConsolidatedCompositionBlocked)
   {
      MaterialTypedIds = materialTypedIds;
      IsConsolidatedCompositionBlocked = isConsolidatedCompositionBlocked;
   }

   public HashSet<NorrorelTypedId> MaterialTypedIds { get; private set; }
   public bool IsConsolidatedCompositionBlocked { get; private set; }
}
