/*
 * Builds the market-value comparison grid for a client-side multiblend's snapshots. Execute
 * validates the passed-through shared state and the JSON argument, then fetches the snapshot data
 * for the selected dimension and site. BuildComparisonMarketRows turns each material into a row
 * with one value per snapshot context, pairing the material's market value in that snapshot with
 * the value from the context before it. The result starts with a status row, followed by the
 * material rows sorted on their first snapshot value, highest first.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

#region I
#region S
#region BuildSnapshotComparisonMarketRows

[ExecutesSharedFunction(nameof(SharedFunction.RecipeMultiblendBuildSnapshotComparisonMarketRows))]
public class RecipeMultiblendBuildSnapshotComparisonMarketRows : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    /// <summary>
    /// The guards run before the cast and the deserialization, so a missing shared state or
    /// argument stops here with its own message rather than as a cast or null error later on.
    /// </summary>
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, $"{nameof(RecipeMultiblendSharedState)} needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {SharedFunction.RecipeMultiblendBuildSnapshotComparisonMarketRows} requires {nameof(RecipeMultiblendSharedState)}");
        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;
        var buildRowsArg = args.Json.FromJson<RecipeMultiblendBuildSnapshotComparisonMarketRowsArg>();
        Ensure.That(buildRowsArg is not null, $"SharedFunction {SharedFunction.RecipeMultiblendBuildSnapshotComparisonMarketRows} requires {nameof(RecipeMultiblendBuildSnapshotComparisonMarketRowsArg)}");

        var comparisonRows = new MultiblendSnapshotComparisonMarketRowCollection();
        var snapshotContexts = sharedState.Snapshots.SnapshotContexts;
        var snapshotsForDimensionAndSite = sharedState.Snapshots.GetSnapshotsDataForDimensionAndSite(buildRowsArg.SelectedDimensionId, buildRowsArg.SelectedSiteId);
        // The status row is added before the sorted rows, so it stays on top whatever the market
        // values are.
        var statusRow = RecipeMultiblendSnapshotHelper.BuildStatusRow<MultiblendSnapshotComparisonMarketRow>(snapshotContexts);
        comparisonRows.Add(statusRow);
        var newRows = BuildComparisonMarketRows(buildRowsArg, snapshotContexts, snapshotsForDimensionAndSite);
        // Sorted on the value for the first snapshot context: a material at 10 there comes before
        // one at 4.
        comparisonRows.AddRange(newRows.OrderByDescending(x => x.SnapshotValues.First().Value));

        return FunctionResponse.OkTask(comparisonRows);
    }

    private MultiblendSnapshotComparisonMarketRowCollection BuildComparisonMarketRows(
        RecipeMultiblendBuildSnapshotComparisonMarketRowsArg buildRowsArg,
        List<RecipeMultiblendSnapshotContext> snapshotContexts,
        RecipeMultiblendSnapshotsForDimensionAndSite snapshotsForDimensionAndSite)
    {
        var comparisonRows = new MultiblendSnapshotComparisonMarketRowCollection();
        foreach (var marketTypedId in snapshotsForDimensionAndSite.MaterialsForMaterialsTabs)
        {
            // The cached list object is cast to IMaterial, so an entry of another type throws an
            // InvalidCastException.
            var material = (IMaterial)BusinessServices.ListObjectCache.Get(marketTypedId.DomainType.ListObjectType, marketTypedId.Id);
            var snapshotValues = new List<RecipeMultiblendSnapshotValue>();
            double? previousValue = null;
            for (int contextIndex = 0; contextIndex < snapshotContexts.Count; contextIndex++)
            {
                var snapshotContext = snapshotContexts[contextIndex];
                // Snapshots is read by the same index as snapshotContexts, so it must hold one
                // entry per context, in the same order.
                var snapshotData = snapshotsForDimensionAndSite.Snapshots[contextIndex];
                var currentValue = snapshotData.MarketValuesByMaterialTypedId.GetValueForKey(marketTypedId);
                // With three contexts holding 10, 12 and null, SetVisualValue receives (10, null),
                // (12, 10) and (null, 12): the first context never has a previous value, and a
                // missing value is still handed on as the next context's previous value.
                var snapshotValue = new RecipeMultiblendSnapshotValue(snapshotContext.SnapshotTime, buildRowsArg.NumberOfDecimals).SetVisualValue(currentValue, previousValue, buildRowsArg.ValueOptionName, contextIndex);
                snapshotValues.Add(snapshotValue);
                previousValue = currentValue;
            }
            var row = new MultiblendSnapshotComparisonMarketRow(material, snapshotValues, buildRowsArg.SelectedDimensionId, buildRowsArg.SelectedSiteId);
            comparisonRows.Add(row);
        }

        return comparisonRows;
    }
}
#endregion BuildSnapshotComparisonMarketRows
#endregion S
#endregion I
