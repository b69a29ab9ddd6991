/*
 * Removes the requested recipes from one dimension of the multiblend entity and from the
 * client-side shared state that mirrors it. Execute first edits the entity's formulas and user-set
 * optimization types and syncs the shared state. It then works out which removed recipes, and
 * which of their active products, still appear inside the material trees of formulas that remain;
 * those are kept as included materials rather than deleted. After that it clears per-formula
 * caches, dirty flags and related data, drops the remaining entries from the dimension's formula
 * map, and tries to unlock the dropped formulas. Finally it rebuilds the materials cache.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction("RecipeMultiblendRemoveRecipes")]
public class RecipeMultiblendRemoveRecipes :
    BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure
            .That(BusinessServices.Context is INorrorelClientContext,
                "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");

        Ensure.NotNull(args.PassThroughObject,
            $"SharedFunction {nameof(RecipeMultiblendRemoveRecipes)} requires {nameof(RecipeMultiblendSharedState)}");

        // The JSON argument carries the recipe ids and the dimension id; a null result stops
        // execution at the next check.
        var recipeMultiblendRemoveRecipesArg = args.Json.FromJson<RecipeMultiblendRemoveRecipesArg>();

        Ensure.NotNull(recipeMultiblendRemoveRecipesArg,
            $"SharedFunction {nameof(RecipeMultiblendRemoveRecipes)} requires {nameof(RecipeMultiblendRemoveRecipesArg)}");

        // A HashSet removes duplicate ids and makes the many Contains lookups below cheap.
        var mainRecipeIdsToRemove = recipeMultiblendRemoveRecipesArg.RecipeIds.ToHashSet();
        var dimensionId = recipeMultiblendRemoveRecipesArg.DimensionId;

        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

        var dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);
        var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
        // Entity-side collections are filtered by the mapped dimension id, while shared-state
        // lookups and helpers below use the raw dimensionId.
        var mappedDimensionId = dimensionHelper.GetMappedDimensionId(dimensionId);

        // The matches are materialized before RemoveRange changes Entity.Formulas.
        var projectFormulasToRemove = dimensionHelper.GetProjectFormulas(mappedDimensionId)
            .Where(x => mainRecipeIdsToRemove.Contains(x.Id))
            .ToList();
        Entity.Formulas.RemoveRange(projectFormulasToRemove);
        Entity.UserSetOptimizationTypes.RemoveAll(x => x.DimensionId == mappedDimensionId && mainRecipeIdsToRemove.Contains(x.Id));

        await sharedState.SyncDataForOptimization();

        var mainRecipeTypedIdsToRemove = mainRecipeIdsToRemove
            .Select(recipeId => NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, recipeId))
            .ToHashSet();

        // Only recipes that have an entry in ActiveProductTypedIdByRecipeId contribute a product
        // id; the others add nothing.
        var mainProductTypedIdsToRemove = mainRecipeIdsToRemove
            .Where(recipeId => dimensionData.ActiveProductTypedIdByRecipeId.ContainsKey(recipeId))
            .Select(recipeId => dimensionData.ActiveProductTypedIdByRecipeId[recipeId])
            .ToHashSet();

        var validIncludedRecipeTypedIdsToRemove = ValidateIncludedRecipesForRemoval(
            mainRecipeTypedIdsToRemove,
            dimensionData.Formulas,
            dimensionData.DimensionFormulaRelatedData!.MaterialTreeByMainFormulaTypedId);
        var validIncludedProductTypedIdsToRemove = ValidateIncludedProductsForRemoval(
            mainProductTypedIdsToRemove,
            mainRecipeTypedIdsToRemove,
            dimensionData.Formulas,
            dimensionData.DimensionFormulaRelatedData!.MaterialTreeByMainFormulaTypedId);

        // Cached tree, ingredient and visual-amount data is removed for every requested recipe and
        // its product, including ones kept as included materials, because none of them is a main
        // formula any more.
        foreach (var typedIdToRemove in mainRecipeTypedIdsToRemove.Concat(mainProductTypedIdsToRemove))
        {
            dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.TryRemove(typedIdToRemove, out _);
            // The ingredients cache may be null, so it is only touched when present.
            dimensionData.DimensionFormulaRelatedData.IngredientsCacheByMainFormulaTypedId?.TryRemove(typedIdToRemove, out _);
            dimensionData.DimensionFormulaRelatedData.VisualAmountsMainByMainFormulaTypedId.Remove(typedIdToRemove);
        }

        foreach (var mainRecipeIdToRemove in mainRecipeIdsToRemove)
        {
            // This leaves no pending change flag in these four categories for any removed recipe.
            sharedState.ChangeManagement.RecipeChanges.ClearDirty(mainRecipeIdToRemove, FormulaChanges.Constraints);
            sharedState.ChangeManagement.RecipeChanges.ClearDirty(mainRecipeIdToRemove, FormulaChanges.Ingredients);
            sharedState.ChangeManagement.RecipeChanges.ClearDirty(mainRecipeIdToRemove, FormulaChanges.Nutrients);
            sharedState.ChangeManagement.RecipeChanges.ClearDirty(mainRecipeIdToRemove, FormulaChanges.VisualExpressions);
        }
        
        var validatedIncludedRecipeTypedIdsToRemove = new List<NorrorelTypedId>();
        // For each included recipe, the helper returns true when it removed that recipe's related
        // data. Only a recipe whose model is not a main recipe is queued for removal from
        // Formulas, so a recipe still used as a main formula elsewhere stays.
        foreach (var includedRecipeId in dimensionData.DimensionFormulaRelatedData.MainRecipeIdsForIncludedRecipeId.Keys)
            if (FormulaDataMaterialTreeHelper.RemoveFormulaRelatedDataForIncludedRecipe(
                includedRecipeId: includedRecipeId,
                mainRecipeIdsToRemove: mainRecipeIdsToRemove,
                globalFormulaRelatedData: sharedState.GlobalFormulaRelatedData,
                dimensionFormulaRelatedData: dimensionData.DimensionFormulaRelatedData,
                dimensionId: dimensionId))
            {
                var includedRecipeTypedId = NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, includedRecipeId);
                var isMainRecipe = dimensionData.Formulas.GetValueForKey(includedRecipeTypedId).Model.IsMainRecipe;
                if (isMainRecipe is false)
                    validatedIncludedRecipeTypedIdsToRemove.Add(includedRecipeTypedId);
            }

        FormulaDataMaterialTreeHelper.RemoveFormulaRelatedDataForIncludedProducts(
            mainRecipeIdsToRemove: mainRecipeIdsToRemove,
            globalFormulaRelatedData: sharedState.GlobalFormulaRelatedData,
            dimensionFormulaRelatedData: dimensionData.DimensionFormulaRelatedData);

        // Union keeps each typed id once when a recipe appears in both lists.
        var formulaDataTypedIdsToRemove = validIncludedRecipeTypedIdsToRemove
            .Union(validatedIncludedRecipeTypedIdsToRemove)
            .ToList();

        // TryRemove is used so ids that are already absent are skipped without error.
        foreach (var typedIdToRemove in formulaDataTypedIdsToRemove.Concat(validIncludedProductTypedIdsToRemove))
            dimensionData.Formulas.TryRemove(typedIdToRemove, out _);
        
        // Global related data is dropped only for requested recipes that were not found inside a
        // remaining tree.
        if (validIncludedRecipeTypedIdsToRemove.Any())
            FormulaDataMaterialTreeHelper.RemoveFormulaRelatedDataForMainRecipes(
                validIncludedRecipeTypedIdsToRemove.Select(x => x.Id),
                sharedState.GlobalFormulaRelatedData,
                dimensionId);

        // Unlocking covers the dropped recipe ids only; product ids are not passed.
        if (formulaDataTypedIdsToRemove.Any())
            await RecipeMultiblendDataHelper.TryToUnlockRecipes(
                formulaDataTypedIdsToRemove,
                sharedState.MultiblendLockMode,
                dimensionData,
                sharedState,
                BusinessServices);

        var helper = new RecipeMultiblendMaterialsHelper(BusinessServices, sharedState, Entity);
        // This runs last so the materials cache and global constraints are rebuilt from the
        // already pruned state.
        await helper.RebuildMaterialsCacheAndSyncGlobalConstraints(sharedState, dimensionId, dimensionHelper);

        return FunctionResponse.Ok();
    }

    /// <summary>
    /// Returns the requested recipes that no remaining recipe tree contains. Recipes found in such
    /// a tree are marked as not main. Example: removing {A, B} while C's tree contains B gives [A],
    /// and B stays as an included recipe of C.
    /// </summary>
    private List<NorrorelTypedId> ValidateIncludedRecipesForRemoval(
        HashSet<NorrorelTypedId> recipeTypedIds,
        ConcurrentDictionary<NorrorelTypedId, FormulaData> formulas,
        ConcurrentDictionary<NorrorelTypedId, MaterialTree> materialTreeByMainFormulaTypedId)
    {
        // All to-be-removed recipes found inside the remaining recipe trees.
        var allRecipeTypedIdsInToBeRemovedTrees = materialTreeByMainFormulaTypedId
            .Where(kv => kv.Key.IsRecipe() && recipeTypedIds.Contains(kv.Key) is false)
            .Select(kv => kv.Value)
            .SelectMany(tree => tree.GetMaterialTypedIds())
            .Where(recipeTypedIds.Contains)
            .ToList();
        
        // Mark the recipes as not main recipes
        foreach (var recipeTypedId in allRecipeTypedIdsInToBeRemovedTrees)
        {
            // The demotion changes the shared FormulaData model in place, so later readers see it.
            formulas.GetValueForKey(recipeTypedId).Model.IsMainRecipe = false;
        }
        
        // Remove all recipes found in the remaining recipe trees from the initial list,
        // as these recipes should be kept as included recipes.
        if (!allRecipeTypedIdsInToBeRemovedTrees.Any())
            return recipeTypedIds.ToList();
        
        return recipeTypedIds.Except(allRecipeTypedIdsInToBeRemovedTrees)
            .ToList();
    }
    
    /// <summary>
    /// Same as the recipe check, but for products. Any remaining tree that is keyed neither by a
    /// removed product nor by a removed recipe counts, and retained products are detached from
    /// their recipe.
    /// </summary>
    private List<NorrorelTypedId> ValidateIncludedProductsForRemoval(
        HashSet<NorrorelTypedId> productTypedIds,
        HashSet<NorrorelTypedId> recipeTypedIds,
        ConcurrentDictionary<NorrorelTypedId, FormulaData> formulas,
        ConcurrentDictionary<NorrorelTypedId, MaterialTree> materialTreeByMainFormulaTypedId)
    {
        // All to-be-removed products found inside the remaining material trees.
        var materialTypedIdsInToBeRemovedTrees = materialTreeByMainFormulaTypedId
            .Where(kv => productTypedIds.Contains(kv.Key) is false && recipeTypedIds.Contains(kv.Key) is false)
            .Select(kv => kv.Value)
            .SelectMany(tree => tree.GetMaterialTypedIds())
            .Where(productTypedIds.Contains)
            .ToList();
        
        // Mark the items as not belonging to any active recipe anymore
        foreach (var productTypedId in materialTypedIdsInToBeRemovedTrees)
        {
             // -1 marks the product as no longer tied to an active recipe.
             formulas.GetValueForKey(productTypedId).Model.RecipeId = -1;
        }
        
        // Remove all products found in the remaining material trees from the initial list,
        // as these products should be kept (on their own).
        if (!materialTypedIdsInToBeRemovedTrees.Any())
            return productTypedIds.ToList();
        
        return productTypedIds.Except(materialTypedIdsInToBeRemovedTrees)
            .ToList();
    }
}
