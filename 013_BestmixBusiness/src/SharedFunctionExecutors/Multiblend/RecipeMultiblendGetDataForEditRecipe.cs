/*
 * Collects the data needed to edit one recipe of a multiblend from client-side shared state, sends
 * it to the RecipeMultiblendGetDataForEditRecipe API function, and then enriches the returned
 * recipe locally. Execute checks the pass-through state and ids, syncs the shared state, and reads
 * the current dimension's data, the recipe's formula data and the main recipe's material tree. It
 * then builds previous-solution composition rows and packs the selected recipe and the other
 * included recipes into the API argument. After the call it marks active products, copies cached
 * prices, sets swing constraints for the main recipe and sets a forecast value. Previous-solution
 * rows are rescaled relative to the edited recipe and stored once per parent/material pair.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Deviations;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.PreviousSolution;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.SharedFunctions;

// ReSharper disable once CheckNamespace
namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(SharedFunction.RecipeMultiblendGetDataForEditRecipe), false)]
public sealed class RecipeMultiblendGetDataForEditRecipe : BestmixSharedFunctionExecutor<Domain.DomainObjects.Multiblend.RecipeMultiblend>
{
    /// <summary>
    /// When the dimension's forecast list has this id, Execute leaves RecipeMultiblendForecastValue
    /// as returned by the API instead of looking it up.
    /// </summary>
    private const int ActualPricesForecastListId = -3;

    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(base.BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendGetDataForEditRecipe requires RecipeMultiblendSharedState");
        // This is a direct cast, so a PassThroughObject of another type throws
        // InvalidCastException rather than failing the Ensure above.
        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

        Ensure.NotNull(args.TypedId, "SharedFunction RecipeMultiblendGetDataForEditRecipe requires main recipe typedId to edit");
        var mainRecipeTypedId = args.TypedId;

        Ensure.NotNull(args.Int, "SharedFunction RecipeMultiblendGetDataForEditRecipe requires recipe id to edit");
        var recipeId = args.Int.Value;
        var recipeTypedId = NorrorelTypedId.Create(BestmixDomainType.Recipe, recipeId);

        // A null Bool counts as false, so previous-solution rows are only built when the caller
        // passes true explicitly.
        var includePreviousSolution = args.Bool == true;

        // Runs before any dimension lookup below, so every read in this method comes after the
        // sync has completed.
        await sharedState.SyncDataForOptimization();

        var currentDimensionId = sharedState.CurrentDimensionId;
        var dimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);
        var formulaData = await sharedState.Dimensions.GetFormulaByTypedId(Entity, currentDimensionId, recipeTypedId);
        // The tree is keyed by the main recipe, so when a sub-recipe is edited its nodes are found
        // inside the main recipe's tree.
        var materialTree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainRecipeTypedId);

        // First() throws if the recipe has no node in the tree; if the recipe is included several
        // times, only its first node is used.
        var mainRecipeNodeId = materialTree.GetNodeIdsForTypedId(recipeTypedId).First();
        // The same node set drives both the previous-solution rows and the active-product marking
        // after the API call.
        var selectedRecipeTreeNodes = materialTree.GetTreeNodesForInclude(mainRecipeNodeId);

        var previousSolutionCompositionValues = await GetPreviousSolutionCompositionValues(
            includePreviousSolution,
            mainRecipeTypedId,
            recipeTypedId,
            currentDimensionId,
            formulaData.SiteId,
            materialTree,
            selectedRecipeTreeNodes,
            sharedState);

        // RecipeMultiblendGetDataForEditRecipe sends OTHER included recipes (not the selected recipe) as FormulaData (matching Product edit)
        var childRecipeIds = materialTree.GetMaterialTypedIdsForInclude(recipeTypedId)
            .Where(typedId => typedId.IsRecipe())
            .ToList();
        // Fixed and manual recipes are dropped, and the rest are sent without swing deviations or
        // parameter values (both null).
        var otherRecipeFormulaData = childRecipeIds
            .Select(typedId => dimensionData.Formulas.GetValueForKey(typedId))
            .Where(recipe => !recipe.IsFixed && !recipe.IsManual)
            .Select(recipe => new RecipeMultiblendMergeFormulaDataIntoRecipeArg(
                recipe,
                null,
                null))
            .ToList();

        // SwingDeviations is initialized server-side if null, so may be passed as null.
        var selectedSwingDeviations = dimensionData.DimensionFormulaRelatedData.SwingDeviationsByRecipeId.GetOrAdd(
            formulaData.Id,
            _ => new SwingDeviations());

        // Only send ParameterValues from client recipe if they have been changed (otherwise use recipe DB values)
        var selectedParameterValues = sharedState.ChangeManagement.RecipeChanges.IsDirty(
                formulaData.RecipeId,
                FormulaChanges.FormulaValues)
            ? formulaData.ParameterValues
            : null;

        // Only the selected recipe carries swing deviations, and it carries parameter values only
        // when its formula values are marked dirty.
        var selectedRecipeFormulaData = new RecipeMultiblendMergeFormulaDataIntoRecipeArg(
            formulaData,
            selectedSwingDeviations,
            selectedParameterValues);

        // The analysis lookup chain yields null if the dimension, site or recipe is missing. Batch
        // weight is sent only when its source is Multiblend and is null otherwise.
        var functionArgs = new RecipeMultiblendGetDataForEditRecipeArg(
            selectedRecipeFormulaData,
            otherRecipeFormulaData,
            previousSolutionCompositionValues,
            sharedState.PreviousSolutionData.PreviousSolutionFormulaAnalysis
                .AnalysisValuesByFormulaTypedIdBySiteIdByDimensionId
                .GetValueForKey(currentDimensionId)
                ?.GetValueForKey(formulaData.SiteId)
                ?.GetValueForKey(recipeTypedId),
            dimensionData.IngredientPricelistId,
            Entity.BatchWeightSourceName == BestmixBatchWeightSource.Multiblend.Name ? Entity.BatchWeight : null,
            Entity.ApplySwingConstraintsSettingName);

        var functionResult = await base.ExecuteFunction(ApiFunction.RecipeMultiblendGetDataForEditRecipe, functionArgs);

        // The JSON payload is deserialized here, and the helpers below then mutate this object in
        // place before it is returned.
        var result = functionResult.Result.Json.FromJson<RecipeMultiblendGetDataForEditRecipeResult>();

        // Both helpers need the deserialized result, so they must run after the API call.
        ApplyActiveProductIcons(result, materialTree, selectedRecipeTreeNodes);
        ApplyProjectPrices(result.InitializedRecipe, dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId);

        // If main recipe, merge SwingConstraints onto initialized recipe
        if (recipeId == mainRecipeTypedId.Id)
        {
            // Only the main recipe gets the client-side swing constraints, which replace whatever
            // the API returned.
            result.InitializedRecipe.SwingConstraints = formulaData.SwingConstraints;
        }

        // A null forecast list also passes this check; the null-conditional chain then sets the
        // forecast value to null.
        if (dimensionData.ForecastList?.Id != ActualPricesForecastListId)
        {
            result.RecipeMultiblendForecastValue = dimensionData.ForecastList?.ForecastValues
                .Find(result.InitializedRecipe.GetMappedDomainType().Name, result.InitializedRecipe.Id)?.Value;
        }

        return FunctionResponse.Ok(result);
    }

    private static void ApplyActiveProductIcons(
        RecipeMultiblendGetDataForEditRecipeResult result,
        MaterialTree materialTree,
        IEnumerable<NorrorelTreeNode> selectedRecipeTreeNodes)
    {
        // Products are picked by the tree's original typed id, while the constraint lookup below
        // uses the non-original typed id of the same node.
        var productTreeNodes = selectedRecipeTreeNodes
            .Where(x => materialTree.GetTypedIdForNodeId(x.NodeId, original: true).IsProductMaster());

        foreach (var productTreeNode in productTreeNodes)
        {
            // The parent can be null when no included sub-recipe matches; that product is then
            // skipped.
            var parentRecipe = GetParentRecipe(materialTree, productTreeNode, result);

            var productTypedId = materialTree.GetTypedIdForNodeId(productTreeNode.NodeId, original: false);
            var materialConstraint = parentRecipe?.MaterialConstraints.Find(productTypedId);
            if (materialConstraint is not null)
            {
                materialConstraint.IsActiveProduct = true;
            }
        }
    }

    /// <summary>
    /// Overwrites the visual price fields of each price row with cached values and leaves rows that
    /// have no cache entry unchanged.
    /// </summary>
    private static void ApplyProjectPrices(Recipe initializedRecipe, ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>> pricesCacheBySiteAndPriceListId)
    {
        // A null pricelist id is looked up as key 0.
        var ingredientPricelistId = initializedRecipe.IngredientPricelistId ?? 0;
        initializedRecipe.Prices.ForEach(x =>
        {
            // Three-level lookup: site, then pricelist, then material; a miss at any level gives
            // null.
            var materialPrice = pricesCacheBySiteAndPriceListId
                .GetValueForKey(x.SiteId)
                ?.GetValueForKey(ingredientPricelistId)
                ?.GetValueForKey(x.MaterialTypedId);
            if (materialPrice is not null)
            {
                x.VisualPriceOnProduct = materialPrice.VisualPriceOnProduct;
                x.VisualPrice = materialPrice.VisualPrice;
                x.IngredientPriceSiteId = materialPrice.IngredientPriceSiteId;
                x.IngredientPriceCustomerId = materialPrice.IngredientPriceCustomerId;
            }
        });
    }

    private static Recipe? GetParentRecipe(MaterialTree materialTree, NorrorelTreeNode node, RecipeMultiblendGetDataForEditRecipeResult result)
    {
        Recipe? parentRecipe = null;

        // Parent node Id = 0. This is the main recipe (because it does not have a parent)
        if (node.ParentNodeId == 0)
        {
            parentRecipe = result.InitializedRecipe;
        }
        else
        {
            var parentTypedId = materialTree.GetTypedIdForNodeId(node.ParentNodeId, original: false);
            // Parents are matched by typed id, so with duplicated sub-recipes the first included
            // one receives the flag.
            parentRecipe = result.InitializedRecipe.IncludedSubRecipes.FirstOrDefault(formula => formula.GetTypedId() == parentTypedId);
        }

        return parentRecipe;
    }

    /// <summary>
    /// Returns one composition row per (parent recipe, material) pair below the edited recipe, or
    /// null when previous-solution data is not requested or not stored.
    /// </summary>
    private async Task<List<MultiblendRecipeEditPreviousSolutionFormulaComposition>?> GetPreviousSolutionCompositionValues(
        bool includePreviousSolution,
        NorrorelTypedId mainRecipeTypedId,
        NorrorelTypedId recipeTypedId,
        int currentDimensionId,
        int formulaSiteId,
        MaterialTree materialTree,
        IEnumerable<NorrorelTreeNode> selectedRecipeTreeNodes,
        RecipeMultiblendSharedState sharedState)
    {
        // Stored values are keyed by the main recipe and then by tree node id, so lookups for
        // sub-recipes go through node ids of the main tree.
        var previousSolutionCompositionValues = sharedState.PreviousSolutionData.PreviousSolutionFormulaComposition
            .FormulaCompositionValuesByFormulaTypedIdBySiteIdByDimensionId
            .GetValueForKey(currentDimensionId)
            ?.GetValueForKey(formulaSiteId)
            ?.GetValueForKey(mainRecipeTypedId);
        if (!includePreviousSolution || previousSolutionCompositionValues is null)
        {
            return null;
        }

        var previousSolutionValues = new Dictionary<
            (NorrorelTypedId ParentFormulaTypedId, NorrorelTypedId MaterialTypedId),
            MultiblendRecipeEditPreviousSolutionFormulaComposition>();

        // Multiplier applied to every absolute amount. It is obtained by converting 0.01 from the
        // unit system to base units.
        var convertQuantity = (await UnitConverterFactory.BuildUnitCompositionConverter(base.BusinessServices))
            .ConvertValueFromUnitSystemToBase(0.01);
        // Percentages are divided by this value: the visual batch weight when the display type is
        // OnBatchWeight, otherwise 100, so 25 becomes 0.25.
        var convertPercent = new WorkingDataSet(Context).CompositionDisplayTypeName
            == BestmixCompositionDisplayType.OnBatchWeight.Name
            ? Entity.VisualBatchWeight
            : 100d;

        // Stays 1 for the main recipe. For a sub-recipe, rows are scaled by the reciprocal of its
        // own converted absolute amount. Example: an amount of 4 gives 0.25, so a child at 2
        // becomes 0.5.
        var rowToRowConversionFactor = 1d;
        if (recipeTypedId != mainRecipeTypedId)
        {
            // Uses the same first node that Execute used to select the tree nodes.
            var nodeId = materialTree.GetNodeIdsForTypedId(recipeTypedId).First();
            if (previousSolutionCompositionValues.CompositionValuesByNodeId.TryGetValue(nodeId, out var recipeValue))
            {
                // A null amount makes the product null and falls back to 1. An amount of zero
                // gives a zero product and also keeps the factor at 1.
                var visualQuantityOnBatchAbs = recipeValue.VisualAmountAbsoluteMain * convertQuantity ?? 1d;
                rowToRowConversionFactor = visualQuantityOnBatchAbs == 0d ? 1d : 1d / visualQuantityOnBatchAbs;
            }
        }

        foreach (var selectedRecipeTreeNode in selectedRecipeTreeNodes)
        {
            var parentNodeId = selectedRecipeTreeNode.ParentNodeId;
            var parentFormulaTypedId = materialTree.GetTypedIdForNodeId(parentNodeId, original: false);
            var materialTypedId = materialTree.GetTypedIdForNodeId(selectedRecipeTreeNode.NodeId, original: false);
            // Nodes without stored values produce no row.
            if (!previousSolutionCompositionValues.CompositionValuesByNodeId.TryGetValue(selectedRecipeTreeNode.NodeId, out var selectedNodeValue))
            {
                continue;
            }

            // Direct children of the edited recipe get absolute and percentage values, while
            // deeper nodes get only a fraction of their own parent.
            switch (parentFormulaTypedId == recipeTypedId)
            {
                case true:
                    // Nullable arithmetic: a null stored amount or percentage gives a null result
                    // rather than an exception.
                    var visualQuantityOnBatchAbsRow = selectedNodeValue.VisualAmountAbsoluteMain * convertQuantity * rowToRowConversionFactor;
                    var visualQuantityOnBatchPct = selectedNodeValue.VisualAmountPercentageMain / convertPercent * rowToRowConversionFactor;
                    var selectedComposition = new MultiblendRecipeEditPreviousSolutionFormulaComposition(
                        parentFormulaTypedId: parentFormulaTypedId,
                        materialTypedId: materialTypedId,
                        amountAbsoluteMain: visualQuantityOnBatchAbsRow,
                        amountPercentage: visualQuantityOnBatchPct);

                    StorePreviousSolutionCompositionValue(
                        selectedComposition,
                        previousSolutionValues);
                    break;
                case false:
                    // NOTE: Previous solution values are stored per parent recipe. We only derive values for grandchildren when the parent recipe node value exists.
                    if (!previousSolutionCompositionValues.CompositionValuesByNodeId.TryGetValue(parentNodeId, out var parentRecipeValue))
                    {
                        continue;
                    }

                    // NOTE: Mixing formulas can have duplicated nodes (same mix recipe included multiple times). We convert per-node using that specific node's amounts,
                    // otherwise the reconstructed previous solution ends up with the wrong totals and normalization can fail.
                    var visualAmountPercentage = parentRecipeValue.VisualAmountAbsoluteMain.EqualsWithinTolerance(0d)
                        ? 0d
                        : selectedNodeValue.VisualAmountAbsoluteMain / parentRecipeValue.VisualAmountAbsoluteMain;

                    // Example: a parent node at 200 with a child at 50 gives 0.25. A parent at
                    // zero gives 0, and no absolute amount is sent for deeper nodes.
                    var grandChildComposition = new MultiblendRecipeEditPreviousSolutionFormulaComposition(
                        parentFormulaTypedId: parentFormulaTypedId,
                        materialTypedId: materialTypedId,
                        amountAbsoluteMain: null,
                        amountPercentage: visualAmountPercentage);

                    StorePreviousSolutionCompositionValue(
                        grandChildComposition,
                        previousSolutionValues);
                    break;
            }
        }

        // Duplicates have already been merged, so each key yields exactly one row.
        return previousSolutionValues.Values.ToList();
    }

    /// <summary>
    /// Adds a row, or updates the percentage of an existing row with the same parent and material.
    /// Values are never summed.
    /// </summary>
    private void StorePreviousSolutionCompositionValue(
        MultiblendRecipeEditPreviousSolutionFormulaComposition previousSolutionValue,
        Dictionary<
            (NorrorelTypedId ParentFormulaTypedId, NorrorelTypedId MaterialTypedId),
            MultiblendRecipeEditPreviousSolutionFormulaComposition
        > previousSolutionValuesByParentTypedIdMaterialTypedId)
    {
        var key = (previousSolutionValue.ParentFormulaTypedId, previousSolutionValue.MaterialTypedId);

        // The first row for a key is stored as the object itself, so a later update changes that
        // instance.
        if (!previousSolutionValuesByParentTypedIdMaterialTypedId.TryGetValue(key, out var existing))
        {
            previousSolutionValuesByParentTypedIdMaterialTypedId[key] = previousSolutionValue;
            return;
        }

        var existingPercentage = existing.AmountPercentage;
        var newPercentage = previousSolutionValue.AmountPercentage;

        // NOTE: In mixing formulas, the same material may appear multiple times (multiple nodes),
        // and the same recipe can be included multiple times. If we blindly overwrite, we can store zeros
        // and then normalization fails with "total equals zero".
        // Only overwrite an existing zero when the incoming value is non-zero.
        if (existingPercentage.EqualsWithinTolerance(0d) && newPercentage is not null && newPercentage.Value.GreaterThanWithinTolerance(0d))
        {
            // Only the percentage changes; the existing row keeps its absolute amount. Example: 0
            // followed by 0.3 is stored as 0.3, while 0.2 followed by 0.3 stays 0.2.
            existing.AmountPercentage = newPercentage;
            return;
        }

        // Otherwise keep the first (deterministic) value.
    }
}
