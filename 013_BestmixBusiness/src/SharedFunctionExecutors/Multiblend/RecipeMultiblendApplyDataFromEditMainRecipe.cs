/*
 * Applies an edited main recipe to the client-side multiblend shared state for the current
 * dimension. Execute normalizes the recipe, discards the material tree, ingredient cache and
 * visual amounts held for it, and removes references to the subrecipes and products it previously
 * included. It then merges in the new recipe data, fetches missing ingredient data, rebuilds the
 * material tree and resyncs the related data from that tree. After that it rebuilds the materials
 * cache and recalculates prices, drops and tries to unlock subrecipes that nothing includes any
 * more, and reinitializes the formula for optimization. Each step reads what the earlier ones
 * wrote, so their order matters.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Trackers;
using Bestmix.Optimization;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(RecipeMultiblendApplyDataFromEditMainRecipe))]
public class RecipeMultiblendApplyDataFromEditMainRecipe : BestmixSharedFunctionExecutor<Domain.DomainObjects.Multiblend.RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state reaches this method only as an in-memory pass-through object, so
        // execution has to happen in a client context.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(RecipeMultiblendApplyDataFromEditMainRecipe)} requires RecipeMultiblendSharedState");
        RecipeMultiblendSharedState sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;
        
        // The argument is deserialized from the JSON payload, and a null result is rejected on the
        // next line.
        RecipeMultiblendApplyDataFromEditMainRecipeArg applyDataArg = args.Json.FromJson<RecipeMultiblendApplyDataFromEditMainRecipeArg>();
        Ensure.That(applyDataArg != null, $"SharedFunction {nameof(RecipeMultiblendApplyDataFromEditMainRecipe)} requires RecipeMultiblendApplyDataFromEditMainRecipeArg");
        
        int recipeId = applyDataArg.EditedRecipe.Id;
        
        // The edited recipe is normalized before anything reads it, and the shared state is synced
        // before any dimension data is read.
        await PreProcess(applyDataArg.EditedRecipe);
        await sharedState.SyncDataForOptimization();
        
        int currentDimensionId = sharedState.CurrentDimensionId;
        var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
        // The mapped id may be null; it is passed on later to PostProcessMaterialTree.
        int? mappedDimensionId = dimensionHelper.GetMappedDimensionId(currentDimensionId);
        
        RecipeMultiblendDimensionData dimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);
        
        NorrorelTypedId formulaTypedId = NorrorelTypedId.Create(BestmixDomainType.Recipe, recipeId);
        // The formula data is looked up by the typed id (Recipe, recipeId), so it must already
        // exist in this dimension's formulas; its initialization phase is set to
        // WaitingToBeInitialized ahead of the reinitialization near the end.
        FormulaData formulaData = dimensionData.Formulas.GetValueForKey(formulaTypedId);
        formulaData.InitializationPhase.ClearDirty(FormulaInitializationPhase.WaitingToBeInitialized);
        
        
        // The removed tree is kept so the recipes it included can be listed below; the new tree is
        // added under the same key once it has been rebuilt.
        dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId
            .TryRemove(formulaTypedId, out MaterialTree previousTree);
        dimensionData.DimensionFormulaRelatedData.IngredientsCacheByMainFormulaTypedId
            .TryRemove(formulaTypedId, out var _);
        dimensionData.DimensionFormulaRelatedData.VisualAmountsMainByMainFormulaTypedId
            .Remove(formulaTypedId);
        
        // The edited recipe's own id is passed as the exception, so the cleanup of its former
        // subrecipes and products keeps any references that belong to this main recipe.
        int[] doNotRemoveReferencesToRecipeIds = [ recipeId ];
        
        // Only recipe-typed materials of the old tree are kept. For example, a tree holding
        // recipes 12 and 15 plus some ingredients yields [12, 15].
        List<int> previousIncludedRecipeIds =
            previousTree.GetMaterialTypedIds()
                .Where(typedId => typedId.IsRecipe())
                .Select(typedId => typedId.Id)
                .ToList();
        
        // Cleanup pointers / mapping for previously included subrecipes
        foreach (var includedRecipeId in previousIncludedRecipeIds)
        {
            FormulaDataMaterialTreeHelper.RemoveFormulaRelatedDataForIncludedRecipe(includedRecipeId, doNotRemoveReferencesToRecipeIds, sharedState.GlobalFormulaRelatedData, dimensionData.DimensionFormulaRelatedData, currentDimensionId);
        }
        
        // Related data for included products is cleaned up here, so MergeRecipesIntoSharedState
        // can re-fetch data for products that are newly added.
        FormulaDataMaterialTreeHelper.RemoveFormulaRelatedDataForIncludedProducts(doNotRemoveReferencesToRecipeIds, sharedState.GlobalFormulaRelatedData, dimensionData.DimensionFormulaRelatedData);
        
        // Merge new data into shared state
        await MergeRecipesIntoSharedState(applyDataArg.EditedRecipe, formulaData, sharedState, dimensionData);
        
        // Get data for missing Ingredients
        var missingIngredientIds = applyDataArg.EditedRecipe.MaterialConstraints
            .Where(x => x.IsIngredient)
            .Select(x => x.Id)
            .Where(id => !sharedState.GlobalFormulaRelatedData.MultiblendFormulaCache.IngredientsById.ContainsKey(id))
            .ToHashSet();
        // The ingredient ids that go to the fetch are those in the edited recipe's constraints
        // that are not yet in the global ingredient cache; when every ingredient is already
        // cached, the set is empty.
        var helper = new RecipeMultiblendDataHelper(BusinessServices, sharedState, currentDimensionId, dimensionData, Entity);
        await helper.GetIngredientDataForOptimize(missingIngredientIds);
        
        // Build tree / Sync data
        MaterialTree tree = FormulaDataMaterialTreeHelper.BuildTreeFromConstraints(formulaData, dimensionData.ActiveProductTypedIdByProductMasterId, dimensionData.Formulas, BusinessServices.Context.Permissions);
        // TryAdd can succeed here because the entry for this key was removed at the start.
        dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.TryAdd(formulaTypedId, tree);
        
        // This sync runs on the new tree, and so after the old subrecipe references have been
        // removed, which lets the current subrecipes register their links again.
        FormulaDataMaterialTreeHelper.SyncFormulaRelatedDataWithMainAndIncludedRecipes(tree, formulaData, dimensionData.Formulas, sharedState.GlobalFormulaRelatedData, dimensionData.DimensionFormulaRelatedData, currentDimensionId);
        
        // Post-processing takes the mapped dimension id and two application settings that decide
        // how main constraints and recipe versions are handled.
        FormulaDataMaterialTreeHelper.PostProcessMaterialTree(tree, formulaData, Entity, mappedDimensionId, dimensionData.ActiveProductTypedIdByProductMasterId, dimensionData.Formulas, dimensionData.DimensionFormulaRelatedData, ApplicationSettings.SaveMainConstraintsWithSubrecipe, ApplicationSettings.UseRecipeVersions);
        if (formulaData.HasIncludedMaster)
        {
            // This runs only when the formula includes a product master; the master is swapped for
            // its active product using this dimension's mapping.
            RecipeMultiblendDataHelper.ReplaceProductMastersWithTheirActiveProductForMainFormula(formulaData, dimensionData.ActiveProductTypedIdByProductMasterId, dimensionData.DimensionFormulaRelatedData, dimensionData.Formulas);
        }
        
        // Product-related data is synced after the master replacement, so it reflects the active
        // products.
        FormulaDataMaterialTreeHelper.SyncFormulaRelatedDataWithIncludedProducts(tree, formulaData, sharedState.GlobalFormulaRelatedData, dimensionData.DimensionFormulaRelatedData);
        
        // Rebuild Materials Cache
        var materialsHelper = new RecipeMultiblendMaterialsHelper(BusinessServices, sharedState, Entity);
        // The materials cache is rebuilt only after the tree and related data are synced, because
        // it is derived from them.
        await materialsHelper.RebuildMaterialsCacheAndSyncGlobalConstraints(sharedState, currentDimensionId, dimensionHelper);
        
        // Update price
        if (sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.TakeFutureDimensionsIntoAccount)
        {
            // When the cache takes future dimensions into account, prices are recalculated across
            // the current and future dimensions, not just the current one.
            await MergeMaterialsFromFutureAndUpdatePrices(sharedState);
        }
        else
        {
            // With no next-dimension price cache, the helper prices only this dimension; a null
            // list of formula ids is passed for formulaTypedIds.
            var calculatePricesHelper = new RecipeMultiblendCalculatePricesHelper(
                BusinessServices, sharedState,
                dimensionData, Entity, pricesBySiteAndPriceListIdForNextDimension: null);
            await calculatePricesHelper.UpdatePriceData(formulaTypedIds: null);
        }
        
        // Unlock recipes
        var previousIncludedRecipeTypedIds = previousIncludedRecipeIds
            .Where(includedRecipeId => !dimensionData.DimensionFormulaRelatedData.MainRecipeIdsForIncludedRecipeId.ContainsKey(includedRecipeId))
            .Select(includedRecipeId => NorrorelTypedId.Create(BestmixDomainType.Recipe, includedRecipeId))
            .Where(includedRecipeTypedId => !dimensionData.Formulas.GetValueForKey(includedRecipeTypedId).Model.IsMainRecipe)
            .ToList();
        
        // The subrecipes kept in this list are those that no main recipe still includes and that
        // are not main recipes themselves. For example, if 12 and 15 were included before and 12
        // is still used by another main recipe, only 15 is removed from the formulas and offered
        // for unlocking.
        if (previousIncludedRecipeTypedIds.Any())
        {
            foreach (var includedRecipeTypedId in previousIncludedRecipeTypedIds)
            {
                dimensionData.Formulas.TryRemove(includedRecipeTypedId, out var _);
            }
            await RecipeMultiblendDataHelper.TryToUnlockRecipes(
                previousIncludedRecipeTypedIds, sharedState.MultiblendLockMode,
                dimensionData, sharedState, BusinessServices);
        }
        
        // Only a valid main formula is reinitialized: its model first, then its consumption
        // against this dimension's forecast and constraints.
        if (formulaData.IsValidMainFormula)
        {
            var uninitializedRecipes = new List<FormulaData>() { formulaData };
            
            var formulaDataHelper = new FormulaDataHelper(BusinessServices, null);
            await formulaDataHelper.InitializeRecipeModelsForOptimization(
                Entity, uninitializedRecipes, dimensionData.Formulas,
                sharedState.GlobalFormulaRelatedData, dimensionData.DimensionFormulaRelatedData);
            
            await formulaDataHelper.InitializeRecipeModelsConsumption(
                Entity, currentDimensionId, uninitializedRecipes,
                dimensionData.ForecastList, dimensionData.Formulas,
                sharedState.GlobalFormulaRelatedData, dimensionData.DimensionFormulaRelatedData,
                sharedState.ExternalConstraintsById, sharedState.INutrientsById);
        }
        
        // In a multi-dimension multiblend, constraints may need syncing across dimensions after
        // the edit.
        if (Entity.IsMultiDimension)
        {
            await RecipeMultiblendDataHelper.SyncConstraintsIfNeededAfterEditRecipe(
                BusinessServices, sharedState, formulaData);
        }
        
        return FunctionResponse.Ok();
    }

    /// <summary>
    /// Amounts are calculated before the other conversions run on the recipe. After that, clones
    /// are changed to base, amounts are converted, subrecipes are replaced by concentrates and
    /// active products are replaced by product masters, all in place on the edited recipe.
    /// </summary>
    private async Task PreProcess(Bestmix.Domain.DomainObjects.Formulas.Recipe editedRecipe)
    {
        var autoRecipeCorrectionHelper = new FormulaHelper(BusinessServices);
        var calculateAmounts = new FormulaCalculateCompositionAmountsHelper(BusinessServices, autoRecipeCorrectionHelper);
        await calculateAmounts.CalculateAmounts(editedRecipe);
        CreateRelatedFormulasHelper.Create(BusinessServices).ChangeAllClonesToBase(editedRecipe, editedRecipe, true);
        SharedFormulaHelper.ConvertAmount2AmountRecipe(editedRecipe);
        SharedFormulaHelper.ReplaceSubRecipeWithConcentrate(editedRecipe);
        SharedFormulaHelper.ReplaceActiveProductsWithProductMasters(editedRecipe, editedRecipe);
    }

    /// <summary>
    /// Product ids are captured before the merge so the new ones can be found by difference. For
    /// example, old [3, 7] and edited [3, 7, 9] fetch data only for 9. Subrecipes with CloneFromId
    /// 0 then get their editable constraints merged into their existing formula data, which must
    /// already be present in the dimension.
    /// </summary>
    private async Task MergeRecipesIntoSharedState(Recipe mainRecipe, FormulaData formulaData, RecipeMultiblendSharedState sharedState, RecipeMultiblendDimensionData dimensionData)
    {
        List<int> previousProductIds =
            formulaData.MaterialConstraints
                .Where(x => x.IsProduct)
                .Select(x=> x.Id)
                .ToList();
        
        FormulaDataHelper.MergeRecipeIntoFormulaData(mainRecipe, formulaData, dimensionData);
        
        List<int> newIncludedProductIds = mainRecipe.MaterialConstraints
            .Where(x => x.IsProduct)
            .Select(x => x.Id)
            .ToList()
            .Except(previousProductIds)
            .ToList();
        
        if (newIncludedProductIds.Any())
        {
            var mergeHelper = new RecipeMultiblendDataHelper(
                new BestmixSharedBusinessServices(BusinessServices),
                sharedState,
                sharedState.CurrentDimensionId,
                dimensionData,
                Entity);
            await mergeHelper.GetBatchProcessingProductDataForOptimize(newIncludedProductIds);
        }
        
        foreach (var sub in mainRecipe.IncludedSubRecipes.Where(sub => sub.CloneFromId == 0))
        {
            FormulaData subFormulaData = dimensionData.Formulas.GetValueForKey(sub.GetTypedId());
            FormulaDataHelper.MergeEditableRecipeConstraintsIntoFormulaData(sub, subFormulaData);
        }
    }

    /// <summary>
    /// Without a mapped dimension, only the current dimension is priced. Otherwise dimensions run
    /// from the latest back to the current one, and each gets the price cache of the next later
    /// dimension, which was updated in the step before. For example, with [4, 5, 6], dimension 6 is
    /// priced with no future cache, 5 with 6's cache and 4 with 5's.
    /// </summary>
    private async Task MergeMaterialsFromFutureAndUpdatePrices(RecipeMultiblendSharedState sharedState)
    {
        int currentDimensionId = sharedState.CurrentDimensionId;
            var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
            int? mappedDimensionId = dimensionHelper.GetMappedDimensionId(currentDimensionId);
            
            List<int> dimensionIds;
            if (mappedDimensionId.HasValue)
            {
                dimensionIds = dimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId);
            }
            else
            {
                dimensionIds = new List<int>() { currentDimensionId };
            }
            
            // starting the calculation from the latest dimension
            for (var i = dimensionIds.Count - 1; i >= 0; i--)
            {
                int dimensionId = dimensionIds[i];
                
                RecipeMultiblendDimensionData dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);
                
                ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>>? priceCacheFromFuture = null;
                if (i < dimensionIds.Count - 1)
                {
                    var futureDimensionId = dimensionIds[i + 1];
                    var futureDimensionData = await sharedState.Dimensions.GetDimensionData(futureDimensionId);
                    priceCacheFromFuture = futureDimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId;
                }
                
                var calculatePricesHelper = new RecipeMultiblendCalculatePricesHelper(
                    BusinessServices, sharedState,
                    dimensionData, Entity, pricesBySiteAndPriceListIdForNextDimension: priceCacheFromFuture);
                await calculatePricesHelper.UpdatePriceData(formulaTypedIds: null);
            }
    }
}
