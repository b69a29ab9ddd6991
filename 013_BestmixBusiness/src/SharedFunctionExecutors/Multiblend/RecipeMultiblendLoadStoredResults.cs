/*
 * Loads stored optimization results into a client-side multiblend shared state, at most once per
 * state. Execute first walks the current dimension, or for multi-dimension projects the ordered
 * current and future dimensions, and validates forecast lists and recipe formulas. Validation
 * errors go into the result's FormulaErrors and are not thrown. If no errors occurred and recipes
 * were found, it groups the recipes by dimension and fetches their stored compositions through a
 * server API function. It then rebuilds recipe models, consumptions, prices and material
 * consumptions, and finally marks the shared state as using loaded results. HandleErrorMessage
 * decides whether an early abort becomes a failed response or a successful one.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Models;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Newtonsoft.Json;
using Norrorel.Framework.Extensions;
using NorrorelEnums = Norrorel.Framework.NorrorelEnums;
using TranslateTokens = Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    /// <summary>
    /// Executes on the client in server mode after a Calculate or Optimize operation has been performed.
    /// Loads calculated formulas from server.
    /// </summary>
    [ExecutesSharedFunction(nameof(SharedFunction.RecipeMultiblendLoadStoredResults))]
    public class RecipeMultiblendLoadStoredResults : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext, $"{nameof(RecipeMultiblendSharedState)} needs to remain client side and {nameof(args.PassThroughObject)} is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(SharedFunction.RecipeMultiblendLoadStoredResults)} requires {nameof(RecipeMultiblendSharedState)}");
            // The pass-through object is cast directly, so any object that is not a
            // RecipeMultiblendSharedState throws InvalidCastException here.
            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            var loadArg = args.Json.FromJson<RecipeMultiblendLoadStoredResultsArg>();
            Ensure.That(loadArg != null, $"SharedFunction {nameof(SharedFunction.RecipeMultiblendLoadStoredResults)} requires {nameof(RecipeMultiblendLoadStoredResultsArg)}");

            var result = new RecipeMultiblendLoadStoredResultsResult();
            // When results were already loaded, nothing is reloaded and an Ok response with an
            // empty result is returned. The flag is only set at the end of a successful load, so
            // aborted or erroneous runs are retried on the next call.
            if (!sharedState.UsesLoadedResults)
            {
                var showErrorMessages = loadArg.ShowErrorMessages;
                // Data is synchronized before any dimension data is read below.
                await sharedState.SyncDataForOptimization();
                // A missing ApplyStock setting counts as false.
                var applyStock = sharedState.ProjectTemplate.ApplyStock ?? false;
                var isBatchProject = Entity.IsBatchProject;
                var isMultiDimension = Entity.IsMultiDimension;
                var recipesToBeLoaded = new List<MaterialWithDimensionKey>();
                var priceConverterDimensionId = sharedState.CurrentDimensionId;
                var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
                // A single-dimension project processes only the current dimension. A
                // multi-dimension project processes an ordered list that starts from
                // FirstDimensionId.
                var dimensionIds = isMultiDimension ? dimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId) : new() { priceConverterDimensionId };
                int dimensionId;
                // A single-dimension project that only saves dimension changes cannot load results
                // unless the entity has a DimensionId.
                if (Entity.OnlySaveDimensionChanges && !isMultiDimension)
                {
                    if (Entity.DimensionId == null)
                    {
                        return HandleErrorMessage(showErrorMessages, TranslateTokens.BestmixToken.ErrMsg_MultiblendLoadResultsMissingDimensionForSimulation, result);
                    }
                }
                if (isMultiDimension)
                {
                    // All dimensions to be loaded must share the same use flags. Otherwise the
                    // load stops before any dimension data is read.
                    if (!RecipeMultiblendDataHelper.ValidateAllDimensionsHaveSameUseFlags(BusinessServices, dimensionIds))
                    {
                        return HandleErrorMessage(showErrorMessages, TranslateTokens.BestmixToken.ErrMsg_MultiblendLoadResultsDimensionsHaveDifferentUseFlags, result);
                    }
                }
                var index = 0;
                // The loop ends after the first dimension that adds any formula error. Later
                // dimensions are then neither validated nor loaded, and the load block below is
                // skipped entirely.
                while (dimensionIds.Count > index && !result.FormulaErrors.Any())
                {
                    dimensionId = dimensionIds[index++];
                    var dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);
                    // A dimension without a forecast list aborts the whole load, even when earlier
                    // dimensions passed validation.
                    if (dimensionData.ForecastList == null)
                    {
                        return HandleErrorMessage(showErrorMessages, TranslateTokens.BestmixToken.ErrMsg_LoadResultsNoForecastlist, result);
                    }

                    var mainFormulas = new List<FormulaData>();
                    var recipeFormulas = new List<FormulaData>();
                    // Only Recipe-typed formulas are queued for loading, each paired with its
                    // dimension. The main-recipe subset is what most of the validations below
                    // receive.
                    foreach (var (key, formula) in dimensionData.Formulas)
                    {
                        if (key.DomainType.Name == BestmixDomainType.Recipe.Name)
                        {
                            recipeFormulas.Add(formula);
                            recipesToBeLoaded.Add(new MaterialWithDimensionKey(key, dimensionId));
                            if (formula.Model.IsMainRecipe)
                            {
                                mainFormulas.Add(formula);
                            }
                        }
                    }
                    // Composition state is checked first. The missing-materials check only runs
                    // when it passes, so an invalid composition does not also report missing
                    // materials. The checks after it run regardless and append their own errors.
                    var isCompositionStateValid = RecipeMultiblendDataHelper.ValidateMainRecipesCompositionState(mainFormulas, dimensionData, TranslateTokens.BestmixToken.ErrMsg_LoadResultsManualMainHasOptimizableSub, out var compositionStateErrors);
                    if (!isCompositionStateValid)
                    {
                        result.FormulaErrors.AddRange(compositionStateErrors);
                    }
                    if (isCompositionStateValid && !RecipeMultiblendDataHelper.ValidateAllRecipesHaveMaterials(mainFormulas, TranslateTokens.BestmixToken.ErrMsg_LoadResultsRecipeHasNoMaterials, out var missingMaterialsErrors))
                    {
                        result.FormulaErrors.AddRange(missingMaterialsErrors);
                    }
                    // Users holding the IgnoreBlockedRecipe permission skip the blocked-recipe
                    // check.
                    if (!BusinessServices.Context.Permissions.HasFunctionPermission(Bestmix.Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe))
                    {
                        if (!RecipeMultiblendDataHelper.ValidateThereAreNoBlockedRecipes(mainFormulas, TranslateTokens.BestmixToken.MsgBox_CannotLoadProjectWithBlockedRecipes, out var blockedRecipesErrors))
                        {
                            result.FormulaErrors.AddRange(blockedRecipesErrors);
                        }
                    }
                    var hasMultiblendGold = BusinessServices.Context.Permissions.HasFeature(Domain.NorrorelEnums.BestmixFeature.MultiblendGold);
                    var hasIntegerOptimization = BusinessServices.Context.Permissions.HasFeature(Domain.NorrorelEnums.BestmixFeature.IntegerOptimization);
                    // The caller can bypass the multiple-occurrence check. Otherwise its outcome
                    // depends on the MultiblendGold and IntegerOptimization features and on the
                    // batch and multi-dimension flags.
                    if (!loadArg.AllowMultipleOccurrencesOfRecipes && !RecipeMultiblendDataHelper.ValidateMultipleOccurrencesOfRecipes(mainFormulas, hasMultiblendGold, hasIntegerOptimization, isBatchProject, isMultiDimension, dimensionData.DimensionFormulaRelatedData, TranslateTokens.BestmixToken.ErrMsg_LoadResultsMainUsedAsSubRecipe, TranslateTokens.BestmixToken.ErrMsg_LoadResultsMultipleTimesSameRecipe, out var multipleOccurrencesErrors))
                    {
                        result.FormulaErrors.AddRange(multipleOccurrencesErrors);
                    }
                    // Unlike the checks above, this one receives every formula of the dimension,
                    // not only the main recipes.
                    if (!RecipeMultiblendDataHelper.ValidateIncludedAbsoluteRecipes(dimensionData.Formulas, TranslateTokens.BestmixToken.ErrMsg_LoadResultsAbsoluteIncludeNotFixed, out var absoluteIncludeErrors))
                    {
                        result.FormulaErrors.AddRange(absoluteIncludeErrors);
                    }
                }
                // With no recipes to load, UsesLoadedResults stays false and the result stays
                // empty.
                if (!result.FormulaErrors.Any() && recipesToBeLoaded.Any())
                {
                    var unitPriceConverter = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
                    // This is the base-unit value of 0.01 in the composition unit system. It is
                    // passed on to the material consumption calculation.
                    var factorVisualAmountAbsoluteMain = unitPriceConverter.ConvertValueFromUnitSystemToBase(0.01);
                    var unitConverter = await UnitConverterFactory.BuildUnitConsumptionConverter(BusinessServices);
                    // This is the multiplier from base units to the consumption unit system,
                    // obtained by converting 1.
                    var factorConsumption = unitConverter.ConvertValueFromBaseToUnitSystem(1);
                    var materialsHelper = new RecipeMultiblendMaterialsHelper(BusinessServices, sharedState, Entity);
                    var calculateMaterialConsumptionsHelper = new RecipeMultiblendCalculateMaterialConsumptionsHelper(BusinessServices);
                    // Material consumptions are initialized once for the entity, before any
                    // dimension is processed, and not again per dimension.
                    calculateMaterialConsumptionsHelper.InitializeMaterialConsumptions(Entity);

                    // GroupBy keeps the order of first appearance, so dimensions are handled in
                    // the same order as dimensionIds.
                    foreach (var dimGroups in recipesToBeLoaded.GroupBy(x => x.DimensionId))
                    {
                        dimensionId = dimGroups.Key;
                        var recipeIds = dimGroups.Select(x => x.MaterialTypedId.Id).ToList();
                        var dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);

                        var arg = new RecipeMultiblendGetDataForLoadResultsArg(recipeIds, Entity.IsMultiDimension, dimensionId, Entity.RecipeProjectDimension);
                        // There is one server call per dimension, covering that dimension's recipe
                        // ids. A failed call throws instead of returning a failed response.
                        var response = await ExecuteFunction(ApiFunction.RecipeMultiblendGetDataForLoadResults, Entity, arg);
                        if (!response.Success)
                        {
                            throw new NorrorelException(NorrorelEnums.NorrorelExceptionCode.Enums, response.ReasonFailure);
                        }
                        var loadResults = response.Result.Json.FromJson<RecipeMultiblendGetDataForLoadResultsResult>();
                        // If the shared state was disposed while awaiting the server, the method
                        // returns Ok without a result and without marking results as loaded.
                        if (sharedState.IsDisposed) return FunctionResponse.Ok(); // UI closing while calculating

                        var recipeFormulas = dimensionData.Formulas.Values.Where(x => x.IsRecipe).ToList();
                        // ToDictionary throws if the server returns the same Id twice.
                        var loadResultsById = loadResults.LoadResults.ToDictionary(x => x.Id, x => x.CompositionJson);
                        var formulaDataHelper = new FormulaDataHelper(BusinessServices);
                        // Stored compositions are applied to the recipe models before constraints,
                        // consumptions and prices are computed for this dimension.
                        await formulaDataHelper.InitializeRecipeModelsFromLoadedResults(Entity, recipeFormulas, dimensionId, loadResultsById, dimensionData.ActiveProductTypedIdByProductMasterId,
                            dimensionData.Formulas, sharedState.GlobalFormulaRelatedData, dimensionData.DimensionFormulaRelatedData);
                        await materialsHelper.EnsureGlobalConstraints(Entity, -1, dimensionId, dimensionHelper);
                        var multiblendForecastHelper = new MultiblendForecastHelper(Entity, dimensionData.ForecastList);
                        var recipeIdsThatParticipate = multiblendForecastHelper.GetMainRecipeIdsThatParticipate(dimensionId, false, false); // all
                        // Main formulas are narrowed to those whose RecipeId takes part in the
                        // dimension's forecast. Prices and consumptions are computed only for
                        // these.
                        var mainFormulas = sharedState.Dimensions.GetMainFormulasWithoutSyncData(Entity, dimensionId).Where(x => recipeIdsThatParticipate.Contains(x.RecipeId)).ToList();
                        await formulaDataHelper.InitializeRecipeModelsConsumption(Entity, dimensionId, mainFormulas, dimensionData.ForecastList, dimensionData.Formulas, sharedState.GlobalFormulaRelatedData, dimensionData.DimensionFormulaRelatedData,
                            sharedState.ExternalConstraintsById, sharedState.INutrientsById);

                        // A fresh price converter and costs helper are built for each dimension.
                        var priceConverter = await UnitConverterFactory.BuildUnitPriceConverter(BusinessServices, null, null, null);
                        var costsHelper = new CostsHelper(BusinessServices, priceConverter, null);
                        CalculateRecipeMultiblendPrices(mainFormulas, dimensionData.Formulas, dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId, dimensionData.IngredientPricelistId, dimensionData.ForecastList, priceConverter, costsHelper);
                        await calculateMaterialConsumptionsHelper.CalculateMaterialConsumptions(Entity, sharedState, dimensionId, dimensionData, mainFormulas, -1, applyStock, factorVisualAmountAbsoluteMain, factorConsumption);
                        // External consumption is recalculated from the entity after each
                        // dimension's material consumptions.
                        RecipeMultiblendCalculateMaterialConsumptionsHelper.CalculateExternalConsumption(Entity, sharedState.ExternalConstraintsById);
                    }
                    // Global-dimension constraints are applied once, after all dimensions have
                    // been processed.
                    materialsHelper.EnsureGlobalConstraintsForGlobalDimension(-1, factorConsumption);

                    // The shared state is reset before the loaded flag is set, so later calls skip
                    // loading.
                    sharedState.ResetAfterLoadResults();
                    sharedState.UsesLoadedResults = true;
                }
            }
            // Validation errors do not make the response fail. The caller must inspect
            // FormulaErrors in the Ok result.
            return FunctionResponse.Ok(result);
        }

        /// <summary>
        /// Single- and multiblend prices and visuals are calculated for each main formula taking forecast weight into account.
        /// </summary>
        private void CalculateRecipeMultiblendPrices(
            List<FormulaData> mainFormulas,
            IDictionary<NorrorelTypedId, FormulaData> formulas,
            ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>> pricesCacheBySiteAndPriceListId,
            int? ingredientPricelistId,
            ForecastList forecastList,
            UnitConverterPrice priceConverter,
            CostsHelper costsHelper)
        {
            // This is the base-unit value of one price-unit weight. If the converter returns null,
            // the Value access throws.
            var factorForWeight = priceConverter.ConvertValueFromUnitSystemToBase(1)!.Value;
            foreach (var formulaData in mainFormulas)
            {
                // A main recipe without a forecast entry is priced with weight 0.
                var weight = forecastList.ForecastValues.Find(BestmixDomainType.Recipe.Name, formulaData.RecipeId)?.Value ?? 0;
                RecipeMultiblendDataHelper.CalculatePricesFromFormulaComposition(factorForWeight, weight, formulaData, formulas, pricesCacheBySiteAndPriceListId, ingredientPricelistId, costsHelper);
                // In batch projects the singleblend price and visual price are overwritten with
                // the multiblend values, so both always match.
                if (Entity.IsBatchProject)
                {
                    formulaData.SingleblendPrice = formulaData.MultiblendPrice;
                    formulaData.VisualSingleblendPrice = formulaData.VisualMultiblendPrice;
                }
            }
        }


        /// <summary>
        /// When showErrorMessages is false, an aborted load still reports success and returns the
        /// result gathered so far, which is empty at every call site.
        /// </summary>
        private static FunctionResponse HandleErrorMessage(bool showErrorMessages, NorrorelEnums.NorrorelTranslateToken errorMessageToken, RecipeMultiblendLoadStoredResultsResult result)
        {
            return showErrorMessages ? FunctionResponse.Fail(errorMessageToken) : FunctionResponse.Ok(result);
        }
    }
}
