/*
 * Looks up, on the client, the product for one production order in the shared state. It goes from
 * the Int argument to the order in ProductionOrdersById, then uses the order's ProductId as the
 * key into ProductsById. The product is returned as the response payload in an already completed
 * task.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.Dtos.Procision;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction(nameof(ProductionOrderProjectGetProductLinkedToProductionOrder))]
public class ProductionOrderProjectGetProductLinkedToProductionOrder : BestmixSharedFunctionExecutor<Bestmix.Domain.DomainObjects.Procision.ProductionOrderProject>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state is not serialized across the wire, so this executor is limited to a
        // client context.
        Ensure.That(BusinessServices.Context is INorrorelClientContext,
            $"ProductionOrderProjectSharedState needs to remain client side and " +
            $"{nameof(args.PassThroughObject)} is NOT serialized over the wire");

        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(ProductionOrderProjectGetProductLinkedToProductionOrder)} " +
                                                   $"requires {nameof(ProductionOrderProjectSharedState)}");

        var sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;
        
        // The order id comes from the nullable Int argument, and the Ensure below requires it to
        // be set.
        var productionOrderId = args.Int;
        Ensure.NotNull(productionOrderId, $"SharedFunction {nameof(ProductionOrderProjectGetProductLinkedToProductionOrder)} requires productionOrderId");
        
        var productionOrder = sharedState.ProductionOrdersById.GetValueForKey(productionOrderId.Value);
        
        // Nothing is fetched here; the product must already be in ProductsById.
        return FunctionResponse.OkTask(sharedState.ProductsById.GetValueForKey(productionOrder.ProductId));
    }
}
