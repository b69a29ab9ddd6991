/*
 * Builds the stock comparison grid for a client-side multiblend's snapshots, for either plain
 * stock or contract stock as chosen in the argument. Execute runs the same client-side,
 * shared-state and argument checks as the other row builders, then fetches the snapshot data for
 * the selected dimension and site. BuildComparisonStockRows takes each material from the
 * materials-tab list and reads its stock or contract-stock value from every snapshot, in context
 * order. Each value is paired with the previous context's value. A status row comes first, then
 * the material rows ordered by their first snapshot value, highest first.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using System.Linq;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

#region I
#region S
#region BuildSnapshotComparisonStockRows

[ExecutesSharedFunction(nameof(SharedFunction.RecipeMultiblendBuildSnapshotComparisonStockRows))]
public class RecipeMultiblendBuildSnapshotComparisonStockRows : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, $"{nameof(RecipeMultiblendSharedState)} needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {SharedFunction.RecipeMultiblendBuildSnapshotComparisonStockRows} requires {nameof(RecipeMultiblendSharedState)}");

        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;
        var buildRowsArg = args.Json.FromJson<RecipeMultiblendBuildSnapshotComparisonStockRowsArg>();
        Ensure.That(buildRowsArg is not null, $"SharedFunction {SharedFunction.RecipeMultiblendBuildSnapshotComparisonStockRows} requires {nameof(RecipeMultiblendBuildSnapshotComparisonStockRowsArg)}");
        // The stock type is read once here and passed to the row builder, which compares it again
        // for every context of every material.
        var stockType = buildRowsArg.StockType;

        var comparisonRows = new MultiblendSnapshotComparisonStockRowCollection();
        var snapshotContexts = sharedState.Snapshots.SnapshotContexts;
        var snapshotsForDimensionAndSite = sharedState.Snapshots.GetSnapshotsDataForDimensionAndSite(buildRowsArg.SelectedDimensionId, buildRowsArg.SelectedSiteId);

        var statusRow = RecipeMultiblendSnapshotHelper.BuildStatusRow<MultiblendSnapshotComparisonStockRow>(snapshotContexts);
        // The status row goes in before the sorted material rows, so it always remains the first
        // row.
        comparisonRows.Add(statusRow);


        var newRows = BuildComparisonStockRows(buildRowsArg, stockType, snapshotContexts, snapshotsForDimensionAndSite);
        // Rows are ordered on the value for the first snapshot context only; later snapshots do
        // not affect the order.
        comparisonRows.AddRange(newRows.OrderByDescending(x => x.SnapshotValues.First().Value));

        return FunctionResponse.OkTask(comparisonRows);
    }

    private MultiblendSnapshotComparisonStockRowCollection BuildComparisonStockRows(
        RecipeMultiblendBuildSnapshotComparisonStockRowsArg buildRowsArg,
        string stockType,
        List<RecipeMultiblendSnapshotContext> snapshotContexts,
        RecipeMultiblendSnapshotsForDimensionAndSite snapshotsForDimensionAndSite)
    {
        var comparisonRows = new MultiblendSnapshotComparisonStockRowCollection();
        foreach (var stockTypedId in snapshotsForDimensionAndSite.MaterialsForMaterialsTabs)
        {
            // An entry in the list object cache that is not an IMaterial fails this cast with an
            // InvalidCastException.
            var stock = (IMaterial)BusinessServices.ListObjectCache.Get(stockTypedId.DomainType.ListObjectType, stockTypedId.Id);
            var snapshotValues = new List<RecipeMultiblendSnapshotValue>();
            // Declared outside the loop, but one of the three branches below sets it on every
            // pass, so nothing carries over between contexts except through previousValue.
            double? currentValue = null;
            double? previousValue = null;
            for (int contextIndex = 0; contextIndex < snapshotContexts.Count; contextIndex++)
            {
                var snapshotContext = snapshotContexts[contextIndex];
                // The snapshot list is read at the same index as the contexts, so it must line up
                // with snapshotContexts entry for entry.
                var snapshotData = snapshotsForDimensionAndSite.Snapshots[contextIndex];
                // The argument is matched against the names of the Stock and Contract sub-types;
                // any other value gives 0 for every context, so from the second context on the
                // current and previous values are both 0.
                if (stockType == BestmixStockSubType.Stock.Name)
                {
                    currentValue = snapshotData.StockValuesByMaterialTypedId.GetValueForKey(stockTypedId);
                }
                else if (stockType == BestmixStockSubType.Contract.Name)
                {
                    currentValue = snapshotData.ContractStockValuesByMaterialTypedId.GetValueForKey(stockTypedId);
                }
                else 
                {
                    currentValue = 0;
                }

                // For stock values 40, 35 and 50, SetVisualValue receives (40, null), (35, 40) and
                // (50, 35), so the first context never has a previous value.
                var snapshotValue = new RecipeMultiblendSnapshotValue(snapshotContext.SnapshotTime, buildRowsArg.NumberOfDecimals).SetVisualValue(currentValue, previousValue, buildRowsArg.ValueOptionName, contextIndex);
                snapshotValues.Add(snapshotValue);
                previousValue = currentValue;
            }
            var row = new MultiblendSnapshotComparisonStockRow(stock, snapshotValues, buildRowsArg.SelectedDimensionId, buildRowsArg.SelectedSiteId);
            comparisonRows.Add(row);
        }

        return comparisonRows;
    }
}
#endregion BuildSnapshotComparisonStockRows
#endregion S
#endregion I
