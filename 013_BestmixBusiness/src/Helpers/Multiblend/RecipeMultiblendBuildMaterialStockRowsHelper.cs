/*
 * Builds the row collections behind the multiblend material stock tables: an overview of
 * ingredient stock per site, a per-site detail for one material across dimensions, and a detail of
 * stock transfer constraints for one material. Each builder awaits the shared state's optimization
 * sync before reading dimension data, then decides which dimension or dimensions to show. The
 * overview and per-site builders pair each material and site with a stock constraint from
 * RecipeMultiblendMaterialsHelper, which it finds or creates, together with a visual stock or
 * price value. The stock sub type picks the data source: Stock reads the global multiblend stock
 * cache and stock pricelist, and Contract reads the dimension's contract stock cache and contract
 * pricelist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.Helpers.Multiblend;

/// <summary>
/// Holds no state of its own; everything comes in through the parameters, mainly the shared state
/// and the entity.
/// </summary>
public static class RecipeMultiblendBuildMaterialStockRowsHelper
{
    /// <summary>
    /// Produces, for each main-level ingredient, an aggregate row under site id -1 and then one row
    /// per site of its participating parent recipes. When production comparison is active, rows are
    /// added after these for ingredients that appear only in product consumption.
    /// </summary>
    public static async Task<RecipeMultiblendMaterialStockOverviewRowCollection> BuildOverviewRows(
        BestmixStockSubType stockType,
        SharedFunctionExecutors.IBestmixSharedBusinessServices businessServices,
        RecipeMultiblendSharedState sharedState,
        RecipeMultiblend entity,
        RecipeMultiblendBuildMaterialStockRowsArg buildRowsArg)
    {
        // A solution counts as available unless results were loaded and are not in use. For
        // example, status Loaded with UsesLoadedResults false gives false, which turns off the
        // production consumption lookup below.
        bool solutionAvailable = sharedState.ProjectOptimizationStatus != BestmixFormulaOptimizationStatus.Loaded || sharedState.UsesLoadedResults;
        var dataLanguageId = buildRowsArg.DataLanguageId;

        var result = new RecipeMultiblendMaterialStockOverviewRowCollection();
        var materialsHelper = new RecipeMultiblendMaterialsHelper(businessServices, sharedState, entity);

        // Calculate min-max values for this table
        var c = await UnitConverterFactory.BuildUnitConsumptionConverter(businessServices);
        // The visual min and max values are computed with the consumption unit converter on the
        // stock constraints. Transfer constraints get the same treatment only when the entity
        // calculates with transfer.
        materialsHelper.CalculateMinMaxVisualValues<FormulaProjectMaterialStockConstraint>(entity.MaterialStockConstraints, c);
        if (entity.CalculateWithTransfer)
        {
            materialsHelper.CalculateMinMaxVisualValues<FormulaProjectMaterialStockTransferConstraint>(entity.MaterialStockTransferConstraints, c);
        }

        // Awaited before any dimension data or main formulas are read below, so those reads use
        // the synchronized state.
        await sharedState.SyncDataForOptimization();
        // A dimension id in the argument takes precedence over the shared state's current
        // dimension.
        int currentDimensionId = buildRowsArg.DimensionId ?? sharedState.CurrentDimensionId;
        var dimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);
        // Note: We don't use GetSiteSequenceFormulasWithProduction here, because recipes will overwrite production records, which could
        // affect the stock calculation.
        List<FormulaData> mainFormulas = sharedState.Dimensions.GetMainFormulasWithoutSyncData(entity, currentDimensionId);
        // Get the site id of each main recipe
        var siteIdsByRecipeId = mainFormulas.ToDictionary(f => f.RecipeId, f => f.SiteId);

        // Starts empty, so for a stock type other than Stock or Contract no site stock values are
        // available to the lookups below.
        Dictionary<int, StocklistSiteValues> stocklistSiteValuesBySiteId = new Dictionary<int, StocklistSiteValues>();
        switch (stockType.Name)
        {
            case nameof(BestmixStockSubType.Stock):
                stocklistSiteValuesBySiteId = sharedState.GlobalFormulaRelatedData.MultiblendStockCache.StocklistSiteValuesBySiteId;
                break;
            case nameof(BestmixStockSubType.Contract):
                stocklistSiteValuesBySiteId = dimensionData.MultiblendContractStockCache.StocklistSiteValuesBySiteId;
                break;
        }

        // The forecast list of the chosen dimension decides which main recipes take part in this
        // period.
        var forecastHelper = new MultiblendForecastHelper(entity, dimensionData.ForecastList);
        // Get all recipe ids that are processed during this time period (formulas that are produced before this time period
        // will not be loaded)
        var recipeIdsThatParticipate = forecastHelper.GetMainRecipeIdsThatParticipate(currentDimensionId);
        // Maps each material typed id to the recipes and sites that use it in this dimension; only
        // the values are used below.
        Dictionary<NorrorelTypedId, RecipeMultiblendMaterialForDimension> recipesAndSitesByMaterialTypedId = await materialsHelper.GetRecipesAndSitesByMaterialTypedId(currentDimensionId);
        var dimensionHelper = new RecipeMultiblendDimensionHelper(entity);
        // The mapped id is what constraints and rows are keyed on, while the unmapped id is used
        // for dimension data, consumption and previous-solution lookups.
        var mappedDimensionId = dimensionHelper.GetMappedDimensionId(currentDimensionId);
        // Stays null when the entity does not compare with the previous solution or the stock type
        // is neither Stock nor Contract.
        Dictionary<int, Dictionary<NorrorelTypedId, double?>>? previousSolutionConsumptionByMaterialTypedIdBySiteId = null;
        if (entity.CompareWithPreviousSolution)
        {
            switch (stockType.Name)
            {
                case nameof(BestmixStockSubType.Stock):
                    previousSolutionConsumptionByMaterialTypedIdBySiteId = sharedState.PreviousSolutionData.PreviousSolutionMaterials.MaterialsStockConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId.GetValueForKey(currentDimensionId);
                    break;
                case nameof(BestmixStockSubType.Contract):
                    previousSolutionConsumptionByMaterialTypedIdBySiteId = sharedState.PreviousSolutionData.PreviousSolutionMaterials.MaterialsContractStockConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId.GetValueForKey(currentDimensionId);
                    break;
            }
        }

        // Whether production comparison applies depends on both the user's permissions and the
        // entity.
        bool compareWithProduction = RecipeMultiblendDataHelper.CheckCompareWithProduction(businessServices.Context.Permissions, entity);
        Dictionary<NorrorelTypedId, Dictionary<int, double?>> visualProductConsumptionBySiteIdByMaterialTypedId;
        // Show consumption per site, as opposed to difference.
        // This is because product consumption should be visible at this location where consumption is expected,
        // whereas the product difference should be visible at a different place (for example a silo on site)
        if (compareWithProduction && solutionAvailable)
        {
            // Consumption is keyed by material typed id and then by site id.
            visualProductConsumptionBySiteIdByMaterialTypedId = await materialsHelper.GetMaterialConsumptionByFormulaTypedIdByCachedModelDimensionIdAsync(currentDimensionId);
        }
        else
        {
            // An empty map makes every per-material lookup below find no product consumption.
            visualProductConsumptionBySiteIdByMaterialTypedId = new Dictionary<NorrorelTypedId, Dictionary<int, double?>>();
        }

        // Only ingredients that occur at main level get overview rows in this first pass.
        List<RecipeMultiblendMaterialForDimension> ingredientsWithMainLevelOccurrence = recipesAndSitesByMaterialTypedId.Values
            .Where(x => x.HasMainLevelOccurrence && x.MaterialTypedId.IsIngredient()).ToList();

        // First add main level occurrences
        foreach (RecipeMultiblendMaterialForDimension materialAndSites in ingredientsWithMainLevelOccurrence)
        {
            // The first project material stands in for the material in every row built for it.
            FormulaProjectMaterial material = materialAndSites.FirstProjectMaterial;
            var visualProductConsumptionBySiteId = visualProductConsumptionBySiteIdByMaterialTypedId.GetValueForKey(material.MaterialTypedId);
            // Site id -1 requests the stock value that is not tied to a single site, matching the
            // aggregate row added next.
            double? visualStockValue = RecipeMultiblendStockHelper.GetVisualStock(material.MaterialTypedId, -1, stocklistSiteValuesBySiteId);
            // Find existing stock constraint amongst configured constraints
            var materialStockConstraint = materialsHelper.GetOrCreateMaterialStockConstraintForSite(stockType, material.MaterialTypedId, -1, mappedDimensionId, solutionAvailable, visualProductConsumptionBySiteId, previousSolutionConsumptionByMaterialTypedIdBySiteId);
            // The aggregate row is added before the per-site rows, so each material's total comes
            // directly before its sites.
            result.Add(new RecipeMultiblendMaterialStockOverviewRow(material, stockType, mappedDimensionId, dataLanguageId)
                .SetMaterialStockConstraint(materialStockConstraint).SetMaterialStock(visualStockValue));
            // Only parent formulas that take part in this period count, and their site ids are put
            // in a set. For example, participating formulas 10 and 11 that both sit on site 3
            // yield a single row for site 3.
            var parentFormulaIdsForSites = material.Formulas.Where(recipeIdsThatParticipate.Contains).ToHashSet();
            HashSet<int> parentSiteIds = parentFormulaIdsForSites.Select(parentFormulaId => siteIdsByRecipeId.GetValueForKey(parentFormulaId)).ToHashSet();
            foreach (var parentSiteId in parentSiteIds)
            {
                double? visualStockValueForSite = RecipeMultiblendStockHelper.GetVisualStock(material.MaterialTypedId, parentSiteId, stocklistSiteValuesBySiteId);
                var materialStockConstraintForSite = materialsHelper.GetOrCreateMaterialStockConstraintForSite(
                    stockType, material.MaterialTypedId, parentSiteId, mappedDimensionId, solutionAvailable, visualProductConsumptionBySiteId, previousSolutionConsumptionByMaterialTypedIdBySiteId);
                result.Add(new RecipeMultiblendMaterialStockOverviewRow(material, stockType, mappedDimensionId, dataLanguageId)
                    .SetMaterialStockConstraint(materialStockConstraintForSite).SetMaterialStock(visualStockValueForSite));
            }
        }

        // Add main-level occurrences for materials for which the consumption is configured in the product, but not
        // in the bill of materials
        if (compareWithProduction && solutionAvailable)
        {
            // Covers ingredients that have product consumption but no main-level occurrence in the
            // bill of materials, so they are not already in the rows above.
            foreach (NorrorelTypedId materialTypedId in visualProductConsumptionBySiteIdByMaterialTypedId.Keys.Except(ingredientsWithMainLevelOccurrence.Select(x => x.MaterialTypedId)).Where(x => x.IsIngredient()).ToList())
            {
                // The material comes from the list object cache and may be null; it is passed to
                // the row as it is.
                IMaterial? material = (IMaterial?)businessServices.ListObjectCache.Get(materialTypedId.DomainType.ListObjectType, materialTypedId.Id, true);
                Dictionary<int, double?> visualProductConsumptionBySiteId = visualProductConsumptionBySiteIdByMaterialTypedId.GetValueForKey(materialTypedId);
                foreach (var productionSiteId in visualProductConsumptionBySiteIdByMaterialTypedId.GetValueForKey(materialTypedId).Keys)
                {
                    var materialStockConstraintForSite = materialsHelper.CreateProductOnlyMaterialStockConstraintForSite(
                        stockType, materialTypedId, productionSiteId, mappedDimensionId, visualProductConsumptionBySiteId);
                    double? consumptionVisual = materialStockConstraintForSite.VisualProductConsumption;
                    // With lifted comparison a null consumption compares false, so a row is added
                    // only for a positive value; zero, negative and null are skipped.
                    if (consumptionVisual > 0)
                    {
                        double? visualStockValueForSite = RecipeMultiblendStockHelper.GetVisualStock(materialTypedId, productionSiteId, stocklistSiteValuesBySiteId);
                        result.Add(new RecipeMultiblendMaterialStockOverviewRow(material, stockType, mappedDimensionId, dataLanguageId)
                            .SetMaterialStockConstraint(materialStockConstraintForSite).SetMaterialStock(visualStockValueForSite));
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Builds rows for the single material named in the argument, one per site for each dimension
    /// shown. The caller supplies solution availability and the previous-solution consumption for
    /// every dimension.
    /// </summary>
    public static async Task<RecipeMultiblendMaterialStockDetailPerSiteRowCollection> BuildDetailPerSiteRows(
        BestmixStockSubType stockType,
        SharedFunctionExecutors.IBestmixSharedBusinessServices businessServices,
        RecipeMultiblendSharedState sharedState,
        RecipeMultiblend entity,
        bool solutionAvailable,
        RecipeMultiblendBuildMaterialStockDetailPerSiteRowsArg buildRowsArg,
        Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, double?>>> previousSolutionConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId)
    {
        var result = new RecipeMultiblendMaterialStockDetailPerSiteRowCollection();
        await sharedState.SyncDataForOptimization();

        // Use a RecipeMultiblendMaterialsHelper to compute site-level constraint values for materials, consistent
        // with the overview table (rows will use the material's stock constraint, which includes this data)
        var materialsHelper = new RecipeMultiblendMaterialsHelper(businessServices, sharedState, entity);

        var compareWithProduction = RecipeMultiblendDataHelper.CheckCompareWithProduction(businessServices.Context.Permissions, entity);

        // The composition unit converter is built here, while the overview uses the consumption
        // converter.
        var unitConverter = await UnitConverterFactory.BuildUnitCompositionConverter(businessServices);

        var currentDimensionId = sharedState.CurrentDimensionId;
        var dimensionHelper = new RecipeMultiblendDimensionHelper(entity);

        List<int> dimensionIds;
        // A current dimension id of -1 means no single dimension is selected. In that case the
        // current and future dimensions are shown in order, starting from the first dimension.
        if (currentDimensionId != -1)
        {
            dimensionIds = [currentDimensionId];
        }
        else
        {
            dimensionIds = dimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId);
        }

        for (int i = 0; i < dimensionIds.Count; i++)
        {
            // The sequence is 1-based: the first dimension in the list gets 1, the second gets 2.
            int dimensionSequence = i + 1;
            var dimensionId = dimensionIds[i];
            var dimension = businessServices.ListObjectCache.Get<ListDimension>(dimensionId);
            // Previous-solution consumption is looked up per dimension, and only when the entity
            // compares with the previous solution.
            Dictionary<int, Dictionary<NorrorelTypedId, double?>>? previousSolutionConsumptionByMaterialTypedIdBySiteId =
                entity.CompareWithPreviousSolution
                    ? previousSolutionConsumptionValuesByMaterialTypedIdBySiteIdByDimensionId.GetValueForKey(dimensionId)
                    : null;

            Dictionary<NorrorelTypedId, Dictionary<int, double?>> visualProductConsumptionBySiteIdByMaterialTypedId;
            if (compareWithProduction && solutionAvailable)
            {
                visualProductConsumptionBySiteIdByMaterialTypedId = await materialsHelper.GetMaterialConsumptionByFormulaTypedIdByCachedModelDimensionIdAsync(dimensionId);
            }
            else
            {
                visualProductConsumptionBySiteIdByMaterialTypedId = new Dictionary<NorrorelTypedId, Dictionary<int, double?>>();
            }

            var mappedDimensionId = dimensionHelper.GetMappedDimensionId(dimensionId);

            // A temporary project material is built only to produce the domain key for the typed
            // id, concentrate flag and mapped dimension.
            var projectMaterialDomainKey = new FormulaProjectMaterial(buildRowsArg.MaterialTypedId, buildRowsArg.IsConcentrate, mappedDimensionId).DomainKey;
            FormulaProjectMaterial? material = entity.Materials.GetByDomainKey(projectMaterialDomainKey);
            // A dimension that has no project material for this key produces no rows.
            if (material == null)
            {
                continue;
            }

            var dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);
            var recipeMultiblendMaterialPricesHelper = await RecipeMultiblendMaterialPricesHelper.CreateInstance(businessServices, mappedDimensionId, dimensionData, entity);

            // Throws NotImplementedException for a stock type other than Stock or Contract. This
            // happens once per dimension, before any site is processed.
            int? stockPricelistId = GetPricelistIdForStockType(stockType, dimensionData);

            var materialsAndSitesForDimension = await materialsHelper.GetRecipesAndSitesByMaterialTypedId(dimensionId);
            // Takes the distinct site ids of the participating main recipes that use this material
            // in the dimension.
            var siteIds = materialsAndSitesForDimension
                .GetValueForKey(buildRowsArg.MaterialTypedId)
                .ParticipatingMainRecipeIdsWithSiteId
                .Select(x => x.SiteId)
                .Distinct();
            foreach (var siteId in siteIds)
            {
                var site = businessServices.ListObjectCache.Get<ListSite>(siteId);

                var visualProductConsumptionBySiteId = visualProductConsumptionBySiteIdByMaterialTypedId.GetValueForKey(buildRowsArg.MaterialTypedId);

                // Use the material's stock constraint from the helper (consistent with overview tables)
                var materialStockConstraint = materialsHelper.GetOrCreateMaterialStockConstraintForSite(
                    stockType, buildRowsArg.MaterialTypedId, siteId, mappedDimensionId, solutionAvailable,
                    visualProductConsumptionBySiteId, previousSolutionConsumptionByMaterialTypedIdBySiteId);

                // Update material prices in case they were modified
                var materialCache = stockType == BestmixStockSubType.Stock
                    ? sharedState.GlobalFormulaRelatedData.MultiblendStockCache.Materials
                    : dimensionData.MultiblendContractStockCache.Materials;
                // Prices in the chosen cache are refreshed for the site. A null cache is replaced
                // by a new empty collection, so the update has something to work on.
                recipeMultiblendMaterialPricesHelper.UpdateMaterialPrices(siteId, stockPricelistId, materialCache ?? new FormulaProjectMaterialCollection());

                // Use updated values if present
                FormulaProjectMaterial? updatedMaterial = materialCache?.Find(buildRowsArg.MaterialTypedId, buildRowsArg.IsConcentrate, mappedDimensionId);

                var row = new RecipeMultiblendMaterialStockDetailPerSiteRow(site, dimension, dimensionSequence)
                    .SetMaterialStockConstraint(materialStockConstraint);
                // A material found in the refreshed cache is preferred for prices; otherwise the
                // entity's project material is used.
                row.SetPriceData(updatedMaterial ?? material);
                result.Add(row);
            }
        }

        return result;
    }

    /// <summary>
    /// Builds one row per stock transfer constraint of the given stock type that starts in a shown
    /// dimension and passes the helper's validation for the requested material and concentrate
    /// flag.
    /// </summary>
    public static async Task<RecipeMultiblendMaterialStockDetailTransferRowCollection> BuildDetailTransferRows(
        BestmixStockSubType stockType,
        SharedFunctionExecutors.IBestmixSharedBusinessServices businessServices,
        RecipeMultiblendSharedState sharedState,
        RecipeMultiblend entity,
        RecipeMultiblendBuildMaterialStockDetailTransferRowsArg buildRowsArg)
    {
        var result = new RecipeMultiblendMaterialStockDetailTransferRowCollection();
        await sharedState.SyncDataForOptimization();

        var currentDimensionId = sharedState.CurrentDimensionId;
        var dimensionHelper = new RecipeMultiblendDimensionHelper(entity);

        HashSet<int> fromDimensionIds;
        // Dimension selection works the same way as in the per-site builder, with -1 meaning all
        // current and future dimensions.
        if (currentDimensionId != -1)
        {
            fromDimensionIds = [currentDimensionId];
        }
        else
        {
            // A set is used because it is only checked for membership against each constraint's
            // source dimension.
            fromDimensionIds = dimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId).ToHashSet();
        }

        // Materials, and pricing, are defined in the target dimension
        List<FormulaProjectMaterialStockTransferConstraint> transferConstraints = entity.MaterialStockTransferConstraints
            .Where(constraint => fromDimensionIds.Contains(constraint.FromDimensionId)
                    && constraint.DomainSubTypeName == stockType.Name)
            .Where(constraint => RecipeMultiblendMaterialsHelper.ValidateConstraint(entity, constraint, buildRowsArg.MaterialTypedId, buildRowsArg.IsConcentrate))
            .ToList();

        // The distinct target dimensions, in ascending order, give the column position of each
        // row's target.
        var dimensionIds = transferConstraints
            .Select(constraint => constraint.ToDimensionId)
            .Distinct()
            .Order()
            .ToList();
        // Each target dimension maps to its position in the sorted list. For example, targets 7, 3
        // and 7 give the list [3, 7], so 3 maps to 0 and 7 maps to 1.
        var dimenionIdIndexes = dimensionIds.ToDictionary(dimenionId => dimenionId, dimenionId => dimensionIds.IndexOf(dimenionId));

        // Rows follow the order of the filtered constraints, not the order of dimensions.
        foreach (var transferConstraint in transferConstraints)
        {
            var site = businessServices.ListObjectCache.Get<ListSite>(transferConstraint.SiteId);
            var dimensionIndex = dimenionIdIndexes[transferConstraint.ToDimensionId];
            result.Add(new RecipeMultiblendMaterialStockDetailTransferRow(site, stockType, transferConstraint.FromDimension, transferConstraint.ToDimension, dimensionIndex)
                .SetMaterialStockConstraint(transferConstraint));
        }

        return result;
    }

    /// <summary>
    /// Maps the stock type to the pricelist of the dimension. Any type other than Stock or Contract
    /// throws instead of returning null.
    /// </summary>
    private static int? GetPricelistIdForStockType(BestmixStockSubType stockType, RecipeMultiblendDimensionData dimensionData)
    {
        switch (stockType.Name)
        {
            case nameof(BestmixStockSubType.Stock): return dimensionData.StockPricelistId;
            case nameof(BestmixStockSubType.Contract): return dimensionData.ContractStockPricelistId;
            default:
                throw new NotImplementedException($"Pricelist for {nameof(BestmixStockSubType)} {stockType}");
        }
    }
}
