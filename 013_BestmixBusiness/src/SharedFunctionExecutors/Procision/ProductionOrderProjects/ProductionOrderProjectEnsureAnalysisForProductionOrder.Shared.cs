/*
 * Makes sure a main-level production order of the project has its analysis. It triggers
 * ProductionOrderProjectCalculateAnalysisForProductionOrder with the shared state and order id
 * only when the order's analysis phase is marked dirty, and otherwise returns without doing any
 * work. It only runs in a client context because the state arrives as a pass-through object.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Enums;
using Bestmix.Domain.SharedFunctions;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderProjectEnsureAnalysisForProductionOrder))]
public class ProductionOrderProjectEnsureAnalysisForProductionOrder :
    BestmixSharedFunctionExecutor<ProductionOrderProject>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext,
            @"ProductionOrderProjectSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject,
            @"SharedFunction ProductionOrderProjectEnsureAnalysisForProductionOrder requires ProductionOrderProjectSharedState");

        var sharedState = (Domain.Dtos.Procision.ProductionOrderProjectSharedState) args.PassThroughObject;

        var productionOrderId = args.Int;
        Ensure.NotNull(productionOrderId,
          @"SharedFunction ProductionOrderProjectEnsureAnalysisForProductionOrder requires productionOrderId");

        // The order is looked up in the shared state and must be flagged as main; a sub-level
        // order stops execution here.
        var productionOrder = sharedState.ProductionOrdersById.GetValueForKey(productionOrderId.Value);
        Ensure.That(productionOrder.IsMain, "Analysis should only be calculated for ProductionOrders at the main level.");

        // A clean analysis phase means there is nothing to redo, so repeated calls cost only the
        // lookup.
        if (productionOrder.InitializationPhase.IsDirty(ProductionOrderInitializationPhase.Analysis))
        {
            await ExecuteSharedFunction(SharedFunction.ProductionOrderProjectCalculateAnalysisForProductionOrder,
                Entity,
                new FunctionArgument()
                    .WithPassThroughObject(sharedState)
                    .WithInt(productionOrderId.Value));
        }

        // The response carries no payload in either branch.
        return FunctionResponse.Ok();
    }
}
