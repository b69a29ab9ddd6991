/*
 * Recalculates the analysis of every production order that takes part in the project, one order at
 * a time. It does this by calling the per-order analysis shared function for each order whose
 * consumption values are still dirty. The client-side shared state is required, and all
 * participating orders must be main orders that are already initialized. The same shared state
 * object is passed on to each call, so the dirty flags cleared there can be seen by later calls.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderProjectCalculateAnalysisValues))]
public class ProductionOrderProjectCalculateAnalysisValues : BestmixSharedFunctionExecutor<ProductionOrderProject>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderProjectSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(SharedFunction.ProductionOrderProjectCalculateAnalysisValues)} requires {nameof(ProductionOrderProjectSharedState)}");

        var sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;

        // The participating ids come from the project's related data; each one is resolved through
        // the shared order lookup.
        var relatedProductionOrders = sharedState.ProductionOrderProjectRelatedData.ParticiptatingProductionOrderIds.Select(id => sharedState.ProductionOrdersById.GetValueForKey(id)).ToList();

        // One order that is not main, or not initialized, stops the whole run before any order is
        // calculated.
        Ensure.That(relatedProductionOrders.All(po => po.IsMain && !po.InitializationPhase.IsDirty(ProductionOrderInitializationPhase.Initialized)), "All ProductionOrders should at least be initialized for optimization.");

        foreach (var productionOrder in relatedProductionOrders)
        {

            // Orders that are not dirty are skipped, because the per-order function rejects them.
            if (productionOrder.InitializationPhase.IsDirty(ProductionOrderInitializationPhase.ConsumptionValuesCalculated))
            {
                // The orders run one after another, because each call is awaited before the next
                // one starts. A call that works on the previous order can clear that order's flag,
                // so it may then be skipped in this loop.
                await ExecuteSharedFunction(SharedFunction.ProductionOrderProjectCalculateAnalysisForProductionOrder, Entity, new FunctionArgument()
                    .WithPassThroughObject(sharedState)
                    .WithInt(productionOrder.Id)
                );
            }
        }

        // The response carries no data; the results are written to the orders held in the shared
        // state.
        return FunctionResponse.Ok();
    }

}
