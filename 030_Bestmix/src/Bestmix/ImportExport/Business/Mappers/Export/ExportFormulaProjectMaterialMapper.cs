/*
 * Builds the export record for one formula-project material. It resolves the material's codes by
 * kind, optionally lists the parent formulas that use it, and for multiblend projects attaches
 * consumption, market, stock and contract-stock constraints. Map drives the work and returns null
 * as soon as a code lookup fails or a material type is not handled, so a caller gets either a full
 * record or nothing. For multiblend, TryGetConstraintsForMaterialAndSite picks the source
 * constraints for one site id, where -1 means the global site. MapToExportConstraints then
 * converts them, using AddToConsumptionAndPriceList and CalculateAveragePrice to derive a
 * consumption-weighted average price.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Business.Helpers;
using Bestmix.ImportExport.Business.Helpers;
using Bestmix.ImportExport.Business.Mappers.Export.Dtos;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain;

namespace Bestmix.ImportExport.Business.Mappers.Export;

/// <summary>
/// Stateless mapper: everything it reads or looks up comes in through parameters, so calls for
/// different materials do not affect one another.
/// </summary>
public static class ExportFormulaProjectMaterialMapper
{
    /// <summary>
    /// Returns null when the material, or any of its parent formulas, has an unhandled type name or
    /// fails code resolution. The calculate flags only shape the multiblend constraint sections.
    /// mainFormulasByRecipeId must contain the recipe ids listed in projectMaterial.Formulas for
    /// parents to be exported.
    /// </summary>
    public static async Task<ImportExportFormulaProjectMaterial?> Map(ImportExportProjectType projectType, string projectCode, FormulaProjectMaterial projectMaterial, Configuration configuration, ExportHelper exportHelper, Func<CodeInfo, bool> isValidAndLog, Action<string, string, NorrorelTranslateToken> log, RecipeMultiblendMaterialPricesHelper recipeMultiblendMaterialPricesHelper, bool formulateAsConcentrate, bool calculateWithStock, bool calculateWithContractStock, bool calculateWithBinAllocation, bool calculateWithTransfer, bool isBatchProject, bool isMultiSite, bool isMultiDimension, bool exportPrices, RecipeMultiblendMaterialState multiblendMaterialState, Dictionary<int, FormulaData> mainFormulasByRecipeId, int? mappedDimensionId, IBestmixSharedBusinessServices businessServices)
    {
        var exportMaterial = new ImportExportFormulaProjectMaterial();
        exportMaterial.MaterialTypeName = projectMaterial.MaterialTypeName;
        // When formulateAsConcentrate is false, IsConcentrate keeps the default of the new export
        // object rather than the project value.
        if (formulateAsConcentrate)
            exportMaterial.IsConcentrate = projectMaterial.IsConcentrate;
        // Only the three type names below are exported; any other name drops the material by
        // returning null before anything else is mapped.
        switch (projectMaterial.MaterialTypeName)
        {
            case "Recipe":
                // SetFormulaCodes writes each code through the setter lambdas and returns false on
                // failure, and the material is then dropped.
                if (!await exportHelper.SetFormulaCodes<ListRecipe>(code => exportMaterial.MaterialCode = code, customerCode => exportMaterial.MaterialCustomerCode = customerCode, siteCode => exportMaterial.MaterialSiteCode = siteCode, version => exportMaterial.MaterialVersion = version, projectMaterial.Id, isValidAndLog, configuration.Settings))
                    return null;
                break;

            case "Product":
                // For a product, the cached list product gives its product master id, and the
                // codes are read from that product master.
                var productMasterId = businessServices.ListObjectCache.Get<ListProduct>(projectMaterial.Id).ProductMasterId;
                // The version lambda ignores what the helper passes in and stores the version held
                // on the project material itself.
                if (!await exportHelper.SetFormulaCodes<ListProductMaster>(code => exportMaterial.MaterialCode = code, customerCode => exportMaterial.MaterialCustomerCode = customerCode, siteCode => exportMaterial.MaterialSiteCode = siteCode, _ => exportMaterial.MaterialVersion = projectMaterial.Version, productMasterId, isValidAndLog, configuration.Settings))
                    return null;
                break;

            case "Ingredient":
                // Ingredients get only a code and a customer code; MaterialSiteCode and
                // MaterialVersion stay unset.
                if (!await exportHelper.SetCodeAndCustomerCode<ListIngredient>(code => exportMaterial.MaterialCode = code, customerCode => exportMaterial.MaterialCustomerCode = customerCode, projectMaterial.Id, isValidAndLog, configuration.Settings))
                    return null;
                break;

            default:
                return null;
        }
        exportMaterial.MaterialDescription = projectMaterial.MaterialDescription;
        string mainFormulaTypeName;
        // Any project type other than the three listed throws NotImplementedException, even though
        // the material codes were already resolved above.
        switch (projectType)
        {
            case ImportExportProjectType.RationBatchProject:
                mainFormulaTypeName = BestmixDomainType.Ration.Name;
                break;

            case ImportExportProjectType.RecipeBatchProject:
            case ImportExportProjectType.RecipeMultiblend:
                mainFormulaTypeName = BestmixDomainType.Recipe.Name;
                break;

            default:
                throw new NotImplementedException($"{nameof(ImportExportProjectType)} {projectType}");
        }
        // A null mappedDimensionId also passes this test, because a null int? never equals -1;
        // only an explicit -1 skips the parent formulas.
        if (mappedDimensionId != -1)
        {
            exportMaterial.ParentFormulas = new List<ImportExportFormulaProjectParentFormula>();
            // Each entry in Formulas is a recipe id; an id with no main formula in the dictionary
            // (null) is skipped silently rather than failing the material.
            foreach (var parentRecipeId in projectMaterial.Formulas)
            {
                var mainFormula = mainFormulasByRecipeId.GetValueForKey(parentRecipeId);
                if (mainFormula == null)
                    continue;
                var exportParentFormula = new ImportExportFormulaProjectParentFormula();
                // The parent's type comes from the main formula's typed id, not from the id key,
                // so a parent can be a recipe or a product.
                exportParentFormula.MaterialTypeName = mainFormula.Model.TypedId.DomainTypeName;
                switch (exportParentFormula.MaterialTypeName)
                {
                    case "Recipe":
                        // A failed parent lookup returns null for the whole material, not only for
                        // this parent, so one bad parent discards everything mapped so far.
                        if (!await exportHelper.SetFormulaCodes<ListRecipe>(code => exportParentFormula.MaterialCode = code, customerCode => exportParentFormula.MaterialCustomerCode = customerCode, siteCode => exportParentFormula.MaterialSiteCode = siteCode, version => exportParentFormula.MaterialVersion = version, mainFormula.Id, isValidAndLog, configuration.Settings))
                            return null;
                        break;

                    case "Product":
                        var productMasterId = businessServices.ListObjectCache.Get<ListProduct>(mainFormula.Id).ProductMasterId;
                        // As for the material itself, product codes come from the product master,
                        // while the version comes from the main formula's list formula.
                        if (!await exportHelper.SetFormulaCodes<ListProductMaster>(code => exportParentFormula.MaterialCode = code, customerCode => exportParentFormula.MaterialCustomerCode = customerCode, siteCode => exportParentFormula.MaterialSiteCode = siteCode, _ => exportParentFormula.MaterialVersion = mainFormula.Model.ListFormula.Version, productMasterId, isValidAndLog, configuration.Settings))
                            return null;
                        break;

                    default:
                        // A parent of any type other than Recipe or Product also drops the whole
                        // material.
                        return null;
                }
                exportParentFormula.MaterialDescription = mainFormula.Model.ListFormula.DescriptionText;
                exportMaterial.ParentFormulas.Add(exportParentFormula);
            }
        }
        // Constraint sections are exported only for multiblend projects; batch projects stop after
        // codes and parents.
        if (projectType == ImportExportProjectType.RecipeMultiblend)
        {
            // The calculate flags are packed into tab options, and GetTabUsages turns them into
            // per-tab usages that decide which sections exist and how consumption is interpreted.
            var tabOptions = new TabUsageOptions { ApplyBinAllocation = calculateWithBinAllocation, ApplyStock = calculateWithStock, ApplyContractStock = calculateWithContractStock, ApplyTransfer = calculateWithTransfer, IsBatchProject = isBatchProject, IsMultiDimension = isMultiDimension };
            var tabUsages = RecipeMultiblendMaterialsHelper.GetTabUsages(tabOptions);
            // Consumption is always created with an empty site list. Market, Stock and
            // ContractStock are created only when their tab is visible and stay null otherwise,
            // which is why every later assignment checks them for null.
            exportMaterial.Consumption = new ImportExportFormulaProjectMaterialConsumption { Sites = new List<ImportExportFormulaProjectGlobalConsumptionConstraintForSite>() };
            if (tabUsages.MarketUsage.IsVisible())
                exportMaterial.Market = new ImportExportFormulaProjectMaterialMarket { Sites = new List<ImportExportFormulaProjectGlobalMarketConstraintForSite>() };
            if (tabUsages.StockUsage.IsVisible())
                exportMaterial.Stock = new ImportExportFormulaProjectMaterialStock { Sites = new List<ImportExportFormulaProjectGlobalStockConstraintForSite>() };
            if (tabUsages.ContractStockUsage.IsVisible())
                exportMaterial.ContractStock = new ImportExportFormulaProjectMaterialContractStock { Sites = new List<ImportExportFormulaProjectGlobalContractStockConstraintForSite>() };
            // Each lookup by material typed id yields that material's constraint list across
            // sites, with SiteId -1 marking the global entry.
            var globalConsumptionConstraints = multiblendMaterialState.MaterialConsumptionConstraintsByMaterial?.GetValueForKey(projectMaterial.MaterialTypedId);
            var globalMarketConstraints = multiblendMaterialState.MaterialMarketConstraintsByMaterial.GetValueForKey(projectMaterial.MaterialTypedId);
            var globalStockConstraints = multiblendMaterialState.MaterialStockConstraintsByMaterial?.GetValueForKey(projectMaterial.MaterialTypedId);
            var globalContractStockConstraints = multiblendMaterialState.MaterialContractStockConstraintsByMaterial?.GetValueForKey(projectMaterial.MaterialTypedId);
            // Minimum total consumption weight for an average price; CalculateAveragePrice returns
            // null below it.
            var tol = 0.00001;
            // The global pass with site id -1 runs only for multi-site projects and fills the
            // GlobalSite slots before the per-site pass.
            if (isMultiSite)
            {
                if (!TryGetConstraintsForMaterialAndSite(projectCode, projectMaterial.MaterialTypedId, log, calculateWithStock, calculateWithContractStock, mappedDimensionId, globalConsumptionConstraints, globalMarketConstraints, globalStockConstraints, globalContractStockConstraints, -1, out var constraints))
                {
                    return null;
                }
                var (exportConsumptionConstraint, exportMarketConstraint, exportStockConstraint, exportContractStockConstraint) = await MapToExportConstraints(configuration, projectMaterial.MaterialTypedId, exportHelper, isValidAndLog, multiblendMaterialState, mappedDimensionId, -1, constraints, tabUsages.ConsumptionUsage, tabUsages.StockUsage, tabUsages.ContractStockUsage, recipeMultiblendMaterialPricesHelper, exportPrices, tol);
                if (exportConsumptionConstraint != null)
                    exportMaterial.Consumption.GlobalSite = exportConsumptionConstraint;
                if (exportMaterial.Market != null && exportMarketConstraint != null)
                    exportMaterial.Market.GlobalSite = exportMarketConstraint;
                if (exportMaterial.Stock != null && exportStockConstraint != null)
                    exportMaterial.Stock.GlobalSite = exportStockConstraint;
                if (exportMaterial.ContractStock != null && exportContractStockConstraint != null)
                    exportMaterial.ContractStock.GlobalSite = exportContractStockConstraint;
            }
            // Per-site entries are driven only by the site ids of the market constraints,
            // excluding the global -1. A site that has stock or consumption constraints but no
            // market constraint therefore gets no per-site entry.
            if (globalMarketConstraints.IsNotNullOrEmpty())
                foreach (var siteId in from x in globalMarketConstraints
                                       select x.SiteId into siteId
                                       where siteId != -1
                                       select siteId)
                {
                    if (!TryGetConstraintsForMaterialAndSite(projectCode, projectMaterial.MaterialTypedId, log, calculateWithStock, calculateWithContractStock, mappedDimensionId, globalConsumptionConstraints, globalMarketConstraints, globalStockConstraints, globalContractStockConstraints, siteId, out var constraints))
                    {
                        return null;
                    }
                    var (exportConsumptionConstraint, exportMarketConstraint, exportStockConstraint, exportContractStockConstraint) = await MapToExportConstraints(configuration, projectMaterial.MaterialTypedId, exportHelper, isValidAndLog, multiblendMaterialState, mappedDimensionId, siteId, constraints, tabUsages.ConsumptionUsage, tabUsages.StockUsage, tabUsages.ContractStockUsage, recipeMultiblendMaterialPricesHelper, exportPrices, tol);
                    // Each exported constraint that is not null is appended in market-constraint
                    // order, so the site lists of the sections can differ in length when some
                    // mappings yield null.
                    if (exportConsumptionConstraint != null)
                        exportMaterial.Consumption.Sites.Add(exportConsumptionConstraint);
                    if (exportMaterial.Market != null && exportMarketConstraint != null)
                        exportMaterial.Market.Sites.Add(exportMarketConstraint);
                    if (exportMaterial.Stock != null && exportStockConstraint != null)
                        exportMaterial.Stock.Sites.Add(exportStockConstraint);
                    if (exportMaterial.ContractStock != null && exportContractStockConstraint != null)
                        exportMaterial.ContractStock.Sites.Add(exportContractStockConstraint);
                }
        }
        return exportMaterial;
    }

    /// <summary>
    /// For one site id, picks the single matching constraint from each list, with null when none
    /// match. SingleOrDefault throws InvalidOperationException if two constraints match the same
    /// site and subtype. Market is always looked up, while consumption, stock and contract stock
    /// are only looked up when stock or contract-stock calculation is on.
    /// </summary>
    private static bool TryGetConstraintsForMaterialAndSite(string projectCode, NorrorelTypedId materialTypedId, Action<string, string, NorrorelTranslateToken> log, bool calculateWithStock, bool calculateWithContractStock, int? mappedDimensionId, List<FormulaProjectMaterialConstraint>? globalConsumptionConstraints, List<FormulaProjectMaterialMarketConstraint> globalMarketConstraints, List<FormulaProjectMaterialStockConstraint>? globalStockConstraints, List<FormulaProjectMaterialStockConstraint>? globalContractStockConstraints, int siteId, out MaterialConstraintsForSites constraints)
    {
        FormulaProjectMaterialConstraint? consumptionConstraintForSite = null;
        FormulaProjectMaterialMarketConstraint? marketConstraintForSite = null;
        FormulaProjectMaterialStockConstraint? stockConstraintForSite = null;
        FormulaProjectMaterialStockConstraint? stockConstraintForGlobalSite = null;
        FormulaProjectMaterialStockConstraint? contractStockConstraintForSite = null;
        FormulaProjectMaterialStockConstraint? contractStockConstraintForGlobalSite = null;

        // The market constraint is needed in both consumption modes of MapToExportConstraints, so
        // it is fetched regardless of the calculate flags.
        marketConstraintForSite = globalMarketConstraints?.SingleOrDefault(x => x.SiteId == siteId);
        if (calculateWithStock || calculateWithContractStock)
        {
            // Without stock or contract-stock calculation this stays null, and the consumption
            // branch of MapToExportConstraints then exports no consumption constraint.
            consumptionConstraintForSite = globalConsumptionConstraints?.SingleOrDefault(x => x.SiteId == siteId);
            // Stock constraints apply only to ingredients; for recipes and products both stock
            // slots stay null.
            if (calculateWithStock && materialTypedId.IsIngredient())
            {
                // Stock and contract-stock lists are filtered by subtype name, so a list holding
                // both kinds still yields at most one match of each per site.
                stockConstraintForSite = globalStockConstraints?.SingleOrDefault(x => x.SiteId == siteId && x.DomainSubType.Name == BestmixStockSubType.Stock.Name);
                // The global-site stock constraint is fetched alongside the site one and later
                // passed to GetVisualStockAndPriceForSite; when siteId is -1 both slots hold the
                // same entry.
                stockConstraintForGlobalSite = globalStockConstraints?.SingleOrDefault(x => x.SiteId == -1 && x.DomainSubType.Name == BestmixStockSubType.Stock.Name);
            }
            if (calculateWithContractStock && materialTypedId.IsIngredient())
            {
                contractStockConstraintForSite = globalContractStockConstraints?.SingleOrDefault(x => x.SiteId == siteId && x.DomainSubType.Name == BestmixStockSubType.Contract.Name);
                contractStockConstraintForGlobalSite = globalContractStockConstraints?.SingleOrDefault(x => x.SiteId == -1 && x.DomainSubType.Name == BestmixStockSubType.Contract.Name);
            }
        }
        constraints = new MaterialConstraintsForSites(consumptionConstraintForSite, marketConstraintForSite, stockConstraintForSite, stockConstraintForGlobalSite, contractStockConstraintForSite, contractStockConstraintForGlobalSite);
        return true;
    }

    /// <summary>
    /// Converts one site's source constraints into export constraints according to
    /// consumptionUsage. In market mode, only the market constraint is exported, as a consumption
    /// constraint. In consumption mode, market, stock and contract stock are exported and then the
    /// consumption constraint, priced with their weighted average. If the usage is neither, all
    /// four results are null.
    /// </summary>
    private static async Task<ExportMaterialConstraintsForSites> MapToExportConstraints(Configuration configuration, NorrorelTypedId materialTypedId, ExportHelper exportHelper, Func<CodeInfo, bool> isValidAndLog, RecipeMultiblendMaterialState materialState, int? mappedDimensionId, int siteId, MaterialConstraintsForSites constraints, RecipeMultiblendMaterialTabUsage consumptionUsage, RecipeMultiblendMaterialTabUsage stockUsage, RecipeMultiblendMaterialTabUsage contractStockUsage, RecipeMultiblendMaterialPricesHelper recipeMultiblendMaterialPricesHelper, bool exportPrices, double tol)
    {
        ImportExportFormulaProjectGlobalConsumptionConstraintForSite? exportConsumptionConstraint = null;
        ImportExportFormulaProjectGlobalMarketConstraintForSite? exportMarketConstraint = null;
        ImportExportFormulaProjectGlobalStockConstraintForSite? exportStockConstraint = null;
        ImportExportFormulaProjectGlobalContractStockConstraintForSite? exportContractStockConstraint = null;
        if (consumptionUsage.IsMarket())
        {
            double? marketPrice = null;
            if (constraints.MarketConstraintForSite != null)
            {
                // Prices are looked up only for a concrete site; the global -1 entry is always
                // exported without a market price.
                if (exportPrices && siteId != -1)
                {
                    // Site, then price list id (0 when none is set), then prices. A missing level
                    // falls back to an empty dictionary, so GetMaterialPrice always receives a
                    // collection.
                    var prices = materialState.PricesBySiteAndPriceListId.GetValueForKey(siteId)?.GetValueForKey(materialState.IngredientPricelistId ?? 0) ?? new ConcurrentDictionary<NorrorelTypedId, PriceData>();
                    marketPrice = recipeMultiblendMaterialPricesHelper.GetMaterialPrice(materialState.IngredientPricelistId, constraints.MarketConstraintForSite.MaterialTypedId, prices);
                }
                // This call passes true for the third argument, where the consumption-mode call
                // further down passes false.
                exportConsumptionConstraint = await ExportFormulaProjectGlobalConsumptionConstraintMapper.Map(constraints.MarketConstraintForSite, marketPrice, true, exportPrices, configuration, exportHelper, isValidAndLog);
            }
        }
        else if (consumptionUsage.IsConsumption())
        {
            double? marketPrice = null;
            if (constraints.MarketConstraintForSite != null)
            {
                if (exportPrices && siteId != -1)
                {
                    var prices = materialState.PricesBySiteAndPriceListId.GetValueForKey(siteId)?.GetValueForKey(materialState.IngredientPricelistId ?? 0) ?? new ConcurrentDictionary<NorrorelTypedId, PriceData>();
                    marketPrice = recipeMultiblendMaterialPricesHelper.GetMaterialPrice(materialState.IngredientPricelistId, constraints.MarketConstraintForSite.MaterialTypedId, prices);
                }
                exportMarketConstraint = await ExportFormulaProjectGlobalMarketConstraintMapper.Map(constraints.MarketConstraintForSite, marketPrice, exportPrices, configuration, exportHelper, isValidAndLog);
            }
            var isIngredient = materialTypedId.IsIngredient();
            // Collects (consumption, price) pairs from the market, stock and contract-stock
            // exports to weight the consumption constraint's price; pairs missing either value are
            // left out.
            var consumptionPriceList = new List<(double weight, double price)>();
            AddToConsumptionAndPriceList(consumptionPriceList, exportMarketConstraint?.Consumption, marketPrice);
            // Stock, contract stock and the consumption constraint are all handled only inside
            // this block, so a hidden stock tab also suppresses contract stock and the consumption
            // constraint.
            if (stockUsage.IsVisible())
            {
                double? stock = null;
                double? stockPrice = null;
                if (isIngredient && constraints.StockConstraintForSite != null)
                {
                    // For the global site, stock and price stay null and the stock constraint is
                    // exported without them.
                    if (siteId != -1)
                    {
                        var (stockValues, stockPrices) = recipeMultiblendMaterialPricesHelper.GetStockDataForSite(siteId, materialState.StockPricelistId, materialState.StocklistSiteValuesBySiteId, materialState.PricesBySiteAndPriceListId);
                        if (stockValues != null && stockPrices != null)
                        {
                            var (stockValue, stockPriceValue) = recipeMultiblendMaterialPricesHelper.GetVisualStockAndPriceForSite(materialState.StockPricelistId, stockValues, stockPrices, constraints.StockConstraintForSite.MaterialTypedId, siteId, constraints.StockConstraintForSite, constraints.StockConstraintForGlobalSite);
                            // Stock is taken only when both the stock value and its price are
                            // non-zero; otherwise both stay null. Contract stock below only
                            // requires a non-zero value.
                            if (stockValue != 0 && stockPriceValue != 0)
                            {
                                stock = stockValue;
                                // The stock amount is exported even without prices, but the price
                                // only when exportPrices is set, so stock then adds no pair to the
                                // average.
                                if (exportPrices)
                                {
                                    stockPrice = stockPriceValue;
                                }
                            }
                        }
                    }
                    exportStockConstraint = await ExportFormulaProjectGlobalStockConstraintMapper.Map(constraints.StockConstraintForSite, stockPrice, stock, exportPrices, configuration, exportHelper, isValidAndLog);
                    AddToConsumptionAndPriceList(consumptionPriceList, exportStockConstraint?.Consumption, stockPrice);
                }
                // Contract stock needs its own tab visible, an ingredient material and a site
                // contract-stock constraint.
                if (contractStockUsage.IsVisible() & isIngredient && constraints.ContractStockConstraintForSite != null)
                {
                    double? contractStock = null;
                    double? contractStockPrice = null;
                    if (siteId != -1)
                    {
                        var (contractStockValues, contractStockPrices) = recipeMultiblendMaterialPricesHelper.GetStockDataForSite(siteId, materialState.ContractStockPricelistId, materialState.ContractStocklistSiteValuesBySiteId, materialState.PricesBySiteAndPriceListId);
                        if (contractStockValues != null && contractStockPrices != null)
                        {
                            var (contractStockValue, contractStockPriceValue) = recipeMultiblendMaterialPricesHelper.GetVisualStockAndPriceForSite(materialState.ContractStockPricelistId, contractStockValues, contractStockPrices, constraints.ContractStockConstraintForSite.MaterialTypedId, siteId, constraints.ContractStockConstraintForSite, constraints.ContractStockConstraintForGlobalSite);
                            // A zero price with a non-zero contract stock still sets the price
                            // when exporting prices, so it can pull the average down.
                            if (contractStockValue != 0)
                            {
                                contractStock = contractStockValue;
                                if (exportPrices)
                                    contractStockPrice = contractStockPriceValue;
                            }
                        }
                    }
                    exportContractStockConstraint = await ExportFormulaProjectGlobalContractStockConstraintMapper.Map(constraints.ContractStockConstraintForSite, contractStockPrice, contractStock, exportPrices, configuration, exportHelper, isValidAndLog);
                    AddToConsumptionAndPriceList(consumptionPriceList, exportContractStockConstraint?.Consumption, contractStockPrice);
                }
                double? averagePrice = null;
                if (constraints.ConsumptionConstraintForSite != null)
                {
                    // An average is computed only with prices exported, for a concrete site, for
                    // an ingredient and with at least one priced pair; otherwise the consumption
                    // constraint is exported with a null price.
                    if (exportPrices && siteId != -1 && isIngredient && consumptionPriceList.Count > 0)
                    {
                        averagePrice = CalculateAveragePrice(consumptionPriceList, tol);
                    }
                    exportConsumptionConstraint = await ExportFormulaProjectGlobalConsumptionConstraintMapper.Map(constraints.ConsumptionConstraintForSite, averagePrice, false, exportPrices, configuration, exportHelper, isValidAndLog);
                }
            }
        }
        return new ExportMaterialConstraintsForSites(exportConsumptionConstraint, exportMarketConstraint, exportStockConstraint, exportContractStockConstraint);
    }

    /// <summary>
    /// Adds a pair only when both values are present, so unpriced or unconsumed sources never
    /// weight the average.
    /// </summary>
    private static void AddToConsumptionAndPriceList(List<(double weight, double price)> list, double? consumption, double? price)
    {
        if (price != null && consumption != null)
            list.Add((consumption.Value, price.Value));
    }

    /// <summary>
    /// Consumption-weighted mean price. For example, (100, 2.0) and (300, 3.0) give a total weight
    /// of 400 and a weighted sum of 200 + 900 = 1100, so the average is 2.75. A total weight below
    /// tol, including zero, returns null instead of dividing by it.
    /// </summary>
    private static double? CalculateAveragePrice(List<(double weight, double price)> weightedList, double tol)
    {
        double? averagePrice = null;
        var totalWeight = weightedList.Sum(x => x.weight);
        if (totalWeight >= tol)
        {
            averagePrice = weightedList.Sum(x => x.price * x.weight) / totalWeight;
        }
        return averagePrice;
    }
}
