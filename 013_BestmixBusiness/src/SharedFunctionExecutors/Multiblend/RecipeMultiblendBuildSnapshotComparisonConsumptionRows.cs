/*
 * Runs only in a client context and builds the per-material consumption comparison table from the
 * shared state passed as the pass-through object. The JSON argument supplies the selected
 * dimension, the site, the decimals and the value option. The result is a status header row, then
 * one row for each material listed for the materials tabs, with one value per snapshot. Each
 * material row's values are built in snapshot order, each compared with the value before it, and
 * the rows are then sorted by the first snapshot's value, highest first.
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
/// Builds the MultiblendSnapshotComparisonConsumptionRow and MultiblendSnapshotComparisonConsumptionRowCollection for <see cref="RecipeMultiblend.SnapshotComparisonConsumptionRows"/>
/// </summary>
[ExecutesSharedFunction("RecipeMultiblendBuildSnapshotComparisonConsumptionRows")]
public class RecipeMultiblendBuildSnapshotComparisonConsumptionRows : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    #region Overridden Methods
    
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // shared state NOT send over the line, client side only
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(RecipeMultiblendBuildSnapshotComparisonConsumptionRows)} requires {nameof(RecipeMultiblendSharedState)}");

        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;
        // Deserialized options. A null result stops the call at the guard below.
        var buildRowsArgObject = args.Json.FromJson<RecipeMultiblendBuildSnapshotComparisonConsumptionRowsArg>();
        Ensure.That(buildRowsArgObject != null, $"SharedFunction {nameof(RecipeMultiblendBuildSnapshotComparisonConsumptionRows)} requires {nameof(RecipeMultiblendBuildSnapshotComparisonConsumptionRowsArg)}");
        var buildRowsArg = buildRowsArgObject!; // compiler not understanding Ensure

        // multiblend consumption rows to return
        var resultRows = new MultiblendSnapshotComparisonConsumptionRowCollection();

        var snapshotContexts = sharedState.Snapshots.SnapshotContexts;
        // Restricts snapshot data to the selected dimension and site, and its Snapshots list is
        // read by the same index as snapshotContexts.
        var snapshotsForDimensionAndSite = sharedState.Snapshots.GetSnapshotsDataForDimensionAndSite(buildRowsArg.SelectedDimensionId, buildRowsArg.SelectedSiteId);

        // header row of table with name of snapshot and snapshot time
        var snapshotComparisonStatusRow = 
            RecipeMultiblendSnapshotHelper.BuildStatusRow<MultiblendSnapshotComparisonConsumptionRow>(snapshotContexts);
        // Inserted ahead of the sorted material rows, so the sort never moves the header.
        resultRows.Add(snapshotComparisonStatusRow);

        // one consumption row per material in this selected dimension
        var comparisonConsumptionRows = BuildComparisonConsumptionRows(buildRowsArg, snapshotContexts, snapshotsForDimensionAndSite);

        // lastly add consumption rows, order by value of first snapshot, highest first
        resultRows.AddRange(comparisonConsumptionRows.OrderByDescending(x => x.SnapshotValues.First().Value));

        // No awaits occur, so the finished collection is wrapped in a completed task.
        return FunctionResponse.OkTask(resultRows);
    }
    
    #endregion
    
    #region Methods

    /// <summary>
    /// Produces the material rows unsorted. Execute's sort calls First on each row's values, which
    /// requires at least one snapshot context.
    /// </summary>
    private MultiblendSnapshotComparisonConsumptionRowCollection BuildComparisonConsumptionRows(
        RecipeMultiblendBuildSnapshotComparisonConsumptionRowsArg buildRowsArg, 
        List<RecipeMultiblendSnapshotContext> snapshotContexts,
        RecipeMultiblendSnapshotsForDimensionAndSite snapshotsForDimensionAndSite)
    {
        // result rows to return
        var resultRows = new MultiblendSnapshotComparisonConsumptionRowCollection();

        // Rows come from the materials-tab list, not the consolidated-tab list, and they are read
        // from the consumption values.
        foreach (var materialTypedId in snapshotsForDimensionAndSite.MaterialsForMaterialsTabs)
        {
            // typed id to typed object
            var material = (IMaterial)BusinessServices.ListObjectCache.Get(
                materialTypedId.DomainType.ListObjectType, materialTypedId.Id, true);

            // result values to return
            var resultValues = new List<RecipeMultiblendSnapshotValue>();
            // Starts as null so the first snapshot is formatted without a predecessor.
            double? previousValue = null;

            for (int i = 0; i < snapshotContexts.Count; i++)
            {
                // current snapshot context to get time of current snapshot
                var snapshotContext = snapshotContexts[i];

                // Index i must exist in Snapshots for every snapshot context.
                var value = snapshotsForDimensionAndSite.Snapshots[i].ConsumptionValuesByMaterialTypedId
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

                // Carries this raw value, which may be null, into the next snapshot's comparison.
                // For example, 5, null, 7 makes the third call see previous null.
                previousValue = value;
            }

            // create main row
            var resultRow = new MultiblendSnapshotComparisonConsumptionRow(
                material,
                resultValues,
                buildRowsArg.SelectedDimensionId,
                buildRowsArg.SelectedSiteId
            );

            // Each row is tagged with the selected dimension and site ids.
            resultRows.Add(resultRow);
        }

        return resultRows;
    }
    
    #endregion
}
