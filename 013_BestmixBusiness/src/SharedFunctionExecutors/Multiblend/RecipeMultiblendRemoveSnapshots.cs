/*
 * Empties all snapshot data held in the client-side multiblend shared state. After the same
 * client-context and pass-through checks as the other executors, it clears the snapshot contexts.
 * It then walks every dimension's per-site snapshot data, empties each inner collection, and
 * finally clears the outer map. The work is synchronous, so a completed task is returned.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction("RecipeMultiblendRemoveSnapshots")]
public class RecipeMultiblendRemoveSnapshots :
    BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure
            .That(BusinessServices.Context is INorrorelClientContext,
                "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");

        Ensure.NotNull(args.PassThroughObject,
            $"SharedFunction {nameof(RecipeMultiblendRemoveSnapshots)} requires {nameof(RecipeMultiblendSharedState)}");

        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

        // When there are no snapshot contexts, nothing is cleared, even if the per-dimension map
        // still holds entries.
        if (sharedState.Snapshots.SnapshotContexts.Any())
        {
            sharedState.Snapshots.SnapshotContexts.Clear();
            // Each site's collections are emptied in place before the outer map is cleared, so any
            // other reference to these objects also sees them empty.
            foreach (var snapshotDataForDimensionAndSiteBySiteId in
                     sharedState.Snapshots.SnapshotsBySiteIdByDimensionId.Values)
            foreach (var snapshotDataForDimensionAndSite in snapshotDataForDimensionAndSiteBySiteId.Values)
            {
                // These three collections may be null and are skipped when absent; the last two
                // are cleared without a null check.
                snapshotDataForDimensionAndSite.PropertyNamesForInfoOnTop?.Clear();
                snapshotDataForDimensionAndSite.FormulasForRecipesTab?.Clear();
                snapshotDataForDimensionAndSite.MaterialsForMaterialsTabs?.Clear();
                snapshotDataForDimensionAndSite.MaterialsForConsolidatedTab.Clear();
                snapshotDataForDimensionAndSite.Snapshots.Clear();
            }

            sharedState.Snapshots.SnapshotsBySiteIdByDimensionId.Clear();
        }

        return FunctionResponse.OkTask();
    }
}
