/*
 * Checks that a production order held in the client-side shared state is a main order already
 * initialized for optimization, then returns it to the caller as the pass-through object of a new
 * FunctionArgument. The order id comes from the Int argument. When the id is not in the state, no
 * check is made and the pass-through carries the null order.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Enums;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction(nameof(ProductionOrderProjectEnsureInitializedProductionOrder))]
public class ProductionOrderProjectEnsureInitializedProductionOrder : BestmixSharedFunctionExecutor<Bestmix.Domain.DomainObjects.Procision.ProductionOrderProject>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state exists only as an unserialized pass-through object, so this check stops
        // the executor in any non-client context.
        Ensure.That(BusinessServices.Context is INorrorelClientContext,
            $"ProductionOrderProjectSharedState needs to remain client side and " +
            $"{nameof(args.PassThroughObject)} is NOT serialized over the wire");

        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(ProductionOrderProjectEnsureInitializedProductionOrder)} " +
                                                   $"requires {nameof(ProductionOrderProjectSharedState)}");

        var sharedState = (ProductionOrderProjectSharedState) args.PassThroughObject!;
        // The id is nullable and required; a missing Int fails the Ensure below.
        var productionOrderId = args.Int;
        Ensure.NotNull(productionOrderId, $"SharedFunction {nameof(ProductionOrderProjectEnsureInitializedProductionOrder)} requires productionOrderId");

        ProductionOrder? productionOrder = null;
        // The check applies only to orders found in the state, and a found order must pass both
        // tests, so a found non-main order fails just like a main order that is still dirty.
        if (sharedState.ProductionOrdersById.TryGetValue(productionOrderId.Value, out productionOrder!))
        {
            // we need the mainProductionOrder because it determines the optimizer mode
            Ensure.That(productionOrder.IsMain && !productionOrder.InitializationPhase.IsDirty(ProductionOrderInitializationPhase.InverseCalculationInitialized),
                "All ProductionOrders should at least be initialized for optimization.");
        }
        
        // we don't pass the whole dto with sharedState as passthrough because it is needed by child objects as well and should only be instantiated once...
        return FunctionResponse.OkTask(new FunctionArgument().WithPassThroughObject(productionOrder!));
    }
}
