/*
 * Builds the recipe-price comparison grid for a client-side multiblend's snapshots. Execute checks
 * that the call runs client side with a RecipeMultiblendSharedState passed through and a readable
 * argument, then takes the snapshot data for the chosen dimension and site.
 * BuildComparisonRecipeRows walks the formulas listed for the recipes tab and gives each one a row
 * holding one value per snapshot context. Each value is built from that formula's recipe price in
 * the snapshot, together with the price from the preceding context. A status row leads the
 * collection, and the formula rows follow in descending order of their first snapshot value.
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
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

#region I
#region S
#region BuildSnapshotComparisonRecipeRows

[ExecutesSharedFunction(nameof(SharedFunction.RecipeMultiblendBuildSnapshotComparisonRecipeRows))]
public class RecipeMultiblendBuildSnapshotComparisonRecipeRows : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    /// <summary>
    /// Both guards and the argument check come before any snapshot data is read, so a failed call
    /// leaves the shared state untouched.
    /// </summary>
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, $"{nameof(RecipeMultiblendSharedState)} needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {SharedFunction.RecipeMultiblendBuildSnapshotComparisonRecipeRows} requires {nameof(RecipeMultiblendSharedState)}");
        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;
        var buildRowsArg = args.Json.FromJson<RecipeMultiblendBuildSnapshotComparisonRecipeRowsArg>();
        Ensure.That(buildRowsArg is not null, $"SharedFunction {SharedFunction.RecipeMultiblendBuildSnapshotComparisonRecipeRows} requires {nameof(RecipeMultiblendBuildSnapshotComparisonRecipeRowsArg)}");

        var comparisonRows = new MultiblendSnapshotComparisonRecipeRowCollection();
        var snapshotContexts = sharedState.Snapshots.SnapshotContexts;
        var snapshotsForDimensionAndSite = sharedState.Snapshots.GetSnapshotsDataForDimensionAndSite(buildRowsArg.SelectedDimensionId, buildRowsArg.SelectedSiteId);
        // Added ahead of the sorted formula rows, so sorting never moves it.
        var statusRow = RecipeMultiblendSnapshotHelper.BuildStatusRow<MultiblendSnapshotComparisonRecipeRow>(snapshotContexts);
        comparisonRows.Add(statusRow);
        var newRows = BuildComparisonRecipeRows(buildRowsArg, snapshotContexts, snapshotsForDimensionAndSite);
        // Only the value for the first snapshot context decides the order: formulas priced 250 and
        // 180 there appear in that order.
        comparisonRows.AddRange(newRows.OrderByDescending(x => x.SnapshotValues.First().Value));

        return FunctionResponse.OkTask(comparisonRows);
    }

    private MultiblendSnapshotComparisonRecipeRowCollection BuildComparisonRecipeRows(
        RecipeMultiblendBuildSnapshotComparisonRecipeRowsArg buildRowsArg,
        List<RecipeMultiblendSnapshotContext> snapshotContexts,
        RecipeMultiblendSnapshotsForDimensionAndSite snapshotsForDimensionAndSite)
    {
        var comparisonRows = new MultiblendSnapshotComparisonRecipeRowCollection();
        foreach (var formulaTypedId in snapshotsForDimensionAndSite.FormulasForRecipesTab)
        {
            // Formulas are resolved from the list object cache and cast to IMaterial, so the row
            // type works with them the same way as with materials.
            var formula = (IMaterial)BusinessServices.ListObjectCache.Get(formulaTypedId.DomainType.ListObjectType, formulaTypedId.Id);
            var snapshotValues = new List<RecipeMultiblendSnapshotValue>();
            double? previousValue = null;
            for (int contextIndex = 0; contextIndex < snapshotContexts.Count; contextIndex++)
            {
                var snapshotContext = snapshotContexts[contextIndex];
                // The snapshot list is indexed in step with snapshotContexts, so it needs an entry
                // for each context, in the same order.
                var snapshotData = snapshotsForDimensionAndSite.Snapshots[contextIndex];
                var currentValue = snapshotData.RecipePricesByFormulaTypedId.GetValueForKey(formulaTypedId);
                // For prices 5, 7 and 6 over three contexts, SetVisualValue is called with (5,
                // null), (7, 5) and (6, 7), each call also given the context index, the value
                // option and the decimal count.
                var snapshotValue = new RecipeMultiblendSnapshotValue(snapshotContext.SnapshotTime, buildRowsArg.NumberOfDecimals).SetVisualValue(currentValue, previousValue, buildRowsArg.ValueOptionName, contextIndex);
                snapshotValues.Add(snapshotValue);
                previousValue = currentValue;
            }
            var row = new MultiblendSnapshotComparisonRecipeRow(formula, snapshotValues, buildRowsArg.SelectedDimensionId, buildRowsArg.SelectedSiteId);
            comparisonRows.Add(row);
        }

        return comparisonRows;
    }
}
#endregion BuildSnapshotComparisonRecipeRows
#endregion S
#endregion I
