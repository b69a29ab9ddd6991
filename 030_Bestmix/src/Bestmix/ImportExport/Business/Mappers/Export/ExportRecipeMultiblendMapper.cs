/*
 * Turns a multiblend recipe project into its export record. Map first resolves the project's own
 * codes, then copies project properties and unit codes through MapProjectProperties, then the
 * template code, then the totals from the info-on-top calculation. It then prepares the shared
 * materials helper and exports each dimension in turn. The helper is refreshed only when the cache
 * asks for it, and its min/max visual values are always computed before any dimension is exported.
 * Any failed code lookup, or any dimension export that returns null, makes Map return null instead
 * of a partial record.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Business.Helpers;
using Bestmix.ImportExport.Business.Helpers;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.ImportExport.Domain.DomainObjects;
using System;
using System.Threading.Tasks;

namespace Bestmix.ImportExport.Business.Mappers.Export;

/// <summary>
/// Stateless mapper: all state arrives through arguments, chiefly sharedState, which supplies
/// dimension data and the materials cache.
/// </summary>
public static class ExportRecipeMultiblendMapper
{
    /// <summary>
    /// Returns null as soon as any required code cannot be set or any dimension fails to map; the
    /// unit ids are resolved to unit codes by MapProjectProperties.
    /// </summary>
    public static async Task<ImportExportRecipeMultiblend> Map(RecipeMultiblend recipeMultiblend, Configuration configuration, ExportHelper exportHelper, Func<CodeInfo, bool> isValidAndLog, Action<string, string, NorrorelTranslateToken> log, RecipeMultiblendSharedState sharedState, int? compositionUnitId, int? priceWeightUnitId, int? currencyId, int? consumptionWeightUnitId, UnitConverterConsumption unitConverterConsumption, FormulaDataHelper formulaDataHelper, RecipeMultiblendMaterialsHelper recipeMultiblendMaterialsHelper, bool calculateWithStock, bool calculateWithContractStock, bool calculateWithBinAllocation, bool calculateWithTransfer, bool isBatchProject, bool isMultiSite, bool isMultiDimension, bool exportPrices, bool exportProductMasters, IBestmixSharedBusinessServices businessServices, NutrientSelectionValueCollection nutrientSelectionValues)
    {
        var exportRecipeMultiblend = new ImportExportRecipeMultiblend();

        // SetCodeAndCustomerCode reports failure as false; the project code set here is passed on
        // to every dimension export below.
        if (!await exportHelper.SetCodeAndCustomerCode<Bestmix.Domain.ListObjects.Multiblend.ListRecipeMultiblend>(
            code => exportRecipeMultiblend.RecipeMultiblendProjectCode = code,
            customerCode => exportRecipeMultiblend.RecipeMultiblendProjectCustomerCode = customerCode,
            recipeMultiblend.Id,
            isValidAndLog,
            configuration.Settings))
            return null;

        // Failure here means a folder, site or unit code could not be set.
        if (!await MapProjectProperties(exportRecipeMultiblend, recipeMultiblend, configuration, exportHelper, isValidAndLog, compositionUnitId, priceWeightUnitId, currencyId, consumptionWeightUnitId))
        {
            return null;
        }

        if (!await exportHelper.SetCode<Bestmix.Domain.ListObjects.Formulas.ListRecipeProjectTemplate>(code => exportRecipeMultiblend.RecipeProjectTemplateCode = code, recipeMultiblend.TemplateId, isValidAndLog, configuration.Settings))
        {
            return null;
        }

        // Runs before the materials are refreshed, so the totals come only from what
        // CalculateInfoOnTopResults computes from sharedState.
        await MapInfoOnTopProperties(exportRecipeMultiblend, recipeMultiblend, sharedState, exportPrices, businessServices);

        // The refresh is awaited before the min/max calculations so that those calculations work
        // on the refreshed materials.
        if (sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.RecalculateMaterialsForDimensions)
        {
            await recipeMultiblendMaterialsHelper.RefreshMaterials();
        }

        // The plain, market and stock material constraints are each converted with the same
        // consumption unit converter.
        recipeMultiblendMaterialsHelper.CalculateMinMaxVisualValues(recipeMultiblend.MaterialConstraints, unitConverterConsumption);
        recipeMultiblendMaterialsHelper.CalculateMinMaxVisualValues(recipeMultiblend.MaterialMarketConstraints, unitConverterConsumption);
        recipeMultiblendMaterialsHelper.CalculateMinMaxVisualValues(recipeMultiblend.MaterialStockConstraints, unitConverterConsumption);

        // The consolidated constraints also get consumption and sensitivity visual values,
        // computed after the three per-kind constraint sets.
        await recipeMultiblendMaterialsHelper.CalculateMinMaxConsumptionAndSensitivityVisualValues(
            recipeMultiblend.ConsolidatedMaterialConstraints);

        // Uses the isMultiDimension argument; the dimension list further down reads the project's
        // own IsMultiDimension flag instead.
        if (isMultiDimension)
        {
            // -1 is the global dimension id, the same value MapInfoOnTopProperties uses for a
            // multi-dimension project.
            const int globalDimensionId = -1;
            var globalDimensionData = await sharedState.Dimensions.GetDimensionData(globalDimensionId);

            var recipeMultiblendMaterialPricesHelper = await RecipeMultiblendMaterialPricesHelper.CreateInstance(businessServices, globalDimensionId, globalDimensionData, recipeMultiblend);
            // The global dimension is exported without a forecast helper, unlike the per-dimension
            // exports, which build one from each dimension's forecast list.
            const MultiblendForecastHelper multiblendForecastHelper = null;

            // The global id is passed as both the dimension id and the mapped dimension id.
            var exportDataForGlobalDimension = await ExportFormulaProjectDataForDimensionMapper.Map(
                globalDimensionId, globalDimensionId, globalDimensionData, exportRecipeMultiblend.RecipeMultiblendProjectCode,
                recipeMultiblend, configuration, exportHelper, isValidAndLog, log, sharedState, formulaDataHelper, multiblendForecastHelper,
                recipeMultiblendMaterialsHelper, recipeMultiblendMaterialPricesHelper, calculateWithStock, calculateWithContractStock, calculateWithBinAllocation, calculateWithTransfer, isBatchProject, isMultiSite, isMultiDimension, exportPrices, exportProductMasters, businessServices, nutrientSelectionValues
            );
            if (exportDataForGlobalDimension == null) return null;

            exportRecipeMultiblend.GlobalDimension = exportDataForGlobalDimension;
        }

        // The list is always created, even when the loop below adds nothing.
        exportRecipeMultiblend.Dimensions = [];

        var dimensionHelper = new RecipeMultiblendDimensionHelper(recipeMultiblend);

        // A single-dimension project exports only the current dimension. A multi-dimension project
        // exports the ordered current and future dimensions, starting from FirstDimensionId.
        var dimensionIds = !recipeMultiblend.IsMultiDimension ? [sharedState.CurrentDimensionId]
            : dimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId);

        foreach (var dimensionId in dimensionIds)
        {

            var dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);
            // Dimension data is loaded by the original id, while the price helper and the exporter
            // also get the mapped id.
            var mappedDimensionId = dimensionHelper.GetMappedDimensionId(dimensionId);
            var recipeMultiblendMaterialPricesHelper = await RecipeMultiblendMaterialPricesHelper.CreateInstance(businessServices, mappedDimensionId, dimensionData, recipeMultiblend);
            var multiblendForecastHelper = new MultiblendForecastHelper(recipeMultiblend, dimensionData.ForecastList);

            var exportDataForDimension = await ExportFormulaProjectDataForDimensionMapper.Map(
                dimensionId, mappedDimensionId, dimensionData, exportRecipeMultiblend.RecipeMultiblendProjectCode, recipeMultiblend,
                configuration, exportHelper, isValidAndLog, log, sharedState, formulaDataHelper, multiblendForecastHelper, recipeMultiblendMaterialsHelper, recipeMultiblendMaterialPricesHelper, calculateWithStock, calculateWithContractStock, calculateWithBinAllocation, calculateWithTransfer,isBatchProject, isMultiSite, isMultiDimension, exportPrices, exportProductMasters, businessServices, nutrientSelectionValues
            );

            // One failed dimension discards the dimensions already mapped and the whole project
            // record.
            if (exportDataForDimension == null) return null;

            exportRecipeMultiblend.Dimensions.Add(exportDataForDimension);

        }

        return exportRecipeMultiblend;
    }

    /// <summary>
    /// Copies the forecast total, and the price totals and their differences only when exportPrices
    /// is set.
    /// </summary>
    private static async Task MapInfoOnTopProperties(ImportExportRecipeMultiblend exportRecipeMultiblend, RecipeMultiblend recipeMultiblend, RecipeMultiblendSharedState sharedState, bool exportPrices, IBestmixSharedBusinessServices businessServices)
    {
        var infoOnTopHelper = new MultiblendExtraInfoOnTopHelper(recipeMultiblend, businessServices);
        var calculateData = new MultiblendCalculateInfoOnTopData(null, null, null, null, false, 4, recipeMultiblend.CompareWithProduction);

        // for lim inport we want to save the global dimensionInfoOnTop so we need to set the dimensionId to -1 in which case it will find saved data
        var globalDimensionId = recipeMultiblend.IsMultiDimension ? -1 : sharedState.CurrentDimensionId;
        var results = await infoOnTopHelper.CalculateInfoOnTopResults(sharedState, calculateData, globalDimensionId, -1);

        exportRecipeMultiblend.TotalForecast = results.TopValues.TotalVisualForecast;
        if (exportPrices)
        {
            exportRecipeMultiblend.TotalPrice = results.TopValues.TotalPrice;
            exportRecipeMultiblend.TotalPriceSingleblend = results.TopValues.TotalPriceSingleblend;
            // Each difference is the project value minus the compared one; for example, a total
            // price of 1200 against a single-blend total of 1250 gives -50.
            exportRecipeMultiblend.TotalPriceDiffSingleblend = results.TopValues.TotalPrice - results.TopValues.TotalPriceSingleblend;

            exportRecipeMultiblend.TotalPriceProduction = results.TopValues.TotalPriceProduction;
            exportRecipeMultiblend.TotalPriceDiffProduction = results.TopValues.TotalPrice - results.TopValues.TotalPriceProduction;

            exportRecipeMultiblend.AveragePrice = results.TopValues.AveragePrice;
            exportRecipeMultiblend.AveragePriceSingleblend = results.TopValues.AveragePriceSingleblend;
            exportRecipeMultiblend.AveragePriceDiffSingleblend = results.TopValues.AveragePrice - results.TopValues.AveragePriceSingleblend;

            exportRecipeMultiblend.AveragePriceProduction = results.TopValues.AveragePriceProduction;
            exportRecipeMultiblend.AveragePriceDiffProduction = results.TopValues.AveragePrice - results.TopValues.AveragePriceProduction;
        }
    }

    /// <summary>
    /// Returns false at the first folder, site or unit code that cannot be set. Fields assigned
    /// before that point stay set on the export object.
    /// </summary>
    public static async Task<bool> MapProjectProperties(ImportExportRecipeMultiblend exportRecipeMultiblend, RecipeMultiblend recipeMultiblend, Configuration configuration, ExportHelper exportHelper, Func<CodeInfo, bool> isValidAndLog, int? compositionUnitId, int? priceWeightUnitId, int? currencyId, int? consumptionWeightUnitId)
    {
        exportRecipeMultiblend.CreatedBy = recipeMultiblend.CreatedBy;
        exportRecipeMultiblend.CreatedOn = recipeMultiblend.CreatedOn;
        exportRecipeMultiblend.ModifiedBy = recipeMultiblend.ModifiedBy;
        exportRecipeMultiblend.ModifiedOn = recipeMultiblend.ModifiedOn;

        // A null description is iterated as an empty MultiLanguageText, so the exported list is
        // empty rather than null.
        exportRecipeMultiblend.Description = [];
        foreach (var text in recipeMultiblend.Description ?? new MultiLanguageText())
        {
            await ExportHelper.MapDescription(exportRecipeMultiblend.Description, configuration, exportHelper, isValidAndLog, text);
        }

        exportRecipeMultiblend.DescriptionExtended = [];
        foreach (var text in recipeMultiblend.ExtendedDescription ?? new MultiLanguageText())
        {
            await ExportHelper.MapDescription(exportRecipeMultiblend.DescriptionExtended, configuration, exportHelper, isValidAndLog, text);
        }

        if (!await exportHelper.SetCode<Bestmix.Domain.ListObjects.ListFolder>(code => exportRecipeMultiblend.FolderCode = code, recipeMultiblend.FolderId, isValidAndLog, configuration.Settings))
            return false;
        if (!await exportHelper.SetCode<Bestmix.Domain.ListObjects.ListSite>(code => exportRecipeMultiblend.RecipeMultiblendProjectSiteCode = code, recipeMultiblend.SiteId, isValidAndLog, configuration.Settings))
            return false;

        exportRecipeMultiblend.DomainSubTypeName = recipeMultiblend.DomainSubTypeName;
        exportRecipeMultiblend.ProjectTypeName = recipeMultiblend.ProjectTypeName;
        exportRecipeMultiblend.UseLocalIntegerRestrictions = recipeMultiblend.UseLocalIntegerRestrictions;
        exportRecipeMultiblend.MinimumForecastAction = recipeMultiblend.MinimumForecastActionName;
        exportRecipeMultiblend.Memo = recipeMultiblend.Memo;

        // The batch weight is exported only when its source is not Recipe; otherwise BatchWeight
        // is left unset.
        if (recipeMultiblend.BatchWeightSourceName != BestmixBatchWeightSource.Recipe.Name)
        {
            exportRecipeMultiblend.BatchWeight = recipeMultiblend.VisualBatchWeight;
        }
        exportRecipeMultiblend.MinimumForecast = recipeMultiblend.VisualMinimumForecast;

        // The composition unit id supplies the weight unit code.
        if (!await exportHelper.SetCode<Bestmix.Domain.ListObjects.ListUnit>(code => exportRecipeMultiblend.WeightUnitCode = code, compositionUnitId, isValidAndLog, configuration.Settings))
            return false;

        // The currency id is resolved through ListUnit, like the other unit codes here.
        if (!await exportHelper.SetCode<Bestmix.Domain.ListObjects.ListUnit>(code => exportRecipeMultiblend.PriceUnitCode = code, currencyId, isValidAndLog, configuration.Settings))
            return false;

        if (!await exportHelper.SetCode<Bestmix.Domain.ListObjects.ListUnit>(code => exportRecipeMultiblend.PriceWeightUnitCode = code, priceWeightUnitId, isValidAndLog, configuration.Settings))
            return false;

        if (!await exportHelper.SetCode<Bestmix.Domain.ListObjects.ListUnit>(code => exportRecipeMultiblend.ConsumptionWeightUnitCode = code, consumptionWeightUnitId, isValidAndLog, configuration.Settings))
            return false;

        // Reached only when every code lookup above succeeded.
        return true;
    }
}
