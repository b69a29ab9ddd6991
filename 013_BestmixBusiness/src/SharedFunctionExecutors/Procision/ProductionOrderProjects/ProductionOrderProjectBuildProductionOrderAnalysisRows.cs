/*
 * Builds the analysis rows for a single main production order of a project on the client. It first
 * runs the shared function that ensures the order has an analysis. It then reads the order, its
 * product and its preceding order from the shared state. Their analyses go to
 * ProductionOrderAnalysisHelper.BuildAnalysis together with the nutrient list, the order's
 * constraints, its approval and all production order nutrient value types, and the helper's result
 * becomes the response.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Enums;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderProjectBuildProductionOrderAnalysisRows))]
public class ProductionOrderProjectBuildProductionOrderAnalysisRows : BestmixSharedFunctionExecutor<ProductionOrderProject>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderProjectSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderProjectBuildProductionOrderAnalysisRows requires ProductionOrderProjectSharedState");
        var sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;
        var productionOrderId = args.Int;
        Ensure.NotNull(productionOrderId, "SharedFunction ProductionOrderProjectBuildProductionOrderAnalysisRows requires productionOrderId");

        // The ensure step receives the same shared state and runs before the order is read below,
        // so the order read afterwards reflects whatever that step did to the state.
        await ExecuteSharedFunction(SharedFunction.ProductionOrderProjectEnsureAnalysisForProductionOrder, Entity, new FunctionArgument().WithPassThroughObject(sharedState).WithInt(productionOrderId.Value));

        var productionOrder = sharedState.ProductionOrdersById.GetValueForKey(productionOrderId.Value);
        // An order that is not main, or whose initialization phase is still dirty for
        // Initializing, is rejected here.
        Ensure.That(productionOrder.IsMain && !productionOrder.InitializationPhase.IsDirty(ProductionOrderInitializationPhase.Initializing),
            "All ProductionOrders should at least be initialized for optimization.");
        var previousId = sharedState.PreviousProductionOrderIdByProductionOrderId.GetValueForKey(productionOrderId.Value);
        // A previous id of 0 means the order has no predecessor, and BuildAnalysis then gets an
        // empty analysis collection instead of null.
        var previousProductionOrder = previousId == 0 ? null : sharedState.ProductionOrdersById.GetValueForKey(previousId);
        var product = sharedState.ProductsById[productionOrder.ProductId];
        var unitSystemId = BusinessServices.WorkingDataSet.UnitSystemId;
        var nutrientValueTypes = BestmixProductionOrderNutrientValueType.GetAll();
        var previousAnalysis = previousProductionOrder?.Analysis ?? new AnalysisValueCollection();
        return FunctionResponse.Ok(ProductionOrderAnalysisHelper.BuildAnalysis(productionOrder.ProductionOrderAnalysis, product.Analysis, previousAnalysis,
            sharedState.ListNutrientsById.Values, productionOrder.ProductionOrderNutrientConstraints, productionOrder.IsApproved, nutrientValueTypes, unitSystemId));
    }
}
