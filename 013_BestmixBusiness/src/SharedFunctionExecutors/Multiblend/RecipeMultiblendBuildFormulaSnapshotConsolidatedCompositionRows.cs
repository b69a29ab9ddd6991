/*
 * Builds the rows of a per-formula snapshot comparison grid: a status row, an optional price row,
 * then one row per consolidated ingredient, each holding one value per snapshot. Execute reads a
 * JSON argument plus a client-side shared state handed over as the pass-through object, and
 * returns an empty collection when the formula is not among those shown for the selected dimension
 * and site. BuildConsolidatedCompositionRows first computes consolidated amounts for each snapshot
 * index, re-keying composition nodes when loaded and non-loaded results are mixed, then pivots
 * those amounts into one row per ingredient. Snapshot contexts and snapshot data are paired by
 * list position, so both lists must share order and length.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Nodes;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Dtos.Multiblend.Snapshot;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction("RecipeMultiblendBuildFormulaSnapshotConsolidatedCompositionRows", false)]
public class RecipeMultiblendBuildFormulaSnapshotConsolidatedCompositionRows : BestmixSharedFunctionExecutor<Bestmix.Domain.DomainObjects.Multiblend.RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state travels as an in-memory object that is not serialized, so this function
        // can only run in a client context.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendBuildFormulaSnapshotConsolidatedCompositionRows requires RecipeMultiblendSharedState");

        var buildRowsArg = args.Json.FromJson<RecipeMultiblendBuildFormulaSnapshotConsolidatedCompositionRowsArg>();
        Ensure.That(buildRowsArg != null, "SharedFunction RecipeMultiblendBuildFormulaSnapshotConsolidatedCompositionRows requires RecipeMultiblendBuildFormulaSnapshotConsolidatedCompositionRowsArg");
        var recipeId = buildRowsArg.RecipeId;
        var formulaTypedId = buildRowsArg.FormulaTypedId;
        var dimensionId = buildRowsArg.SelectedDimensionId;
        var siteId = buildRowsArg.FormulaSiteId;
        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;
        var snapshotContexts = sharedState.Snapshots.SnapshotContexts;
        var snapshotsForDimensionAndSite = sharedState.Snapshots.GetSnapshotsDataForDimensionAndSite(dimensionId, siteId);
        var formulasForRecipeTab = snapshotsForDimensionAndSite.FormulasForRecipesTab;
        var rows = new RecipeMultiblendFormulaSnapshotConsolidatedCompositionRowCollection();

        // A formula outside this dimension and site's recipe tab yields an empty collection rather
        // than an error.
        if (!formulasForRecipeTab.Contains(formulaTypedId))
        {
            return FunctionResponse.Ok().WithJsonObject(rows);
        }

        // The status row is added before any other row, so it stays first regardless of the later
        // sort.
        rows.Add(RecipeMultiblendSnapshotHelper.BuildStatusRow<RecipeMultiblendFormulaSnapshotConsolidatedCompositionRow>(snapshotContexts));

        if (buildRowsArg.ShowPrices)
        {
            rows.Add(BuildPriceRow(formulaTypedId, dimensionId, buildRowsArg.NumberOfDecimals, snapshotContexts, snapshotsForDimensionAndSite));
        }

        var dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);
        var consolidatedRows = BuildConsolidatedCompositionRows(sharedState, formulaTypedId, recipeId, dimensionId, snapshotsForDimensionAndSite, dimensionData, snapshotContexts, buildRowsArg);
        // Only the ingredient rows are sorted, descending by the value of the first snapshot in
        // the context list; the status and price rows were added earlier and stay on top.
        rows.AddRange(consolidatedRows.OrderByDescending(x => x.SnapshotValues.First().Value));
        return FunctionResponse.Ok().WithJsonObject(rows);
    }

    private List<RecipeMultiblendFormulaSnapshotConsolidatedCompositionRow> BuildConsolidatedCompositionRows(RecipeMultiblendSharedState sharedState, NorrorelTypedId formulaTypedId, int recipeId, int dimensionId, RecipeMultiblendSnapshotsForDimensionAndSite snapshotsForDimensionAndSite, RecipeMultiblendDimensionData dimensionData, List<RecipeMultiblendSnapshotContext> snapshotContexts, RecipeMultiblendBuildFormulaSnapshotConsolidatedCompositionRowsArg buildRowsArg)
    {
        // Only the first main formula returned for the recipe is used; First throws if none is
        // returned.
        var mainFormula = sharedState.Dimensions.GetMainFormulasByRecipeIdsWithoutSyncData(Entity!, dimensionId, new List<int> { recipeId }).First();
        var helper = new FormulaDataConsolidatedCompositionHelper(BusinessServices);
        var rows = new List<RecipeMultiblendFormulaSnapshotConsolidatedCompositionRow>();

        // Counts the distinct UsesLoadedResults flags across all snapshots plus the argument's own
        // flag, e.g. snapshots [true, true] with argument false give {true, false}, a count of 2.
        var snapshotUsesLoadedResultsFlags = snapshotContexts.Select(x => x.UsesLoadedResults).Append(buildRowsArg.UsesLoadedResults).Distinct().Count();
        // A count of 2 means loaded and non-loaded results are mixed, which is the only case that
        // switches on node re-keying below.
        var preferAgentGrouping = snapshotUsesLoadedResultsFlags == 2;
        var consolidatedAmountsBySnapshotIndexAndIngredientId = new Dictionary<int, Dictionary<int, VisualConsolidatedAmounts>>();

        for (var i = 0; i < snapshotContexts.Count; i++)
        {
            var snapshotContext = snapshotContexts[i];
            var snapshotData = snapshotsForDimensionAndSite.Snapshots[i];
            var compositionByAgentId = snapshotData.RecipeCompositionByFormulaTypedId[formulaTypedId];

            // Re-keying applies only to snapshots that use loaded results and have a node map for
            // this formula; other snapshots keep their composition keys unchanged.
            if (preferAgentGrouping && snapshotContext.UsesLoadedResults
                                    && snapshotData.MaterialTreeSourceNodeIdByTargetNodeIdByFormulaTypedId.TryGetValue(formulaTypedId, out var solverPreviousResultNodeIdByTargetNodeIdForFormula))
            {
                // Inverts the stored map so each value becomes a key pointing back to its original
                // key; ToDictionary throws if two keys share the same value.
                var sourceNodeIdBySolverPreviousResultNodeId = solverPreviousResultNodeIdByTargetNodeIdForFormula.ToDictionary(x => x.Value, x => x.Key);

                var recipeCompositionByMaterialTreeNodeId = new Dictionary<int, SnapshotCompositionNodeData>();
                foreach (var (solverPreviousResultNodeId, snapshotCompositionNodeData) in compositionByAgentId)
                {
                    // The indexer throws if a composition node has no entry in the inverted map.
                    var sourceNodeId = sourceNodeIdBySolverPreviousResultNodeId[solverPreviousResultNodeId];
                    recipeCompositionByMaterialTreeNodeId[sourceNodeId] = snapshotCompositionNodeData;
                }

                compositionByAgentId = recipeCompositionByMaterialTreeNodeId;
            }

            // Consolidated amounts are stored under the snapshot's position so the second loop can
            // read them back in the same order.
            consolidatedAmountsBySnapshotIndexAndIngredientId[i] = helper.GetVisualConsolidatedAmountsByIngredientId(mainFormula, dimensionData.DimensionFormulaRelatedData, compositionByAgentId, dimensionData.Formulas);
        }

        // The ingredient set comes from the first snapshot only, so ingredients present only in
        // later snapshots get no row; with no snapshots at all, this lookup throws.
        var ingredientIds = consolidatedAmountsBySnapshotIndexAndIngredientId[0].Keys.ToList();
        foreach (var ingredientId in ingredientIds)
        {
            var row = (ListIngredient)BusinessServices.ListObjectCache.Get<ListIngredient>(ingredientId);
            var snapshotValues = new List<RecipeMultiblendSnapshotValue>();
            // Holds the previous snapshot's amount so each value can be compared with the one
            // before it; it is null for the first snapshot.
            double? previousAmount = null;

            for (var i = 0; i < snapshotContexts.Count; i++)
            {
                var snapshotContext = snapshotContexts[i];
                var consolidatedAmountsByIngredient = consolidatedAmountsBySnapshotIndexAndIngredientId.GetValueForKey(i).GetValueForKey(ingredientId);
                // When the value type name equals the Amount constraint type, the percentage is
                // shown; any other value type shows the absolute amount.
                var currentAmount = buildRowsArg.ValueTypeName == BestmixFormulaMaterialConstraintType.Amount.Name
                    ? consolidatedAmountsByIngredient.VisualAmountPercentage
                    : consolidatedAmountsByIngredient.VisualAmountAbsolute;

                var snapshotValue = new RecipeMultiblendSnapshotValue(snapshotContext.SnapshotTime, buildRowsArg.NumberOfDecimals).SetVisualValue(currentAmount, previousAmount, buildRowsArg.ValueOptionName, i);
                snapshotValues.Add(snapshotValue);

                previousAmount = currentAmount;
            }

            // Each row is built from the cached ingredient list object together with its
            // per-snapshot values.
            var compositionRow = new RecipeMultiblendFormulaSnapshotConsolidatedCompositionRow(row, snapshotValues);
            rows.Add(compositionRow);
        }

        return rows;
    }

    /// <summary>
    /// Builds the price row: one recipe price per snapshot, each chained to the previous price,
    /// flagged as a top row with display sequence -2, no custom colors and no image.
    /// </summary>
    private RecipeMultiblendFormulaSnapshotConsolidatedCompositionRow BuildPriceRow(NorrorelTypedId formulaTypedId, int selectedDimensionId, int numberOfDecimals, List<RecipeMultiblendSnapshotContext> snapshotContexts, RecipeMultiblendSnapshotsForDimensionAndSite snapshotsForDimensionAndSite)
    {
        var snapshotValues = new List<RecipeMultiblendSnapshotValue>();
        double? previousAmount = null;

        for (var snapshotIndex = 0; snapshotIndex < snapshotContexts.Count; snapshotIndex++)
        {
            var snapshotContext = snapshotContexts[snapshotIndex];
            // The price is read from the snapshot at the same position as its context.
            var amount = snapshotsForDimensionAndSite.Snapshots[snapshotIndex].RecipePricesByFormulaTypedId.GetValueForKey(formulaTypedId);
            var snapshotValue = new RecipeMultiblendSnapshotValue(snapshotContext.SnapshotTime, numberOfDecimals).SetVisualValue(amount, previousAmount);
            snapshotValues.Add(snapshotValue);
            previousAmount = amount;
        }

        return new RecipeMultiblendFormulaSnapshotConsolidatedCompositionRow
        {
            Description = BestmixToken.Field_Price.TokenTranslatedValue,
            DisplaySequence = -2,
            IsTopRow = true,
            SnapshotValues = snapshotValues,
            CustomColors = new List<string>(),
            ImageOverride = NorrorelImage.None.Name
        };
    }
}
