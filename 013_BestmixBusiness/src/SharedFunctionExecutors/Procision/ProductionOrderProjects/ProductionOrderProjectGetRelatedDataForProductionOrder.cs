/*
 * Gathers, from the client-side shared state, everything tied to one production order into a
 * single result. That result holds the order itself, its template, the order before it and its
 * product. All lookups are dictionary reads on the state, so nothing is loaded, and the result is
 * returned in an already completed task.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction(nameof(ProductionOrderProjectGetRelatedDataForProductionOrder))]
public class ProductionOrderProjectGetRelatedDataForProductionOrder : BestmixSharedFunctionExecutor<Bestmix.Domain.DomainObjects.Procision.ProductionOrderProject>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The state only exists as an unserialized pass-through object, so this guard limits the
        // executor to a client context.
        Ensure.That(BusinessServices.Context is INorrorelClientContext,
            $"ProductionOrderProjectSharedState needs to remain client side and " +
            $"{nameof(args.PassThroughObject)} is NOT serialized over the wire");

        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(ProductionOrderProjectGetRelatedDataForProductionOrder)} " +
                                                   $"requires {nameof(ProductionOrderProjectSharedState)}");

        var sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;
        
        // The order id comes from the nullable Int argument and must be present.
        var productionOrderId = args.Int;
        Ensure.NotNull(productionOrderId, $"SharedFunction {nameof(ProductionOrderProjectGetRelatedDataForProductionOrder)} requires productionOrderId");

        var productionOrder = sharedState.ProductionOrdersById.GetValueForKey(productionOrderId.Value);
        // The template and the product below are both keyed by ids stored on the order, so the
        // order lookup has to come first.
        var productionOrderTemplate = sharedState.ProductionOrderTemplatesById.GetValueForKey(productionOrder.TemplateId);
        var previousProductionOrderId = sharedState.PreviousProductionOrderIdByProductionOrderId.GetValueForKey(productionOrderId.Value);
        // A previous id of 0 means no predecessor and yields null; for example, if order 7 maps to
        // 0 the result has no previous order, while a mapping to 5 returns order 5 from the state.
        var previousProductionOrder = previousProductionOrderId == 0 ? null : sharedState.ProductionOrdersById.GetValueForKey(previousProductionOrderId);
        var product = sharedState.ProductsById.GetValueForKey(productionOrder.ProductId);

        return FunctionResponse.OkTask(new ProductionOrderProjectGetRelatedDataForProductionOrderResult(
            productionOrder, productionOrderTemplate, previousProductionOrder, product));
    }
}
