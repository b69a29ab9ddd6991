/*
 * Runs only in a client context, with the shared state passed as the pass-through object and the
 * build options read from the JSON argument. For the selected dimension and site it first adds a
 * status header row built from the snapshot contexts. It then adds one row for each material
 * listed for the consolidated tab, holding one value per snapshot. Snapshot contexts and snapshot
 * data are matched by position, so index i in both lists must describe the same snapshot. Only the
 * material rows are sorted, by their first snapshot value, highest first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

/// <summary>
/// Builds the MultiblendSnapshotComparisonConsolidatedConsumptionRow and MultiblendSnapshotComparisonConsolidatedConsumptionRowCollection for
/// <see cref="Bestmix.Domain.DomainObjects.Multiblend.RecipeMultiblend.SnapshotComparisonConsolidatedConsumptionRows"/>
/// </summary>
[ExecutesSharedFunction("RecipeMultiblendBuildSnapshotComparisonConsolidatedConsumptionRows")]
public class RecipeMultiblendBuildSnapshotComparisonConsolidatedConsumptionRows : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    #region Overridden Methods
    
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // shared state NOT send over the line, client side only
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(RecipeMultiblendBuildSnapshotComparisonConsolidatedConsumptionRows)} requires {nameof(RecipeMultiblendSharedState)}");

        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;
        // A missing or unreadable options object is rejected by the next guard before any rows are
        // built.
        var buildRowsArgObject = args.Json.FromJson<RecipeMultiblendBuildSnapshotComparisonConsolidatedConsumptionRowsArg>();
        Ensure.That(buildRowsArgObject != null, $"SharedFunction {nameof(RecipeMultiblendBuildSnapshotComparisonConsolidatedConsumptionRows)} requires {nameof(RecipeMultiblendBuildSnapshotComparisonConsolidatedConsumptionRowsArg)}");
        var buildRowsArg = buildRowsArgObject!; // compiler not understanding Ensure

        // multiblend consolidated consumption rows to return
        var resultRows = new MultiblendSnapshotComparisonConsolidatedConsumptionRowCollection();

        var snapshotContexts = sharedState.Snapshots.SnapshotContexts;
        // Selected dimension and site come from the options, so the same shared state can serve
        // any dimension and site combination.
        var snapshotsForDimensionAndSite = sharedState.Snapshots.GetSnapshotsDataForDimensionAndSite(buildRowsArg.SelectedDimensionId, buildRowsArg.SelectedSiteId);

        // header row of table with name of snapshot and snapshot time
        var snapshotComparisonStatusRow =
            RecipeMultiblendSnapshotHelper.BuildStatusRow<MultiblendSnapshotComparisonConsolidatedConsumptionRow>(snapshotContexts);
        // Added before the sorted material rows, so the header always stays first.
        resultRows.Add(snapshotComparisonStatusRow);

        // one consolidated consumption row per material in this selected dimension
        var comparisonConsolidatedConsumptionRows =
            BuildComparisonConsolidatedConsumptionRow(buildRowsArg, snapshotContexts, snapshotsForDimensionAndSite);

        // lastly add consolidated consumption rows, order by value of first snapshot, highest first
        resultRows.AddRange(comparisonConsolidatedConsumptionRows.OrderByDescending(x => x.SnapshotValues.First().Value));

        // The work is synchronous, so a completed task is returned.
        return FunctionResponse.OkTask(resultRows);
    }
    
    #endregion

    #region Methods

    /// <summary>
    /// Builds the unsorted material rows for Execute. The sort there reads each row's first value,
    /// so each row needs at least one snapshot context.
    /// </summary>
    private MultiblendSnapshotComparisonConsolidatedConsumptionRowCollection BuildComparisonConsolidatedConsumptionRow(
        RecipeMultiblendBuildSnapshotComparisonConsolidatedConsumptionRowsArg buildRowsArg,
        List<RecipeMultiblendSnapshotContext> snapshotContexts,
        RecipeMultiblendSnapshotsForDimensionAndSite snapshotsForDimensionAndSite)
    {
        // result rows to return
        var resultRows = new MultiblendSnapshotComparisonConsolidatedConsumptionRowCollection();

        // Only materials listed for the consolidated tab get a row, even if other materials have
        // values.
        foreach (var materialTypedId in snapshotsForDimensionAndSite.MaterialsForConsolidatedTab)
        {
            // typed id to typed object
            var material = (IMaterial)BusinessServices.ListObjectCache.Get(
                materialTypedId.DomainType.ListObjectType, materialTypedId.Id, true);

            // result values to return
            var resultValues = new List<RecipeMultiblendSnapshotValue>();
            // Null for the first snapshot, so index 0 has no predecessor to compare with. After
            // that it holds the prior snapshot's raw value. For example, values 10 then 12 make
            // the second call receive 12 with previous 10.
            double? previousValue = null;

            for (int i = 0; i < snapshotContexts.Count; i++)
            {
                // current snapshot context to get time of current snapshot
                var snapshotContext = snapshotContexts[i];

                // Snapshots is indexed with the context index, so it must hold at least as many
                // entries as snapshotContexts.
                var value = snapshotsForDimensionAndSite.Snapshots[i].ConsolidatedConsumptionValuesByMaterialTypedId
                    .GetValueForKey(materialTypedId);

                resultValues.Add(
                    new RecipeMultiblendSnapshotValue(snapshotContext.SnapshotTime, buildRowsArg.NumberOfDecimals)
                        .SetVisualValue(
                            value,
                            previousValue,
                            buildRowsArg.ValueOptionName,
                            i
                        )
                );

                // Stores the raw value, even when it is null, not the formatted visual value.
                previousValue = value;
            }

            // create main row
            var resultRow = new MultiblendSnapshotComparisonConsolidatedConsumptionRow(
                material,
                resultValues,
                buildRowsArg.SelectedDimensionId,
                buildRowsArg.SelectedSiteId
            );

            // Each row also carries the selected dimension and site ids from the options.
            resultRows.Add(resultRow);
        }

        return resultRows;
    }
    
    #endregion
}
