/*
 * Builds the export record for one dimension of a multiblend recipe project. It resolves the
 * dimension code and the codes of its price, stock, contract stock and forecast lists. It maps the
 * participating main formulas into recipe entries, or, when product masters are exported, one
 * entry per product master with its extra ingredients applied, and sorts them by the configured
 * levels. It then maps the dimension's materials and consolidated material constraints. A failed
 * code lookup at dimension level aborts the whole dimension with null. GetForeignListIds chooses
 * list ids from the dimension data or from the project, and CollectMultiblendMaterialState bundles
 * the constraints and caches that the material mapper reads.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.ImportExport.Business.Helpers;
using Bestmix.ImportExport.Business.Mappers.Export.Dtos;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.ImportExport.Domain.DomainObjects;

namespace Bestmix.ImportExport.Business.Mappers.Export;

/// <summary>
/// Stateless: every input, including the shared caches and helpers, comes in through Map's
/// parameters, so one project can call Map once per dimension.
/// </summary>
public static class ExportFormulaProjectDataForDimensionMapper
{
    /// <summary>
    /// dimensionId is used with the helpers and the shared state, while mappedDimensionId is used
    /// to match project rows (formulas, constraints) by their DimensionId. Returns null as soon as
    /// a dimension-level code lookup reports false; isValidAndLog is handed to every lookup so that
    /// failure can be reported.
    /// </summary>
    public static async Task<ImportExportFormulaProjectDataForDimension?> Map(int dimensionId, int? mappedDimensionId, RecipeMultiblendDimensionData? dimensionData, string recipeMultiblendProjectCode, RecipeMultiblend recipeMultiblend, Configuration configuration, ExportHelper exportHelper, Func<CodeInfo, bool> isValidAndLog, Action<string, string, NorrorelTranslateToken> log, RecipeMultiblendSharedState sharedState, FormulaDataHelper formulaDataHelper, MultiblendForecastHelper multiblendForecastHelper, RecipeMultiblendMaterialsHelper recipeMultiblendMaterialsHelper, RecipeMultiblendMaterialPricesHelper recipeMultiblendMaterialPricesHelper, bool calculateWithStock, bool calculateWithContractStock, bool calculateWithBinAllocation, bool calculateWithTransfer, bool isBatchProject, bool isMultiSite, bool isMultiDimension, bool exportPrices, bool exportProductMasters, IBestmixSharedBusinessServices businessServices, NutrientSelectionValueCollection nutrientSelectionValues)
    {
        var exportDataForDimension = new ImportExportFormulaProjectDataForDimension();

        // Ids 0 and -1 leave DimensionCode unset without a lookup; any other id must resolve to a
        // code or the dimension is dropped.
        if (dimensionId != -1 && dimensionId != 0)
        {
            var hasValue = await exportHelper.SetCode<ListDimension>(code => exportDataForDimension.DimensionCode = code, dimensionId, isValidAndLog, configuration.Settings);
            if (hasValue is false)
            {
                return null;
            }
        }

        // The two stock flags are copied for every dimensionId, including -1.
        exportDataForDimension.CalculateWithStock = calculateWithStock;
        exportDataForDimension.CalculateWithContractStock = calculateWithContractStock;

        // For -1 all six list codes stay unset, no recipes are mapped, and mainFormulasByRecipeId
        // stays null when it reaches the material mapper.
        if (dimensionId != -1)
        {
            // CollectMultiblendMaterialState repeats this call with the same arguments, so the
            // list codes exported here match the list ids the material state is built from.
            var (foreignListDimensionId, foreignListStockId, foreignListStockPricelistId, foreignListContractStockId, foreignListContractStockPricelistId, foreignListForecastId) = GetForeignListIds(recipeMultiblend, isMultiDimension, dimensionData);

            // The six lookups run one after another; the first that returns false returns null,
            // leaving the later codes unset. Order: ingredient pricelist, forecast list, stock
            // list, stock pricelist, contract stock list, contract stock pricelist.
            var ingredientPricelistHasValue = await exportHelper.SetCodeAndCustomerCode<ListIngredientPricelist>(code => exportDataForDimension.IngredientPricelistCode = code, customerCode => exportDataForDimension.IngredientPricelistCustomerCode = customerCode, foreignListDimensionId, isValidAndLog, configuration.Settings);
            if (ingredientPricelistHasValue is false)
            {
                return null;
            }

            var forecastListHasValue = await exportHelper.SetCodeAndCustomerCode<ListForecastList>(code => exportDataForDimension.ForecastListCode = code, customerCode => exportDataForDimension.ForecastListCustomerCode = customerCode, foreignListForecastId, isValidAndLog, configuration.Settings);
            if (forecastListHasValue is false)
            {
                return null;
            }

            var stockListHasValue = await exportHelper.SetCodeAndCustomerCode<ListStocklist>(code => exportDataForDimension.StockListCode = code, customerCode => exportDataForDimension.StockListCustomerCode = customerCode, foreignListStockId, isValidAndLog, configuration.Settings);
            if (stockListHasValue is false)
            {
                return null;
            }

            var stockPricelistHasValue = await exportHelper.SetCodeAndCustomerCode<ListIngredientPricelist>(code => exportDataForDimension.StockPricelistCode = code, customerCode => exportDataForDimension.StockPricelistCustomerCode = customerCode, foreignListStockPricelistId, isValidAndLog, configuration.Settings);
            if (stockPricelistHasValue is false)
            {
                return null;
            }

            var contractStockListHasValue = await exportHelper.SetCodeAndCustomerCode<ListStocklist>(code => exportDataForDimension.ContractStockListCode = code, customerCode => exportDataForDimension.ContractStockListCustomerCode = customerCode, foreignListContractStockId, isValidAndLog, configuration.Settings);
            if (contractStockListHasValue is false)
            {
                return null;
            }

            var contractStockPricelistHasValue = await exportHelper.SetCodeAndCustomerCode<ListIngredientPricelist>(code => exportDataForDimension.ContractStockPricelistCode = code, customerCode => exportDataForDimension.ContractStockPricelistCustomerCode = customerCode, foreignListContractStockPricelistId, isValidAndLog, configuration.Settings);
            if (contractStockPricelistHasValue is false)
            {
                return null;
            }
        }

        Dictionary<int, FormulaData>? mainFormulasByRecipeId = null;
        if (dimensionId != -1)
        {
            // Only main recipes reported as participating in this dimension are kept; the two
            // false flags are passed through as they stand.
            var formulaIdsInDimension = multiblendForecastHelper.GetMainRecipeIdsThatParticipate(dimensionId, false, false);
            var formulasInDimensionMain = sharedState.Dimensions.GetMainFormulasWithoutSyncData(recipeMultiblend, dimensionId).Where(formula => formulaIdsInDimension.Contains(formula.RecipeId)).ToList();
            // Relies on dimensionData being non-null whenever dimensionId is not -1; a null here
            // throws. This runs before any formula below is cloned or mapped.
            await formulaDataHelper.InitializeRecipeModels(recipeMultiblend, formulasInDimensionMain, dimensionData!.Formulas, sharedState.GlobalFormulaRelatedData, dimensionData.DimensionFormulaRelatedData, sharedState.ExternalConstraintsById, sharedState.INutrientsById);

            // A ConcurrentBag is needed because the product master branch adds from
            // Parallel.ForEachAsync; its enumeration order is unspecified, so the sort further
            // down alone fixes the output order.
            var exportRecipeMultiblendFormulas = new ConcurrentBag<ImportExportRecipeMultiblendFormulaData>();
            Dictionary<int, FormulaData>? productFormulasByRecipeId = null;
            // Product formulas are collected only when this permission and project check passes;
            // otherwise the dictionary stays null and no recipe gets a product formula.
            if (RecipeMultiblendDataHelper.CheckCompareWithProduction(businessServices.Context.Permissions, recipeMultiblend))
            {
                productFormulasByRecipeId = new();

                foreach (var mainFormula in formulasInDimensionMain)
                {
                    // A formula that is itself a product is stored under its RecipeId;
                    // Dictionary.Add throws if the same key comes twice.
                    if (mainFormula.IsProduct)
                    {
                        productFormulasByRecipeId.Add(mainFormula.RecipeId, mainFormula);
                        continue;
                    }

                    // Other formulas are stored under their Id only when a linked active product
                    // exists in this dimension.
                    if (sharedState.Dimensions.TryGetLinkedActiveProductWithoutSyncData(mainFormula.Id, dimensionId, out var linkedProduct))
                    {
                        productFormulasByRecipeId.Add(mainFormula.Id, linkedProduct);
                    }
                }
            }

            // Without product masters each main formula yields at most one recipe entry; a null
            // result from the recipe mapper is simply not added.
            if (exportProductMasters is false)
            {
                foreach (var mainFormula in formulasInDimensionMain)
                {
                    // The project formula is found by the recipe's typed id together with
                    // mappedDimensionId, not dimensionId.
                    var projectFormula = recipeMultiblend.Formulas.Find(NorrorelTypedId.Create(BestmixDomainType.Recipe, mainFormula.RecipeId), mappedDimensionId);
                    // Looked up by RecipeId; formulas with no stored product get no product
                    // formula.
                    var productFormula = productFormulasByRecipeId?.GetValueForKey(mainFormula.RecipeId);
                    var exportRecipe = await ExportRecipeMultiblendRecipeMapper.Map(recipeMultiblend, projectFormula, mainFormula, productFormula, dimensionData, exportPrices, isProductMasterVersion: false, nutrientSelectionValues, businessServices, exportHelper, configuration, isValidAndLog);

                    if (exportRecipe is not null)
                    {
                        var exportRecipeMultiblendFormulaData = new ImportExportRecipeMultiblendFormulaData
                        {
                            Recipe = exportRecipe
                        };

                        exportRecipeMultiblendFormulas.Add(exportRecipeMultiblendFormulaData);
                    }
                }
            }
            else
            {
                // With product masters, the extra ingredient data for all participating recipes is
                // fetched once and timed under its own tracker request.
                var recipeIds = formulasInDimensionMain.Select(x => x.RecipeId).ToList();
                var recipeMultiblendDataHelper = new RecipeMultiblendDataHelper(businessServices, sharedState, dimensionId, dimensionData!, recipeMultiblend);
                RecipeMultiblendExtraIngredientForExportData recipeMultiblendExtraIngredientForExportData;
                using (NorrorelTracker.StartRequest("RecipeMultiblendDataHelper GetExtraIngredientDataForExport"))
                {
                    recipeMultiblendExtraIngredientForExportData = await recipeMultiblendDataHelper.GetExtraIngredientDataForExport(recipeIds);
                }

                // Stays null, so product master variants are always mapped without a product
                // formula to compare with.
                FormulaData? linkedProduct = null;
                // These values are read once here and shared by every parallel iteration below.
                var defaultConstraintTypeName = BestmixFormulaMaterialConstraintType.Amount.Name;
                var formulasByTypedId = dimensionData!.Formulas;
                var nutrientsById = sharedState.INutrientsById;
                var extendedFormulaCache = recipeMultiblendExtraIngredientForExportData.MultiblendFormulaCache;

                var visualValuesHelper = new FormulaDataVisualValuesHelper(businessServices);
                // The unit converter composition is fetched once and reused for each variant's
                // visual amount calculation.
                var unitConverterComposition = await visualValuesHelper.GetUnitConverterComposition();

                using (NorrorelTracker.StartRequest("FormulaDataExtraIngredientsHelper AddExtraIngredients"))
                {
                    foreach (var mainFormula in formulasInDimensionMain)
                    {
                        var projectFormula = recipeMultiblend.Formulas.Find(NorrorelTypedId.Create(BestmixDomainType.Recipe, mainFormula.RecipeId), mappedDimensionId);

                        // A main formula with no product masters produces no entry at all in this
                        // branch; the main formula itself is not exported here.
                        if (recipeMultiblendExtraIngredientForExportData.ProductMasterDataByRecipeId.TryGetValue(mainFormula.RecipeId, out var productMasters) is false)
                        {
                            continue;
                        }

                        // ReplaceEntireComposition masters cannot be exported: each is logged with
                        // the error token and dropped. Example: masters A (replace) and B (add)
                        // log A and process only B.
                        if (productMasters.Any(x => x.ExtraIngredientActionName == BestmixExtraIngredientAction.ReplaceEntireComposition.Name))
                        {
                            var (replaceAll, addOrDiscountOnly) = productMasters.Partition(x => x.ExtraIngredientActionName == BestmixExtraIngredientAction.ReplaceEntireComposition.Name);

                            replaceAll.ForEach(productMaster => log(productMaster.Code, "ProductMaster", BestmixToken.ErrMsg_ExportDoesNotSupportReplaceEntireComposition));

                            productMasters = addOrDiscountOnly;
                        }

                        // Product masters of one formula run in parallel with default options;
                        // formulas themselves are handled one after another, awaiting each batch.
                        await Parallel.ForEachAsync(productMasters, new ParallelOptions(), async (productMaster, cancellationToken) =>
                        {
                            // Each master works on its own result of CloneFormula, and that result
                            // is what the helper extends and what gets mapped.
                            var formulaVersion = FormulaDataHelper.CloneFormula(mainFormula, recipeMultiblend, true);
                            var extraIngredientValueCollection = productMaster.ExtraIngredientValues;

                            var extraIngredientsHelper = new FormulaDataExtraIngredientsHelper(businessServices, defaultConstraintTypeName, formulaVersion, extraIngredientValueCollection, formulasByTypedId, nutrientsById, extendedFormulaCache, recipeMultiblend.AnalysisSiteId);
                            var extraIngredientActionName = productMaster.ExtraIngredientActionName;

                            await extraIngredientsHelper.AddExtraIngredients(extraIngredientActionName);

                            // Visual absolute and percentage amounts are recomputed after the
                            // extra ingredients change the composition; formulaVersion is passed
                            // as both arguments.
                            FormulaDataCalculateCompositionAmountsHelper.CalculateVisualAmountsFormulaAbsoluteAndPercentage(formulaVersion, formulaVersion, unitConverterComposition, visualValuesHelper);

                            // Mapped as a product master version, then its code and both
                            // description lists are replaced from the product master.
                            var exportRecipe = await ExportRecipeMultiblendRecipeMapper.Map(recipeMultiblend, projectFormula, formulaVersion, linkedProduct, dimensionData, exportPrices, isProductMasterVersion: true, nutrientSelectionValues, businessServices, exportHelper, configuration, isValidAndLog);
                            if (exportRecipe is not null)
                            {
                                var canContinue = true;
                                exportRecipe.Code = productMaster.Code;

                                exportRecipe.Description = new List<ImportExportTranslation>();
                                await ExportHelper.MapDescriptionsFromMultiLanguageTextRead(exportRecipe.Description, productMaster.Description, configuration, exportHelper, isValidAndLog);

                                exportRecipe.DescriptionExtended = new List<ImportExportTranslation>();
                                await ExportHelper.MapDescriptionsFromMultiLanguageTextRead(exportRecipe.DescriptionExtended, productMaster.ExtendedDescription, configuration, exportHelper, isValidAndLog);

                                // Site is resolved first and customer only if site succeeded; a
                                // failure here drops just this variant, not the whole dimension.
                                if (await exportHelper.SetCode<ListSite>(code => exportRecipe.SiteCode = code, productMaster.SiteId, isValidAndLog, configuration.Settings) is false) canContinue = false;
                                if (canContinue && await exportHelper.SetCode<ListCustomer>(code => exportRecipe.CustomerCode = code, productMaster.CustomerId, isValidAndLog, configuration.Settings) is false) canContinue = false;

                                if (canContinue)
                                {
                                    var exportRecipeMultiblendFormulaData = new ImportExportRecipeMultiblendFormulaData
                                    {
                                        Recipe = exportRecipe
                                    };

                                    exportRecipeMultiblendFormulas.Add(exportRecipeMultiblendFormulaData);
                                }
                            }
                        });
                    }
                }
            }

            // Each level lists four candidate keys, each paired with a check of the configured
            // sorting method. A missing Sequence becomes int.MaxValue when ascending and
            // int.MinValue when descending, so it lands last either way: ascending sequences 3,
            // null, 1 give 1, 3, null.
            exportDataForDimension.Recipes = exportRecipeMultiblendFormulas
                .OrderBy(x => 0, configuration.Settings.ExportIsLevel1SortingAscending, () => configuration.Settings.ExportLevel1SortingMethodName == BestmixProjectExportSortingMethod.NoSort.Name)
                .OrderBy(x => x.Recipe.Code, configuration.Settings.ExportIsLevel1SortingAscending, () => configuration.Settings.ExportLevel1SortingMethod.Name == BestmixProjectExportSortingMethod.Code.Name)
                .OrderBy(x => x.Recipe.SiteCode, configuration.Settings.ExportIsLevel1SortingAscending, () => configuration.Settings.ExportLevel1SortingMethod.Name == BestmixProjectExportSortingMethod.Site.Name)
                .OrderBy(x => x.Recipe.Sequence ?? (configuration.Settings.ExportIsLevel1SortingAscending ? int.MaxValue : int.MinValue), configuration.Settings.ExportIsLevel1SortingAscending, () => configuration.Settings.ExportLevel1SortingMethod.Name == BestmixProjectExportSortingMethod.Sequence.Name)
                .ThenBy(x => 0, configuration.Settings.ExportIsLevel2SortingAscending, () => configuration.Settings.ExportLevel2SortingMethodName == BestmixProjectExportSortingMethod.NoSort.Name)
                .ThenBy(x => x.Recipe.Code, configuration.Settings.ExportIsLevel2SortingAscending, () => configuration.Settings.ExportLevel2SortingMethod.Name == BestmixProjectExportSortingMethod.Code.Name)
                .ThenBy(x => x.Recipe.SiteCode, configuration.Settings.ExportIsLevel2SortingAscending, () => configuration.Settings.ExportLevel2SortingMethod.Name == BestmixProjectExportSortingMethod.Site.Name)
                .ThenBy(x => x.Recipe.Sequence ?? (configuration.Settings.ExportIsLevel2SortingAscending ? int.MaxValue : int.MinValue), configuration.Settings.ExportIsLevel2SortingAscending, () => configuration.Settings.ExportLevel2SortingMethod.Name == BestmixProjectExportSortingMethod.Sequence.Name)
                .ToList();

            // Handed to the material mapper, keyed by RecipeId; ToDictionary throws if a RecipeId
            // occurs twice.
            mainFormulasByRecipeId = formulasInDimensionMain.ToDictionary(x => x.RecipeId);
        }

        // Built for every dimensionId, including -1, since materials are exported in every case.
        var multiblendMaterialState = CollectMultiblendMaterialState(recipeMultiblend, calculateWithStock, calculateWithContractStock, isMultiDimension, mappedDimensionId, sharedState.GlobalFormulaRelatedData, dimensionData);

        exportDataForDimension.Materials = new List<ImportExportFormulaProjectMaterial>();

        // Materials are grouped by typed id; only those occurring at main level are exported,
        // using the first project material of each, and null results are skipped.
        var materialsByTypedIdInDimension = await recipeMultiblendMaterialsHelper.GetRecipesAndSitesByMaterialTypedId(dimensionId);

        foreach (var projectMaterial in materialsByTypedIdInDimension.Values.Where(x => x.HasMainLevelOccurrence).Select(x => x.FirstProjectMaterial))
        {
            var exportFormulaProjectMaterial = await ExportFormulaProjectMaterialMapper.Map(ImportExportProjectType.RecipeMultiblend, recipeMultiblendProjectCode, projectMaterial, configuration, exportHelper, isValidAndLog, log, recipeMultiblendMaterialPricesHelper, recipeMultiblend.HasConcentrates, calculateWithStock, calculateWithContractStock, calculateWithBinAllocation, calculateWithTransfer, isBatchProject, isMultiSite, isMultiDimension, exportPrices, multiblendMaterialState, mainFormulasByRecipeId, mappedDimensionId, businessServices);

            if (exportFormulaProjectMaterial is not null)
            {
                exportDataForDimension.Materials.Add(exportFormulaProjectMaterial);
            }
        }

        exportDataForDimension.ConsolidatedMaterials = new List<ImportExportFormulaProjectConsolidatedMaterial>();

        // Constraints for this mapped dimension are grouped by Id, and each group is mapped
        // together as one consolidated material.
        var materialConstraints = recipeMultiblend.ConsolidatedMaterialConstraints.Where(x => x.DimensionId == mappedDimensionId).GroupBy(x => x.Id);

        foreach (var materialConstraint in materialConstraints)
        {
            var constraintsWithIdentifier = materialConstraint.ToList();

            var exportFormulaProjectConsolidatedMaterial = await ExportFormulaProjectConsolidatedMaterialMapper.Map(recipeMultiblendProjectCode, constraintsWithIdentifier, configuration, exportHelper, isValidAndLog, log, isMultiSite);

            if (exportFormulaProjectConsolidatedMaterial is not null)
            {
                exportDataForDimension.ConsolidatedMaterials.Add(exportFormulaProjectConsolidatedMaterial);
            }
        }

        return exportDataForDimension;
    }

    /// <summary>
    /// Every constraint set is filtered to mappedDimensionId and grouped by MaterialTypedId. Sets
    /// tied to a disabled stock flag stay null, so the material state can tell an unused set from
    /// an empty one.
    /// </summary>
    private static RecipeMultiblendMaterialState CollectMultiblendMaterialState(RecipeMultiblend recipeMultiblend, bool calculateWithStock, bool calculateWithContractStock, bool isMultiDimension, int? mappedDimensionId, RecipeMultiblendFormulaRelatedData globalFormulaRelatedData, RecipeMultiblendDimensionData? dimensionData)
    {
        Dictionary<NorrorelTypedId, List<FormulaProjectMaterialConstraint>>? formulaProjectMaterialConstraintsByTypedId = null;

        // General material constraints are kept when either stock flag is set; market constraints
        // below are always collected.
        if (calculateWithStock is true || calculateWithContractStock is true)
        {
            formulaProjectMaterialConstraintsByTypedId = recipeMultiblend.MaterialConstraints
            .Where(x => x.DimensionId == mappedDimensionId)
            .GroupBy(x => x.MaterialTypedId)
            .ToDictionary(
                x => x.Key,
                x => x.ToList());
        }

        var formulaProjectMaterialMarketConstraintsByTypedId = recipeMultiblend.MaterialMarketConstraints
            .Where(x => x.DimensionId == mappedDimensionId)
            .GroupBy(x => x.MaterialTypedId)
            .ToDictionary(
                x => x.Key,
                x => x.ToList());

        Dictionary<NorrorelTypedId, List<FormulaProjectMaterialStockConstraint>>? formulaProjectMaterialStockConstraintsByTypedId = null;
        if (calculateWithStock is true)
        {
            // Stock and contract constraints come from the same source, split by
            // DomainSubTypeName; each split is built only when its own flag is set.
            formulaProjectMaterialStockConstraintsByTypedId = recipeMultiblend.MaterialStockConstraints
            .Where(x => x.DimensionId == mappedDimensionId && x.DomainSubTypeName == BestmixStockSubType.Stock.Name)
            .GroupBy(x => x.MaterialTypedId)
            .ToDictionary(
                x => x.Key,
                x => x.ToList());
        }


        Dictionary<NorrorelTypedId, List<FormulaProjectMaterialStockConstraint>>? formulaProjectMaterialStockContractConstraintsByTypedId = null;
        if (calculateWithContractStock is true)
        {
            formulaProjectMaterialStockContractConstraintsByTypedId = recipeMultiblend.MaterialStockConstraints
            .Where(x => x.DimensionId == mappedDimensionId && x.DomainSubTypeName == BestmixStockSubType.Contract.Name)
            .GroupBy(x => x.MaterialTypedId)
            .ToDictionary(
                x => x.Key,
                x => x.ToList());
        }

        // Same ids as Map used for the exported list codes.
        var (ingredientPricelistId, stocklistId, stockPricelistId, contractStocklistId, contractStockPricelistId, forecastListId) = GetForeignListIds(recipeMultiblend, isMultiDimension, dimensionData);

        // The stock cache comes from global data; the contract stock cache and the price cache
        // come from the dimension and are null when dimensionData is null.
        return new RecipeMultiblendMaterialState(
            ingredientPricelistId,
            calculateWithStock,
            stocklistId,
            stockPricelistId,
            calculateWithContractStock,
            contractStocklistId,
            contractStockPricelistId,
            globalFormulaRelatedData.MultiblendStockCache.StocklistSiteValuesBySiteId,
            dimensionData?.MultiblendContractStockCache.StocklistSiteValuesBySiteId,
            dimensionData?.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId,
            formulaProjectMaterialConstraintsByTypedId, formulaProjectMaterialMarketConstraintsByTypedId, formulaProjectMaterialStockConstraintsByTypedId, formulaProjectMaterialStockContractConstraintsByTypedId);
    }

    /// <summary>
    /// In multi-dimension projects every id except the stock list comes from the dimension data,
    /// with the contract stock list taken from its contract stock cache and the forecast list from
    /// its ForecastList; a null dimensionData leaves all of them null except StocklistId. Otherwise
    /// all six come from the project.
    /// </summary>
    private static (int? foreignListDimensionId, int? foreignListStockId, int? foreignListStockPricelistId, int? foreignListContractStockId, int? foreignListContractStockPricelistId, int? foreignListForecastId) GetForeignListIds(RecipeMultiblend recipeMultiblend, bool isMultiDimension, RecipeMultiblendDimensionData? dimensionData)
    {
        if (isMultiDimension)
        {
            return (dimensionData?.IngredientPricelistId, recipeMultiblend.StocklistId, dimensionData?.StockPricelistId, dimensionData?.MultiblendContractStockCache?.Stocklist?.Id, dimensionData?.ContractStockPricelistId, dimensionData?.ForecastList?.Id);
        }

        return (recipeMultiblend.IngredientPricelistId, recipeMultiblend.StocklistId, recipeMultiblend.StockPricelistId, recipeMultiblend.ContractStocklistId, recipeMultiblend.ContractStockPricelistId, recipeMultiblend.ForecastListId);
    }
}
