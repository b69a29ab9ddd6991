using Norrorel.Framework;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Helpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Multiblend;

/// <summary>
/// Applies cached pricelist prices and stock prices to multiblend materials and rows; it reads the
/// caches but never builds them.
/// </summary>
public class RecipeMultiblendMaterialPricesHelper
{
    /// <summary>
    /// Site ID -1 stands for all sites: it never uses a custom pricelist, and its stock constraint
    /// applies on top of each site's own constraint.
    /// </summary>
    private const int _globalSiteId = -1;
    private readonly IBestmixSharedBusinessServices _businessServices;
    private readonly int? _mappedDimensionId;
    private readonly RecipeMultiblendDimensionData _dimensionData;
    private readonly RecipeMultiblend _entity;
    private readonly CostsHelper _costsHelper;

    private RecipeMultiblendMaterialPricesHelper(IBestmixSharedBusinessServices businessServices, int? mappedDimensionId, RecipeMultiblendDimensionData dimensionData, RecipeMultiblend entity, CostsHelper costsHelper)
    {
        _businessServices = businessServices;
        _mappedDimensionId = mappedDimensionId;
        _dimensionData = dimensionData;
        _entity = entity;
        _costsHelper = costsHelper;
    }

    /// <summary>
    /// Creates a new instance of the RecipeMultiblendMaterialPricesHelper with the provided parameters.
    /// </summary>
    /// <param name="businessServices">The business services instance containing caching and other services.</param>
    /// <param name="mappedDimensionId">The mapped dimension identifier for multiblend processing.</param>
    /// <param name="dimensionData">The dimension data containing material metadata.</param>
    /// <param name="entity">The recipe multiblend entity.</param>
    /// <param name="costsHelper">The CostsHelper used for ingredient price calculations.</param>
    /// <returns>A new instance of RecipeMultiblendMaterialPricesHelper.</returns>
    public static RecipeMultiblendMaterialPricesHelper CreateInstance(IBestmixSharedBusinessServices businessServices, int? mappedDimensionId, RecipeMultiblendDimensionData dimensionData, RecipeMultiblend entity, CostsHelper costsHelper)
        => new(businessServices, mappedDimensionId, dimensionData, entity, costsHelper);

    /// <summary>
    /// Builds the unit price converter asynchronously before the CostsHelper, so the result can
    /// only be awaited, not created synchronously.
    /// </summary>
    public static async Task<RecipeMultiblendMaterialPricesHelper> CreateInstance(IBestmixSharedBusinessServices businessServices, int? mappedDimensionId, RecipeMultiblendDimensionData dimensionData, RecipeMultiblend entity)
    {
        UnitConverterPrice unitConverterPrice = await UnitConverterFactory.BuildUnitPriceConverter(businessServices);
        CostsHelper costHelper = new CostsHelper(businessServices, unitConverterPrice);
        return new(businessServices, mappedDimensionId, dimensionData, entity, costHelper);
    }

    /// <summary>
    /// Updates the visual prices on material rows for a given site based on cached pricelist data.
    /// This method reads pre-built price structures from the dimension formula cache and applies
    /// them to the project materials and their associated rows.
    /// </summary>
    /// <param name="materialRows">The collection of material rows to update with prices.</param>
    /// <param name="siteId">The site identifier for which to retrieve prices.</param>
    /// <param name="pricelistId">The pricelist identifier to use for price retrieval. Can be null.</param>
    /// <param name="projectMaterials">The collection of project materials to update with prices.</param>
    /// <remarks>
    /// This method expects that prices have already been built and cached by the caller.
    /// It only reads from the cache and applies the data to materials and rows, it does not build the cache itself.
    /// </remarks>
    public void UpdateMaterialPrices(IEnumerable<IMultiblendMaterialRowWithPriceData> materialRows, int siteId, int? pricelistId, FormulaProjectMaterialCollection projectMaterials)
    {
        // Materials are updated first, because each row copies its price data from the matching
        // material.
        UpdateMaterialPrices(siteId, pricelistId, projectMaterials);
        foreach (var row in materialRows.Where(x => x.SiteId == siteId))
        {
            // The rows were already filtered to this site; the lookup is by material and dimension.
            FormulaProjectMaterial? projectMaterial = projectMaterials.Find(row.MaterialTypedId, isConcentrate: false, _mappedDimensionId);
            if (projectMaterial != null)
            {
                row.SetPriceData(projectMaterial);
            }
        }
    }

    /// <summary>
    /// Updates the visual prices on the project materials for a given site based on cached pricelist data.
    /// This method reads pre-built price structures from the dimension formula cache and applies
    /// them to the project materials.
    /// </summary>
    /// <param name="siteId">The site identifier for which to retrieve prices.</param>
    /// <param name="pricelistId">The pricelist identifier to use for price retrieval. Can be null.</param>
    /// <param name="projectMaterials">The collection of project materials to update with prices.</param>
    /// <remarks>
    /// This method expects that prices have already been built and cached by the caller.
    /// It only reads from the cache and applies the data to materials, it does not build the cache itself.
    /// When no cached prices exist for the site and pricelist, the prices of all materials are cleared.
    /// </remarks>
    public void UpdateMaterialPrices(int siteId, int? pricelistId, FormulaProjectMaterialCollection projectMaterials)
    {
        // Stays true unless a cached price set is found, so any missing link in the chain clears
        // all prices.
        bool useStandardCostsLogic = true;

        // Handle custom pricelists (siteId != -1 AND pricelistId exists)
        if (siteId != _globalSiteId && pricelistId != null)
        {
            ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>? pricesCacheForSiteByPriceListId = _dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId.GetValueForKey(siteId);

            // A null pricelist cannot get here, so GetValueOrDefault returns the real ID.
            ConcurrentDictionary<NorrorelTypedId, PriceData>? prices = pricesCacheForSiteByPriceListId?.GetValueForKey(pricelistId.GetValueOrDefault());
            if (prices != null)
            {
                // Filter to materials belonging to this dimension.
                // For formula projects, DimensionId can be NULL while prices are cached using a matrix dimension key (e.g. DataFlowIndex).
                // Use the mapped dimension so NULL-dimension materials can still receive pricelist-based visual prices.
                IEnumerable<FormulaProjectMaterial> materialsForSite = projectMaterials
                    .Where(x => x.DimensionId == _mappedDimensionId);
                foreach (var material in materialsForSite)
                {
                    // Apply price based on material type
                    PriceData? priceData;
                    double? visualPrice;
                    bool isDefaultPrice;

                    if (material.IsIngredient)
                    {
                        priceData = prices?.GetValueForKey(material.MaterialTypedId);
                        (double? ingredientVisualPrice,  isDefaultPrice) = _costsHelper.ApplyPriceForMissingIngredientPriceIfRequired(pricelistId.GetValueOrDefault(), priceData?.VisualPrice, BestmixDomainType.Recipe.Name);
                        // A missing ingredient price becomes 0 rather than null.
                        visualPrice = ingredientVisualPrice ?? 0;

                        // A real cached price replaces the fallback with the per-product visual
                        // price; a default price keeps the fallback value.
                        if (!isDefaultPrice && priceData != null)
                        {
                            visualPrice = priceData.GetVisualPriceOnProduct();
                        }
                    }
                    else
                    {
                        // Standard material: get price by site
                        ConcurrentDictionary<NorrorelTypedId, PriceData>? standardPricesBySiteAndPriceList = _dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId
                            .GetValueForKey(material.Site?.Id ?? 0)
                            ?.GetValueForKey(pricelistId.GetValueOrDefault());

                        priceData = standardPricesBySiteAndPriceList?.GetValueForKey(material.MaterialTypedId);

                        visualPrice = priceData?.VisualPrice;
                        isDefaultPrice = false;
                    }

                    material.VisualPrice = visualPrice;
                    material.IsPriceDefault = isDefaultPrice;
                    material.IsPriceOverlay = priceData?.IsPriceOverlay ?? false;
                    // Only ingredients are editable; standard material prices come from their
                    // site's pricelist.
                    material.IsPriceReadOnly = !material.IsIngredient;
                    material.IngredientPriceSiteId = priceData?.IngredientPriceSiteId;
                    material.IngredientPriceCustomerId = priceData?.IngredientPriceCustomerId;
                }

                useStandardCostsLogic = false;
            }
        }
        if (useStandardCostsLogic)
        {
            // Standard behavior (no pricelist): clear prices
            foreach (var material in projectMaterials)
            {
                material.VisualPrice = null;
                material.IsPriceDefault = false;
                material.IsPriceOverlay = false;
                material.IsPriceReadOnly = true;
                material.IngredientPriceSiteId = null;
                material.IngredientPriceCustomerId = null;
            }
        }
    }

    /// <summary>
    /// Retrieves the (possibly overwritten) visual price for a given material from a prebuilt price cache.
    /// </summary>
    /// <param name="ingredientPricelistId">The pricelist identifier associated with the formula ingredient (nullable).</param>
    /// <param name="materialTypedId">The typed identifier of the material whose visual price should be returned.</param>
    /// <param name="prices">The concrete price dictionary keyed by material ID.</param>
    /// <returns>
    /// The visual price if present; otherwise <c>null</c> when the material cannot be matched with a price.
    /// </returns>
    /// <remarks>
    /// The method assumes that <paramref name="prices"/> has been populated by the broader cost/pricing
    /// construction routines. It performs a direct lookup and returns the stored <see cref="PriceData.VisualPrice"/>
    /// which may include overwrite or adjusted pricing logic already applied upstream.
    /// </remarks>
    public double? GetMaterialPrice(int? ingredientPricelistId, NorrorelTypedId materialTypedId, ConcurrentDictionary<NorrorelTypedId, PriceData> prices)
    {
        return GetMaterialPrice(_costsHelper, ingredientPricelistId, materialTypedId, prices);
    }

    /// <summary>
    /// Retrieves the (possibly overwritten) visual price for a given material from a prebuilt price cache.
    /// </summary>
    /// <param name="costHelper">The costsHelper that applies additional pricer rules.</param>
    /// <param name="ingredientPricelistId">The pricelist identifier associated with the formula ingredient (nullable).</param>
    /// <param name="materialTypedId">The typed identifier of the material whose visual price should be returned.</param>
    /// <param name="prices">The concrete price dictionary keyed by material ID.</param>
    /// <returns>
    /// The visual price if present; otherwise <c>null</c> when the material cannot be matched with a price.
    /// </returns>
    /// <remarks>
    /// The method assumes that <paramref name="prices"/> has been populated by the broader cost/pricing
    /// construction routines. It performs a direct lookup and returns the stored <see cref="PriceData.VisualPrice"/>
    /// which may include overwrite or adjusted pricing logic already applied upstream.
    /// </remarks>
    public static double? GetMaterialPrice(CostsHelper costHelper, int? ingredientPricelistId, NorrorelTypedId materialTypedId, ConcurrentDictionary<NorrorelTypedId, PriceData> prices)
    {
        // When the material has a price base name, the per-product price is used; otherwise the
        // plain visual price is used.
        var materialPrice = prices.GetValueForKey(materialTypedId);
        var vPrice = string.IsNullOrEmpty(materialPrice?.PriceBaseName) ? materialPrice?.VisualPrice : materialPrice.VisualPriceOnProduct;

        (double? priceResult, bool isDefault) = costHelper.ApplyPriceForMissingIngredientPriceIfRequired(ingredientPricelistId.GetValueOrDefault(), vPrice, BestmixDomainType.Recipe.Name);
        // Records on the cached entry whether the fallback was used, so later readers of the
        // shared cache see the default flag.
        if (materialPrice != null) { materialPrice.IsDefaultPrice = isDefault; }

        return priceResult;
    }

    /// <summary>
    /// Retrieves the (possibly overwritten) visual price for a given material from a prebuilt price cache.
    /// </summary>
    /// <param name="materialTypedId">The typed identifier of the material whose visual price should be returned.</param>
    /// <param name="isDefaultPrices">Optional mapping of material IDs to their default price metadata.</param>
    /// <param name="prices">The concrete price dictionary keyed by material ID.</param>
    /// <returns>
    /// The visual price if present; otherwise <c>null</c> when the material cannot be matched with a price.
    /// </returns>
    /// <remarks>
    /// The method assumes that <paramref name="prices"/> has been populated by the broader cost/pricing
    /// construction routines. It performs a direct lookup and returns the stored <see cref="PriceData.VisualPrice"/>
    /// which may include overwrite or adjusted pricing logic already applied upstream.
    /// </remarks>
    public static (double? Price, bool IsDefaultPrice) GetMaterialPriceTuple(NorrorelTypedId materialTypedId, ConcurrentDictionary<NorrorelTypedId, PriceData>? isDefaultPrices, ConcurrentDictionary<NorrorelTypedId, PriceData> prices)
    {
        var materialPrice = prices.GetValueForKey(materialTypedId);
        var materialIsDefaultPrice = isDefaultPrices?.GetValueForKey(materialTypedId);

        // The default flag comes from a second dictionary; a material not found there counts as
        // not default.
        return (string.IsNullOrEmpty(materialPrice?.PriceBaseName) ? materialPrice?.VisualPrice : materialPrice.VisualPriceOnProduct, materialIsDefaultPrice?.IsDefaultPrice ?? false);
    }
    public static (PriceData? Price, bool IsDefaultPrice) GetMaterialPriceData(NorrorelTypedId materialTypedId, ConcurrentDictionary<NorrorelTypedId, PriceData>? isDefaultPrices, ConcurrentDictionary<NorrorelTypedId, PriceData> prices)
    {
        var materialPrice = prices.GetValueForKey(materialTypedId);
        _ = string.IsNullOrEmpty(materialPrice?.PriceBaseName) ? materialPrice?.VisualPrice : materialPrice.VisualPriceOnProduct;
        var materialIsDefaultPrice = isDefaultPrices?.GetValueForKey(materialTypedId);

        return (materialPrice, materialIsDefaultPrice?.IsDefaultPrice ?? false);
    }

    /// <summary>
    /// Gets stock and price for a material at a specific site with constraint and use flag checks applied.
    /// </summary>
    /// <param name="bestmixStockSubType">The stock subtype (e.g., Available or Ordered).</param>
    /// <param name="stockPricelistId">The pricelist ID to use for stock prices.</param>
    /// <param name="stockValues">The stock values (nullable).</param>
    /// <param name="stockPrices">The stock prices by material ID (nullable).</param>
    /// <param name="priceFactor">The price multiplication factor.</param>
    /// <param name="materialTypedId">The typed ID of the material.</param>
    /// <param name="siteId">The site ID to get stock for.</param>
    /// <param name="firstDimensionId">The first dimension ID.</param>
    /// <param name="materialStockConstraints">The material stock constraints.</param>
    /// <param name="applyUse">Whether to apply the use flag checks (true for visual calculations, false for formula calculations).</param>
    /// <returns>A tuple containing (stockAmount, stockPrice, isUse).</returns>
    public (double StockAmount, double StockPrice, bool IsUse) GetStockAndPriceForSite(
        BestmixStockSubType bestmixStockSubType,
        int? stockPricelistId,
        StockValueCollection? stockValues,
        ConcurrentDictionary<NorrorelTypedId, PriceData>? stockPrices,
        double priceFactor,
        NorrorelTypedId materialTypedId,
        int siteId,
        int firstDimensionId,
        FormulaProjectMaterialStockConstraintCollection materialStockConstraints,
        bool applyUse)
    {
        double stockPrice = 0;
        bool isUse = false;

        // Stock values are keyed by the material ID as a string, without its domain type name.
        var stockAmountAsNullable = stockValues?.GetByDomainKey(materialTypedId.Id.ToString())?.Value;
        double stockAmount = stockAmountAsNullable ?? 0;
        // Price is looked up only when there is stock; the null-forgiving operator depends on
        // stockPrices being set whenever stock values exist, as GetStockDataForSite returns them.
        if (stockAmount != 0)
        {
            var stockPriceAsNullable = GetMaterialPrice(stockPricelistId, materialTypedId, stockPrices!);
            stockPrice = stockPriceAsNullable ?? 0;
        }

        if (stockPrice != 0)
        {
            // The name says constraint, but this value is the mapped dimension ID that forms part
            // of the constraint key.
            var materialStockConstraint = new RecipeMultiblendDimensionHelper(_entity).GetMappedDimensionId(firstDimensionId);

            // It means we have to check for -1 (all sites) as well as for the selected site
            var materialStockConstraintForSite = new FormulaProjectMaterialStockConstraint(materialTypedId.DomainTypeName, materialTypedId.Id, siteId, bestmixStockSubType, materialStockConstraint);
            var formulaProjectMaterialStockConstraint = materialStockConstraints.GetByDomainKey(materialStockConstraintForSite.DomainKey);

            // A missing constraint counts as used.
            isUse = (formulaProjectMaterialStockConstraint?.Use ?? true);
            // Apply constraints and checks
            // If use is not checked, treat material as having no visual stock or price
            if (applyUse && !isUse)
            {
                stockPrice = 0;
            }
            // Apply stock/price rules based on stock constraints
            else if (siteId != -1)
            {
                // Check for global site constraint (-1)
                var materialStockConstraintForGlobalSite = new FormulaProjectMaterialStockConstraint(materialTypedId.DomainTypeName, materialTypedId.Id, -1, bestmixStockSubType, materialStockConstraint);
                var formulaProjectMaterialStockConstraintForGlobalSite = materialStockConstraints.GetByDomainKey(materialStockConstraintForGlobalSite.DomainKey);

                isUse &= (formulaProjectMaterialStockConstraintForGlobalSite?.Use ?? true);

                // Only set to 0 if we're applying use checks and both are false
                if (applyUse && !isUse)
                {
                    stockPrice = 0;
                }
            }
        }

        // Example: amount 50, price 2 and factor 1.1 give (50, 2.2, true); if the price drops to
        // 0, the amount becomes 0 as well.
        if (stockPrice == 0)
        {
            stockAmount = 0;
        }
        else
        {
            stockPrice *= priceFactor;
        }

        return (stockAmount, stockPrice, isUse);
    }

    /// <summary>
    /// Retrieves the visual stock value and visual price for a material at a specific site, including stock constraint and "use" flag checks.
    /// </summary>
    /// <param name="stockPricelistId">The pricelist ID associated with the stock configuration.</param>
    /// <param name="stockValues">
    /// Optional material-stock association structure containing baseline and visual stock quantities.
    /// </param>
    /// <param name="stockPrices">Optional price lookup table keyed by material identifier.</param>
    /// <param name="materialTypedId">The typed material identifier.</param>
    /// <param name="siteId">The site identifier.</param>
    /// <param name="formulaProjectMaterialStockConstraintForSite">
    /// The stock constraint definition for the specific site and material, or <c>null</c> if no stock constraint is defined.
    /// </param>
    /// <param name="formulaProjectMaterialStockConstraintForGlobalSite">
    /// The stock constraint definition for the global site (-1) and material, or <c>null</c> if no stock constraint is defined.
    /// </param>
    /// <returns>
    /// A tuple containing:
    /// visual StockAmount and visual StockPrice.
    /// </returns>
    /// <remarks>
    /// This method uses NEW VISUAL LOGIC:
    /// - Uses VisualValue instead of Value for stock amounts
    /// - Ordered stock calculation is external (requires subtraction of used amounts by caller)
    /// - Visual Price:
    ///  - When stock constraint Use = false, both visualStock and price are set to 0.
    ///  - Stock constraints are always checked (no applyUse parameter - always applies).
    /// </remarks>
    public (double VisualStock, double VisualPrice) GetVisualStockAndPriceForSite(int? stockPricelistId, StockValueCollection? stockValues, ConcurrentDictionary<NorrorelTypedId, PriceData>? stockPrices, NorrorelTypedId materialTypedId, int siteId, FormulaProjectMaterialStockConstraint? formulaProjectMaterialStockConstraintForSite, FormulaProjectMaterialStockConstraint? formulaProjectMaterialStockConstraintForGlobalSite)
    {
        double visualStockPrice = 0;

        // Uses VisualValue rather than Value; ordered stock still has to be reduced by the caller.
        var visualStockAmountAsNullable = stockValues?.GetByDomainKey(materialTypedId.Id.ToString())?.VisualValue;
        double visualStockAmount = visualStockAmountAsNullable ?? 0;

        if (visualStockAmount != 0)
        {
            var visualStockPriceAsNullable = GetMaterialPrice(stockPricelistId, materialTypedId, stockPrices!);
            visualStockPrice = visualStockPriceAsNullable ?? 0;
        }

        if (visualStockPrice != 0)
        {
            // Site-specific constraint check: if constraint exists and Use=false, treat material as having no visual stock or price
            if (formulaProjectMaterialStockConstraintForSite?.Use == false)
            {
                visualStockPrice = 0;
            }
            // Global constraint check (-1): if constraint exists and Use=false, treat material as having no visual stock or price
            else if (siteId != -1 && formulaProjectMaterialStockConstraintForGlobalSite?.Use == false)
            {
                visualStockPrice = 0;
            }
        }

        // A zero price always zeroes the amount, so stock and price come out together or not at
        // all.
        if (visualStockPrice == 0)
        {
            visualStockAmount = 0;
        }

        return (visualStockAmount, visualStockPrice);
    }

    /// <summary>
    /// Retrieves the stock values and prices for the specified site and pricelist.
    /// Reads from the prebuilt cache (via <see cref="StocklistSiteValues"/>).
    /// </summary>
    /// <param name="siteId">The site ID to get stock data for.</param>
    /// <param name="stockPricelistId">The pricelist ID for stock prices.</param>
    /// <param name="stocklistSiteValuesBySiteId">Stocklist info and stock values and stock prices per site.</param>
    /// <param name="pricesCacheBySiteAndPriceListId">The cached prices per site and pricelist.</param>
    /// <returns> A tuple containing the stock values dictionary and stock prices dictionary. Returns null values if no stock pricelist is configured.</returns>
    public (StockValueCollection? StockValues, ConcurrentDictionary<NorrorelTypedId, PriceData>? StockPrices) GetStockDataForSite(int siteId, int? stockPricelistId, Dictionary<int, StocklistSiteValues> stocklistSiteValuesBySiteId, ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>> pricesCacheBySiteAndPriceListId)
    {
        StockValueCollection? stockValues;
        ConcurrentDictionary<NorrorelTypedId, PriceData>? stockPrices;

        // Check if we have stockPricelistId and if the cache was prebuilt
        if (stockPricelistId != null
            && stocklistSiteValuesBySiteId != null
            && stocklistSiteValuesBySiteId.Any())
        {
            // Use prebuilt cached stock values and prices for the selected site and stock pricelist
            stockValues = stocklistSiteValuesBySiteId.GetValueForKey(siteId)?.StockValues;
            stockPrices = pricesCacheBySiteAndPriceListId.GetValueForKey(siteId)?.GetValueForKey(stockPricelistId.Value);

            // If cache data is empty (no stock items or no prices), clear both
            if (stockValues == null || !stockValues.Any() || stockPrices == null || !stockPrices.Any())
            {
                stockValues = null;
                stockPrices = null;
            }
        }
        else
        {
            // No stock pricelist configured, clear both
            stockValues = null;
            stockPrices = null;
        }

        return (stockValues,stockPrices);
    }
}
