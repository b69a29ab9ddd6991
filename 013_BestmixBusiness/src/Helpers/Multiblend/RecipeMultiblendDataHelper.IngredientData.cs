/*
 * Keeps multiblend formula data consistent and loaded: it syncs constraint data of edited recipes
 * into other dimensions, fetches ingredient data and site overlays into the shared formula cache,
 * and builds formula data from loaded recipe and product rows.
 * SyncConstraintsIfNeededAfterEditRecipe groups affected recipe ids by the other dimensions that
 * optimize them, then SyncFormulaDataAfterEditRecipe copies constraint sets from the current
 * dimension into each of those dimensions. GetIngredientDataForOptimize fetches only ingredients
 * not yet in _formulaCache: first the ingredient details, then the site overlays, then the
 * production properties. The ParallelAdd methods lock the shared sets and cache dictionaries they
 * write, so rows can be processed concurrently.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Models;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using DomainObjects = Bestmix.Domain.DomainObjects;
using DomainTypes = Bestmix.Domain.DomainTypes;
namespace Bestmix.Business.Helpers.Multiblend;

public partial class RecipeMultiblendDataHelper
{
    #region FormulaModel and FormulaObject related methods
    /// <summary>
    /// Pushes constraint data of the edited recipe, and of every recipe in its material tree, into
    /// every other dimension that optimizes those recipes. Only the constraint kinds that the
    /// current dimension does not keep per dimension are pushed.
    /// </summary>
    public static async Task SyncConstraintsIfNeededAfterEditRecipe(IBestmixSharedBusinessServices businessServices, RecipeMultiblendSharedState sharedState, FormulaData recipe)
    {
        var currentDimensionId = sharedState.CurrentDimensionId;
        var currentDimension = businessServices.ListObjectCache.Get<ListDimension>(currentDimensionId);
        // When both flags are set, composition and analysis constraints are both kept per
        // dimension, so nothing is shared and there is nothing to sync.
        if (currentDimension.UseDimensionCompositionConstraints && currentDimension.UseDimensionAnalysisConstraints) return;
        var currentDimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);
        // The material tree is resolved with the current dimension's related data, so nested
        // recipes are found as this dimension sees them.
        var materialTree = FormulaDataMaterialTreeHelper.GetMaterialTreeForRecipe(recipe, currentDimensionData.DimensionFormulaRelatedData);
        // The edited recipe is appended to the recipe ids found in its tree, so it is synced even
        // when the tree contains no recipes.
        var existingRecipesInUse = materialTree.GetMaterialTypedIds()
            .Where(typedId => typedId.IsRecipe())
            .Select(typedId => typedId.Id)
            .Append(recipe.Id);

        // Sets keep each recipe once per dimension, even if the edited recipe also appears in its
        // own tree.
        Dictionary<int, HashSet<int>> recipeIdsToSyncByDimensionId = [];
        foreach (var recipeId in existingRecipesInUse)
        {
            if (sharedState.GlobalFormulaRelatedData.DimensionIdsForOptimizableRecipeId.TryGetValue(recipeId, out var dimensionIds))
            {
                foreach (var dimensionId in dimensionIds)
                {
                    // Example: recipe 7 is optimizable in dimensions 1 and 3 and recipe 9 only in
                    // 3, with current dimension 1; the map becomes {1:{7}, 3:{7,9}}, and after the
                    // removal below it is {3:{7,9}}.
                    recipeIdsToSyncByDimensionId.GetOrAddValueForKey(dimensionId, () => [] ).Add(recipeId);
                }
            }
        }
        // The current dimension is the source of the values, so it is never a sync target.
        recipeIdsToSyncByDimensionId.Remove(currentDimensionId);
        if (!recipeIdsToSyncByDimensionId.Any()) return;
        
        foreach (var otherDimensionId in recipeIdsToSyncByDimensionId.Keys)
        {
            // Dimension data is loaded once per target dimension and then reused for all of its
            // recipes.
            var otherDimensionData = await sharedState.Dimensions.GetDimensionData(otherDimensionId);
            foreach (var recipeIdToSync in recipeIdsToSyncByDimensionId[otherDimensionId])
            {
                SyncFormulaDataAfterEditRecipe(recipeIdToSync, currentDimension, currentDimensionData, otherDimensionData);
            }
        }
    }

    /// <summary>
    /// Assigns the current dimension's constraint collections to the same recipe's model in the
    /// other dimension. Each group of constraints is gated by the flag that says whether the
    /// current dimension keeps that group per dimension.
    /// </summary>
    private static void SyncFormulaDataAfterEditRecipe(int recipeIdToSync, ListDimension currentDimension, RecipeMultiblendDimensionData currentDimensionData, RecipeMultiblendDimensionData otherDimensionData)
    {
        var typedId = NorrorelTypedId.Create(DomainTypes.BestmixDomainType.Recipe.Name, recipeIdToSync); 
        var currentRecipe = currentDimensionData.Formulas.GetValueForKey(typedId);
        var otherDimensionRecipe = otherDimensionData.Formulas.GetValueForKey(typedId);
        // A false composition flag means composition-related constraints and declaration settings
        // are shared across dimensions.
        if (!currentDimension.UseDimensionCompositionConstraints)
        {
            otherDimensionRecipe.Model.MaterialConstraints = currentRecipe.MaterialConstraints;
            otherDimensionRecipe.Model.MainMaterialConstraints = currentRecipe.MainMaterialConstraints;
            otherDimensionRecipe.Model.UsedMainMaterialConstraints = currentRecipe.UsedMainMaterialConstraints;
            otherDimensionRecipe.Model.ConsolidatedMaterialConstraints = currentRecipe.ConsolidatedMaterialConstraints;
            otherDimensionRecipe.Model.ExternalMaterialConstraints = currentRecipe.ExternalMaterialConstraints;
            otherDimensionRecipe.Model.InternalMaterialConstraints = currentRecipe.InternalMaterialConstraints;
            otherDimensionRecipe.Model.MaterialCostConstraints = currentRecipe.MaterialCostConstraints;
            otherDimensionRecipe.Model.NutrientCostConstraints = currentRecipe.NutrientCostConstraints;
            otherDimensionRecipe.Model.RecipeDeclarationSettings = currentRecipe.RecipeDeclarationSettings;
        }
        // A false analysis flag means nutrient and concentrate ratio constraints are shared.
        if (!currentDimension.UseDimensionAnalysisConstraints)
        {
            otherDimensionRecipe.Model.NutrientConstraints = currentRecipe.NutrientConstraints;
            otherDimensionRecipe.Model.ConcentrateRatioConstraints = currentRecipe.ConcentrateRatioConstraints;
        }
        // MaterialInfos are assigned regardless of either flag. This method is only reached when
        // at least one flag is false.
        otherDimensionRecipe.Model.MaterialInfos = currentRecipe.MaterialInfos;
    }
    #endregion

    #region Get material methods
    /// <summary>
    /// Loads details, site overlays and production properties only for ids in newIngredients that
    /// are not already keys of _formulaCache.IngredientsById.
    /// </summary>
    public async Task<FunctionResponse> GetIngredientDataForOptimize(HashSet<int> newIngredients)
    {
        // These are the sites of all formulas in the dimension. The overlays below use this list
        // expanded by the site hierarchy, while production properties use the unexpanded list.
        var allSiteWithoutParentIds = _dimensionData.Formulas.Values.Select(x => x.SiteId).Distinct().ToList();
        var allSiteWithParentIds = allSiteWithoutParentIds.SelectMany(x => _dimensionData.SiteHierarchyHelper.GetParentsWithoutBase(x)).Distinct().ToList();

        //Get ingredient and ingredient sitespecific overlay data
        var alreadyRetrievedIngredientIds = _formulaCache.IngredientsById.Keys.ToHashSet();
        var ingredientsToRetrieveData = newIngredients.Except(alreadyRetrievedIngredientIds).ToHashSet();
        // With nothing new to load, the overlay and production property steps are skipped too.
        if (ingredientsToRetrieveData.Count == 0) return FunctionResponse.Ok();
        var ingredientsToRetrieveDataList = ingredientsToRetrieveData.ToList();

        // Each StopWatchTimer measures only the await inside its using block.
        using (new StopWatchTimer("RecipeMultiblendGetRecipeDataForOptimize - Get new ingredient details"))
        {
            await GetIngredient(ingredientsToRetrieveDataList, _entity.CustomerId, _formulaCache);
        }

        using (new StopWatchTimer("RecipeMultiblendGetRecipeDataForOptimize - Get new ingredientoverlays for all sites"))
        {
            await GetIngredientSiteOverlay(ingredientsToRetrieveDataList, allSiteWithParentIds, _formulaCache);
        }

        using (new StopWatchTimer("RecipeMultiblendGetRecipeDataForOptimize - Get new production properties for all sites"))
        {
            await GetProductionProperties(ingredientsToRetrieveDataList, includedRecipeIds: null, includedProductIds: null, siteIds: allSiteWithoutParentIds);
        }



        return FunctionResponse.Ok();
    }

    /// <summary>
    /// Unlike GetIngredientDataForOptimize, this fetches overlays for every ingredient referenced
    /// by any formula's MaterialConstraints, whether or not it is already cached.
    /// </summary>
    public async Task<FunctionResponse> GetIngredientSiteOverlay()
    {
        //Get ALL ingredient and ingredient sitespecific overlay data
        var allIngredientIds = _dimensionData.Formulas.Values.SelectMany(x => x.MaterialConstraints).Select(x => x.IngredientId).Where(x => x != int.MinValue).Distinct().ToList();
        if (!allIngredientIds.Any()) return FunctionResponse.Ok();

        var allSiteWithoutParentIds = _dimensionData.Formulas.Values.Select(x => x.SiteId).Distinct().ToList();
        // Without any formula site there are no sites to request overlays for, so the call is
        // skipped but the response is still Ok.
        if (allSiteWithoutParentIds.Any())
        {
            var allSiteWithParentIds = allSiteWithoutParentIds.SelectMany(x => _dimensionData.SiteHierarchyHelper.GetParentsWithoutBase(x)).Distinct().ToList();
            using (new StopWatchTimer("GetIngredientSiteOverlay - Get all ingredientoverlays for all sites"))
            {
                await GetIngredientSiteOverlay(allIngredientIds, allSiteWithParentIds, _formulaCache);
            }
        }
        return FunctionResponse.Ok();
    }

    /// <summary>
    /// Fetches ingredient rows through the API function and merges them with list-cache ingredients
    /// into formulaCache. A failed response is raised as a NorrorelException rather than returned.
    /// </summary>
    private async Task GetIngredient(List<int> ingredientIds, int customerId, FormulaCache formulaCache)
    {
        if (ingredientIds.Any())
        {
            var arg = new RecipeMultiblendGetIngredientForOptimizeArg(ingredientIds, customerId);
            var response = await _businessServices.ExecuteFunction(ApiFunction.RecipeMultiblendGetIngredientForOptimize, _entity, arg);
            if (!response.Success) throw new NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Enums, response.ReasonFailure);
            // Keyed by id so each parallel row can look up its list ingredient without scanning.
            var listIngredientById = _businessServices.ListObjectCache.Get<ListIngredient>(ingredientIds).ToDictionary(x=> x.Id);

            var result = response.Result.Json.FromJson<RecipeMultiblendGetIngredientForOptimizeResult>();
            // Rows are added concurrently, which is why ParallelAddIngredient locks every cache
            // dictionary it writes.
            Parallel.ForEach(result.Ingredients, x => ParallelAddIngredient(x, formulaCache, listIngredientById));
        }
    }
    /// <summary>
    /// Builds a domain Ingredient from the API row plus the list-cache fields and stores it in
    /// formulaCache. When the row carries a customer id, it also stores that customer's overlay.
    /// </summary>
    private static void ParallelAddIngredient(RecipeMultiblendIngredientRowModel row, FormulaCache formulaCache, Dictionary<int, ListIngredient> listIngredientById)
    {
        // A row id missing from the dictionary throws KeyNotFoundException from the indexer; the
        // ?? only covers a null entry.
        var listIngredient = listIngredientById[row.Id] ?? throw new NullReferenceException("listIngredient");
        // Analysis and ParameterValues are both read from AnalysisValuesJson. A missing
        // declaration becomes an empty collection, while missing enzyme data stays null.
        var ingredient = new DomainObjects.Ingredient
        {
            Id = row.Id,
            ModifiedOn = row.ModifiedOn,
            Analysis = row.AnalysisValuesJson.FromJson<AnalysisValueCollection>(),
            ParameterValues = row.AnalysisValuesJson.FromJson<ParameterValueCollection>(),
            Declaration = row.DeclarationJson != null ? row.DeclarationJson.FromJson<IngredientDeclarationCollection>() : new IngredientDeclarationCollection(),
            DryMatterValue = row.DryMatterValue,
            Evaporate = row.Evaporate,
            EnzymeModels = row.EnzymeModelsJson != null ? row.EnzymeModelsJson.FromJson<IngredientEnzymeModelCollection>() : null,
            EnzymeInclusionRateNutritionalRaises = row.EnzymeInclusionRateNutritionalRaiseJson != null ? row.EnzymeInclusionRateNutritionalRaiseJson.FromJson<EnzymeInclusionRateNutritionalRaiseCollection>() : null,
            RehydrationFactorNA = row.RehydrationFactorNA,
            //Extra
            Code = listIngredient.Code,
            FolderId = listIngredient.FolderId,
            CustomerId = listIngredient.CustomerId,
            CoefficientSetId = listIngredient.CoefficientSetId,
            EquationId = listIngredient.EquationId,
            AnalysisBaseName = listIngredient.AnalysisBaseName,
            PriceBaseName = listIngredient.PriceBaseName,
            TemplateId = listIngredient.TemplateId,
            EnzymeTypeName = listIngredient.EnzymeTypeName,
            EnzymeInclusionRate = listIngredient.EnzymeInclusionRate,
            EnzymeUseIngredientId = listIngredient.EnzymeUseIngredientId,
        };
        var ingredientForFormulaCache = ingredient;
        // The lock is taken on the shared dictionary itself. A second row with the same id
        // replaces the first.
        lock (formulaCache.IngredientsById) formulaCache.IngredientsById[ingredient.Id] = ingredientForFormulaCache;

        // CustomerId is nullable, and a null or non-positive value skips the overlay.
        if (row.CustomerId > 0)
        {
            ///Get customeroverlay for customer
            var overlayObject = new IngredientCustomerOverlay
            {
                IngredientId = row.Id,
                SiteId = -1,
                CustomerId = row.CustomerId.Value,
                Analysis = row.CustomerAnalysisValuesJson.FromJson<AnalysisValueCollection>(),
                DryMatterValue = row.CustomerDryMatterValue,
                OverlayDescription = row.CustomerDescription,
            };
            var overlayObjectForFormulaCache = overlayObject;
            lock (formulaCache.CustomerOverlayByCustomerId)
            {
                // The per-customer dictionary is created on the first overlay for that customer,
                // inside the same lock, so two threads cannot both add it.
                if (!formulaCache.CustomerOverlayByCustomerId.TryGetValue(overlayObject.CustomerId, out var customerOverlayByIngredientId))
                {
                    customerOverlayByIngredientId = [];
                    formulaCache.CustomerOverlayByCustomerId.Add(overlayObject.CustomerId, customerOverlayByIngredientId);
                }
                customerOverlayByIngredientId[overlayObject.IngredientId] = overlayObjectForFormulaCache;
            }
        }
    }

    #endregion

    #region ParallelAddMethods
    /// <summary>
    /// Builds FormulaData for one recipe row and records its site and its referenced ingredient ids
    /// in the shared sets, which the caller can use to load missing data afterwards.
    /// </summary>
    private static void ParallelAddRecipe(RecipeMultiblendRecipeDataGetRowModel row, RecipeMultiblendDimensionData dimensionData,
        Dictionary<int, ListRecipe> listRecipesById, HashSet<int> newSiteIds, HashSet<int> newIngredientIds, IDictionary<int, ExternalConstraint> externalConstraintsById, DomainObjects.Multiblend.RecipeMultiblend entity)
    {
        // The indexer throws KeyNotFoundException for an unknown id; the ?? only guards a null
        // entry.
        var listRecipe = listRecipesById[row.Id] ?? throw new NullReferenceException("listRecipe");
        var formulaData = new FormulaData(FormulaModel.Build(row, listRecipe), entity);
        lock (newSiteIds) newSiteIds.Add(formulaData.SiteId);
        // Ingredient ids come from MaterialConstraints, ConsolidatedMaterialConstraints and
        // MaterialInfos. Duplicates are collapsed only if newIngredientIds is a set.
        var ingredientIdsUsed = formulaData.MaterialConstraints.Where(y => y.MaterialType.Name == DomainTypes.BestmixDomainType.Ingredient.Name).Select(z => z.Id).ToList();
        ingredientIdsUsed.AddRange(formulaData.ConsolidatedMaterialConstraints.Where(y => y.MaterialType.Name == DomainTypes.BestmixDomainType.Ingredient.Name).Select(z => z.Id));
        ingredientIdsUsed.AddRange(formulaData.MaterialInfos.Where(y => y.MaterialType.Name == DomainTypes.BestmixDomainType.Ingredient.Name).Select(z => z.Id));
        lock (newIngredientIds) newIngredientIds.AddRange(ingredientIdsUsed);
        FormulaDataHelper.FillMissingExternalConstraints(formulaData, externalConstraintsById);
        // TryAdd keeps the first formula stored under a typed id and silently ignores later ones.
        dimensionData.Formulas.TryAdd(formulaData.Model.TypedId, formulaData);
    }

    /// <summary>
    /// Same as ParallelAddRecipe for a product row. The difference is that ingredients come from
    /// Composition and the product is linked to its recipe id.
    /// </summary>
    private static void ParallelAddProduct(RecipeMultiblendProductDataRowModel row, RecipeMultiblendDimensionData dimensionData,
        Dictionary<int, ListProduct> listProductsById, HashSet<int> newSiteIds, HashSet<int> newIngredientIds, IDictionary<int, ExternalConstraint> externalConstraintsById, DomainObjects.Multiblend.RecipeMultiblend entity)
    {
        var listProduct = listProductsById[row.Id] ?? throw new NullReferenceException("listProduct");
        var formulaData = new FormulaData(FormulaModel.Build(row, listProduct), entity);
        lock (newSiteIds) newSiteIds.Add(formulaData.SiteId);
        var ingredientIdsUsed = formulaData.Composition.Where(y => y.MaterialType.Name == DomainTypes.BestmixDomainType.Ingredient.Name).Select(z => z.Id).ToList();
        lock (newIngredientIds) newIngredientIds.AddRange(ingredientIdsUsed);
        FormulaDataHelper.FillMissingExternalConstraints(formulaData, externalConstraintsById);
        var addedToDimensionData = dimensionData.Formulas.TryAdd(formulaData.Model.TypedId, formulaData);
        // A RecipeId of -1 means the product has no recipe link to register.
        if (formulaData.Model.RecipeId != -1)
        {
            // Only the first product registered for a recipe id is kept as its active product.
            dimensionData.ActiveProductTypedIdByRecipeId.TryAdd(formulaData.Model.RecipeId, formulaData.Model.TypedId);
            // If another formula already held this typed id, the existing model still gets this
            // row's RecipeId, so the link is not lost.
            if (!addedToDimensionData) dimensionData.Formulas.GetValueForKey(formulaData.Model.TypedId).Model.RecipeId = formulaData.Model.RecipeId;
        }
    }

    #endregion
}
