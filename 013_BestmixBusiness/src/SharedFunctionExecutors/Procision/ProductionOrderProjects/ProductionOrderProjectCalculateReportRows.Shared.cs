/*
 * Builds the two report row lists for a production order project: lot allocation rows and
 * production order quality rows. Everything runs client side against a
 * ProductionOrderProjectSharedState passed through. Each step is delegated to another shared
 * function that receives the same state object. First the data needed for optimization is ensured,
 * then dirty compositions are rebuilt in one batch. Then, for each selected order, its composition
 * rows, prices and analysis rows are fetched and turned into report rows through
 * ProductionOrderProjectReportHelper. Which nutrients appear, and their sequence, come from a
 * nutrient selection table named in the JSON argument.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.NutrientSelectionTables;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.Calvaria.Rows;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderProjectCalculateReportRows))]
public sealed class ProductionOrderProjectCalculateReportRows : BestmixSharedFunctionExecutor<ProductionOrderProject>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext,
            @"ProductionOrderProjectSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject,
            @"SharedFunction ProductionOrderProjectCalculateReportRows requires ProductionOrderProjectSharedState");

        var sharedState = (ProductionOrderProjectSharedState) args.PassThroughObject;
        var calculateArg = args.Json.FromJson<ProductionOrderProjectCalculateReportRowsArg>();

        // Must run before the shared state is read below; its response is not inspected.
        await EnsureDataForOptimize(sharedState);

        var filteredNutrientIdsWithSequence = await GetNutrientIdsWithSequence(calculateArg);
        var filteredNutrientIds = filteredNutrientIdsWithSequence.Keys;

        // Orders are taken from the shared state rather than from the entity. A null Quantity
        // counts as 0, so orders without a positive quantity produce no rows at all.
        var selectedProductionOrders = Entity.ProductionOrders
            .Select(x => sharedState.ProductionOrdersById[x.Id])
            .Where(x => (x.Quantity ?? 0.0d) > 0.0d)
            .ToList();

        // Only orders whose composition-state phase is dirty are rebuilt, all in one call before
        // any order's rows are built; when none are dirty the helper is never created.
        var productionOrdersWithDirtyComposition = selectedProductionOrders
            .Where(x => x.InitializationPhase.IsDirty(ProductionOrderInitializationPhase.CompositionState))
            .Select(x => x.Id)
            .ToList();

        if (productionOrdersWithDirtyComposition.Any())
        {
            var compositionStateHelper = new ProcisionCompositionStateHelper(BusinessServices, sharedState);
            await compositionStateHelper.BuildCompositionState(productionOrdersWithDirtyComposition);
        }

        var lotAllocationRows = new List<ReportPOProjectLotAllocationRow>();
        var poQualityRows = new List<ReportPOProjectPOQualityRow>();

        foreach (var productionOrder in selectedProductionOrders)
        {
            // Each of the three shared-function results is deserialized from JSON. Prices come
            // from ProductionOrderProjectCalculatePricesForProductionOrder, so an order's stored
            // optimization result wins over lot-based pricing.
            var compositionRowsResult = await BuildCompositionRowsForProductionOrder(productionOrder, sharedState);
            var prices = await CalculatePrices(productionOrder.Id, sharedState);
            var analysisRows = await CalculateAnalysisRows(sharedState, productionOrder.Id);

            // Keeps only on-product analysis values for nutrients in the selection; an empty
            // selection leaves every order without quality rows.
            var nutrientAnalysisOnProduct = analysisRows
                .Where(x => x.NutrientValueTypeName == BestmixAnalysisBase.OnProduct.Name)
                .Where(x => filteredNutrientIds.Contains(x.NutrientId));

            // One lot allocation row per composition lot row, each carrying the order's overall
            // price rather than a per-lot price.
            lotAllocationRows.AddRange(compositionRowsResult.CompositionLotRows.Select(x =>
                ProductionOrderProjectReportHelper.CreatePOProjectLotAllocationReportRow(
                    productionOrder,
                    Entity.Id,
                    x,
                    prices.Price)));

            // One quality row per remaining nutrient; the whole nutrient-to-sequence map and the
            // working unit system id are handed to the helper with each value.
            poQualityRows.AddRange(nutrientAnalysisOnProduct.Select(x =>
                ProductionOrderProjectReportHelper.CreatePOProjectPOQualityReportRow(
                    productionOrder,
                    Entity.Id,
                    x,
                    prices.Price,
                    filteredNutrientIdsWithSequence,
                    WorkingDataSet.UnitSystem.Id)));
        }

        return FunctionResponse.Ok(new ReportProductionOrderProjectRowsResult(
            lotAllocationRows,
            poQualityRows));
    }

    private Task<FunctionResponse> EnsureDataForOptimize(ProductionOrderProjectSharedState sharedState)
    {
        return ExecuteSharedFunction(SharedFunction.ProductionOrderProjectEnsureDataForOptimize, Entity,
            new FunctionArgument { PassThroughObject = sharedState });
    }

    /// <summary>
    /// Calls the nutrient selection table API function for the given table and animal type and
    /// reads back a map whose keys are used as nutrient ids and whose values are the sequence. A
    /// null JSON result becomes an empty map instead of failing.
    /// </summary>
    private async Task<Dictionary<int, int>> GetNutrientIdsWithSequence(ProductionOrderProjectCalculateReportRowsArg arg)
    {
        var nutrientIdsWithSequenceArg = new GetNutrientSelectionArg(
            arg.NutrientSelectionTableForProductionOrderProjectId,
            arg.AnimalTypeId);

        var result = await ExecuteFunction(ApiFunction.NutrientSelectionTableGetNutrientSelectionWitSequence,
            new NutrientSelectionTable(),
            new FunctionArgument { Json = nutrientIdsWithSequenceArg.ToJson() });

        return result.Result.Json.FromJson<Dictionary<int, int>>() ?? new Dictionary<int, int>();
    }

    /// <summary>
    /// Runs the shared function on the production order itself, not on the project entity as the
    /// other calls here do.
    /// </summary>
    private async Task<ProductionOrderBuildCompositionRowsResult> BuildCompositionRowsForProductionOrder(
        ProductionOrder productionOrder,
        ProductionOrderProjectSharedState sharedState)
    {
        var result = await ExecuteSharedFunction(SharedFunction.ProductionOrderBuildCompositionRows,
            productionOrder,
            new FunctionArgument { PassThroughObject = sharedState });

        return result.Result.Json.FromJson<ProductionOrderBuildCompositionRowsResult>();
    }

    private async Task<ProductionOrderPrices> CalculatePrices(int productionOrderId,
        ProductionOrderProjectSharedState sharedState)
    {
        var result = await ExecuteSharedFunction(SharedFunction.ProductionOrderProjectCalculatePricesForProductionOrder,
            Entity,
            new FunctionArgument
            {
                Int = productionOrderId,
                PassThroughObject = sharedState
            });

        return result.Result.Json.FromJson<ProductionOrderPrices>();
    }

    private async Task<ProductionOrderAnalysisRowCollection> CalculateAnalysisRows(
        ProductionOrderProjectSharedState sharedState,
        int productionOrderId)
    {
        var result = await ExecuteSharedFunction(SharedFunction.ProductionOrderProjectBuildProductionOrderAnalysisRows,
            Entity,
            new FunctionArgument
            {
                PassThroughObject = sharedState,
                Int = productionOrderId
            });

        return result.Result.Json.FromJson<ProductionOrderAnalysisRowCollection>();
    }
}
