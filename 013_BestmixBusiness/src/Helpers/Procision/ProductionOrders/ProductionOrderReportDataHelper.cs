/*
 * Builds report data for production orders by running a fixed chain of shared functions against
 * one shared state, then gathering each order's composition rows, analysis rows, prices and lot
 * analysis. GetProductionOrderReportDataById creates the shared state, uses an in-memory project
 * to load and calculate the orders, and calls GetReportSideLoadedData for each order.
 * GetReportSideLoadedDataWithoutProject gathers the same data through order-level functions
 * instead of project-level ones. Both side-loading methods end in GetLotAnalysis, which also fills
 * formatted dry matter values on every analysis row.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Report.ProductionOrder;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Dtos.Calvaria.Rows;

namespace Bestmix.Business.Helpers.Procision.ProductionOrders
{
    public static class ProductionOrderReportDataHelper
    {
        /// <summary>
        /// Returns one entry per distinct id, keyed by production order id; when an id appears
        /// twice, that order is processed twice and the later result overwrites the earlier one.
        /// </summary>
        public static async Task<Dictionary<int, ProductionOrderReportData>> GetProductionOrderReportDataById(IBestmixSharedBusinessServices businessServices, List<int> productionOrderIds)
        {
            // Built only in memory and passed as the target of every project shared function
            // below; its subtype is the one value set on it.
            var dummyProject = new ProductionOrderProject()
            {
                DomainSubTypeName = BestmixProductionOrderSubType.AllLevelsOptimization.Name,
            };

            // Every following call gets this same state object through PassThroughObject, so each
            // step works on the state left by the step before it.
            var sharedState = CreateSharedState(businessServices);
            sharedState.ProjectTemplate = new ProductionOrderProjectTemplate()
            {
                UseProductCompositionAsConstraints = false,
            };

            var sharedStateArg = new FunctionArgument()
            {
                PassThroughObject = sharedState,
            };

            // The steps run in a fixed order: stable dependencies are hydrated, the requested
            // orders are added, optimization data is ensured, the state is synced and analysis
            // values are calculated. The loop below then reads each order from
            // ProductionOrdersById.
            await businessServices.ExecuteSharedFunction(SharedFunction.Procision_HydrateSharedStateWithStableDependencies, dummyProject, sharedStateArg)
                .ConfigureAwait(false);

            await businessServices.ExecuteSharedFunction(SharedFunction.ProductionOrderProjectAddProductionOrders, dummyProject, sharedStateArg.WithIntList(productionOrderIds))
                .ConfigureAwait(false);

            await businessServices.ExecuteSharedFunction(SharedFunction.ProductionOrderProjectEnsureDataForOptimize, dummyProject, sharedStateArg)
                .ConfigureAwait(false);

            await businessServices.ExecuteSharedFunction(SharedFunction.ProductionOrderProjectSyncSharedState, dummyProject, sharedStateArg.WithJsonObject(new ProductionOrderProjectSyncSharedStateArg(new List<int>())))
                .ConfigureAwait(false);

            await businessServices.ExecuteSharedFunction(SharedFunction.ProductionOrderProjectCalculateAnalysisValues, dummyProject, sharedStateArg)
                .ConfigureAwait(false);

            var parameterValueHelper = await ParameterValueHelperFactory.Create(businessServices)
                .ConfigureAwait(false);
            // Capacity is sized to the id count; duplicate ids only leave some of it unused.
            var reportDataById = new Dictionary<int, ProductionOrderReportData>(productionOrderIds.Count);

            foreach (var productionOrder in productionOrderIds.Select(productionOrderId => sharedState.ProductionOrdersById[productionOrderId]))
            {
                // Visual values are set on the order's parameter values before the side-loaded
                // data is built, so the report data wraps an order whose visual values are already
                // filled.
                productionOrder.ParameterValues.ForEach(parameterValueHelper.CalculateAndSetVisualValues);

                // Orders are handled one at a time; each side-load awaits several shared functions
                // against the same shared state.
                var sideLoadedData = await GetReportSideLoadedData(businessServices, productionOrder, sharedState, dummyProject)
                    .ConfigureAwait(false);

                reportDataById[sideLoadedData.ProductionOrderId] = new ProductionOrderReportData(productionOrder, sideLoadedData);
            }

            return reportDataById;
        }

        /// <summary>
        /// Seeds the state with the dry matter nutrient id and the cached nutrients, nutrient
        /// selection tables and sites; ToDictionary throws if the cache holds two entries with the
        /// same Id.
        /// </summary>
        private static ProductionOrderProjectSharedState CreateSharedState(IBestmixSharedBusinessServices businessServices)
        {
            // Throws when no system dry matter nutrient is configured, before any shared function
            // runs.
            var dryMatterId = businessServices.ApplicationSettings.SystemNutrientDryMatterId
                ?? throw new InvalidOperationException("Dry matter nutrient not set.");
            var nutrientsById = businessServices.ListObjectCache.Get<ListNutrient>()
                .ToDictionary(x => x.Id);
            var nutrientSelectionTablesById = businessServices.ListObjectCache.Get<ListNutrientSelectionTable>()
                .ToDictionary(x => x.Id);
            var sites = businessServices.ListObjectCache.Get<ListSite>().ToList();

            return new ProductionOrderProjectSharedState(dryMatterId, nutrientsById, nutrientSelectionTablesById, sites);
        }

        /// <summary>
        /// Gathers side-loaded data through project-level functions, giving each of them the order
        /// id as its argument.
        /// </summary>
        public static async Task<ProductionOrderReportSideLoadedData> GetReportSideLoadedData(IBestmixSharedBusinessServices businessServices, ProductionOrder productionOrder, IProcisionSharedState sharedState, ProductionOrderProject project)
        {
            var sharedStateArg = new FunctionArgument()
            {
                PassThroughObject = sharedState,
            };

            // Both the material rows and the lot rows come from this one composition result built
            // on the order itself.
            var compositionRowsResponse = await businessServices.ExecuteSharedFunction(SharedFunction.ProductionOrderBuildCompositionRows, productionOrder, sharedStateArg)
                .ConfigureAwait(false);
            var buildCompositionRowsResult = compositionRowsResponse.Result.Json.FromJson<ProductionOrderBuildCompositionRowsResult>();

            var analysisRowsResponse = await businessServices.ExecuteSharedFunction(SharedFunction.ProductionOrderProjectBuildProductionOrderAnalysisRows, project, sharedStateArg.WithInt(productionOrder.Id))
                .ConfigureAwait(false);
            var analysisRows = analysisRowsResponse.Result.Json.FromJson<ProductionOrderAnalysisRowCollection>();

            var pricesResponse = await businessServices.ExecuteSharedFunction(SharedFunction.ProductionOrderProjectCalculatePricesForProductionOrder, project, sharedStateArg.WithInt(productionOrder.Id))
                .ConfigureAwait(false);
            var prices = pricesResponse.Result.Json.FromJson<ProductionOrderPrices>();

            var result = new ProductionOrderReportSideLoadedData()
            {
                ProductionOrderId = productionOrder.Id,
                CompositionMaterialRows = buildCompositionRowsResult.CompositionMaterialRows,
                CompositionLotRows = buildCompositionRowsResult.CompositionLotRows,
                AnalysisRows = analysisRows,
                ProductionOrderPrices = prices,
                LotAnalysis = await GetLotAnalysis(businessServices, sharedState, productionOrder)
            };

            return result;
        }

        /// <summary>
        /// Produces the same result shape as GetReportSideLoadedData, but every shared function
        /// targets the production order itself, so no project is needed.
        /// </summary>
        public static async Task<ProductionOrderReportSideLoadedData> GetReportSideLoadedDataWithoutProject(IBestmixSharedBusinessServices businessServices, ProductionOrder productionOrder, IProcisionSharedState sharedState)
        {
            var sharedStateArg = new FunctionArgument()
            {
                PassThroughObject = sharedState,
            };

            var compositionRowsResponse = await businessServices.ExecuteSharedFunction(SharedFunction.ProductionOrderBuildCompositionRows, productionOrder, sharedStateArg)
                .ConfigureAwait(false);
            var buildCompositionRowsResult = compositionRowsResponse.Result.Json.FromJson<ProductionOrderBuildCompositionRowsResult>();

            // The analysis rows argument is built with false and sent as JSON, whereas the project
            // variant sends only the order id.
            var analysisRowsArg = new ProductionOrderBuildAnalysisRowsArg(false);
            var analysisRowsResponse = await businessServices.ExecuteSharedFunction(SharedFunction.ProductionOrderBuildAnalysisRows, productionOrder, sharedStateArg.WithJsonObject(analysisRowsArg.ToJson()))
                .ConfigureAwait(false);
            var analysisRows = analysisRowsResponse.Result.Json.FromJson<ProductionOrderAnalysisRowCollection>();

            var pricesResponse = await businessServices.ExecuteSharedFunction(SharedFunction.ProductionOrderCalculatePrices, productionOrder, sharedStateArg)
                .ConfigureAwait(false);
            var prices = pricesResponse.Result.Json.FromJson<ProductionOrderPrices>();

            var result = new ProductionOrderReportSideLoadedData()
            {
                ProductionOrderId = productionOrder.Id,
                CompositionMaterialRows = buildCompositionRowsResult.CompositionMaterialRows,
                CompositionLotRows = buildCompositionRowsResult.CompositionLotRows,
                AnalysisRows = analysisRows,
                ProductionOrderPrices = prices,
                LotAnalysis = await GetLotAnalysis(businessServices, sharedState, productionOrder)
            };

            return result;
        }


        /// <summary>
        /// Finds the lots used by the order and computes their analysis from the order's
        /// constraints. It then adds display strings for each row's dry matter value, converted to
        /// the working unit system.
        /// </summary>
        public static async Task<List<IngredientAnalysisValues>> GetLotAnalysis(IBestmixSharedBusinessServices businessServices, IProcisionSharedState sharedState, ProductionOrder productionOrder)
        {
            var calculateAnalysisHelper = new ProductionOrderCalculateAnalysisHelper(businessServices);
            var lots = ProductionOrderCalculateAnalysisHelper.GetLotsForProductionOrder(productionOrder, sharedState.LotsById, sharedState.ProductionOrdersById);
            var product = sharedState.ProductsById[productionOrder.ProductId];
            var unitConverter = await Bestmix.Business.Calculation.UnitConverterFactory.BuildUnitNutrientConverter(businessServices);

            // The report-specific dry matter nutrient takes precedence over the system one; 0 is
            // used when neither is set.
            var dryMatterId = businessServices.ApplicationSettings.ProcisionDryMatterToBePrintedOnReportId ?? businessServices.ApplicationSettings.SystemNutrientDryMatterId ?? 0;

            // Format with numberOfDecimals
            var unitSystem = businessServices.WorkingDataSet.UnitSystemId.HasValue ? ((ISharedBusinessServices)businessServices).ListObjectCache.Get<Bestmix.Domain.ListObjects.ListUnitSystem>(businessServices.WorkingDataSet.UnitSystemId.Value) : null;
            // Decimals stay null when the working data set has no unit system or that unit system
            // has no display formatter for the chosen dry matter nutrient.
            var weightBaseDecimals = unitSystem?.NutrientDisplayFormatters?.FirstOrDefault(x => x.NutrientId == dryMatterId)?.WeightBaseNumberOfDecimalsOnReport;

            var analysis = await calculateAnalysisHelper.GetAnalysisFromConstraints(productionOrder, lots, product, sharedState.ProcisionFormulaCache, sharedState.ProductsById, sharedState.ProductionOrdersById);

            foreach (var row in analysis)
            {
                // Each row's base dry matter value is converted once and reused for both display
                // strings.
                var drymatterValueConverted = unitConverter.ConvertValueFromBaseToUnitSystemWeightBase(row.DryMatterValue, dryMatterId, false);

                row.VisualDryMatterValue = drymatterValueConverted.FormatWithNumberOfDecimals(weightBaseDecimals);
                // The percentage string is the converted value times 100, so a converted 0.875
                // becomes 87.5 before formatting with the same decimals.
                row.VisualDryMatterValuePercentage = (drymatterValueConverted * 100).FormatWithNumberOfDecimals(weightBaseDecimals);
            }

            return analysis;
        }
    }
}
