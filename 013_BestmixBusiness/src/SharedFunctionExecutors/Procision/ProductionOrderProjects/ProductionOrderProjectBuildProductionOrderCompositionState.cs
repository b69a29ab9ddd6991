/*
 * Builds the composition state for one main production order on the client by handing the
 * project's shared state and the order id from the JSON argument to
 * ProcisionCompositionStateHelper.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Domain.SharedFunctions;
using Newtonsoft.Json;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderProjectBuildProductionOrderCompositionState))]
public class ProductionOrderProjectBuildProductionOrderCompositionState : BestmixSharedFunctionExecutor<ProductionOrderProject>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderProjectSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderProjectBuildProductionOrderCompositionState requires ProductionOrderProjectSharedState");
        var sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;
        var arg = args.Json.FromJson<ProductionOrderProjectBuildProductionOrderCompositionStateArg>()!;
        Ensure.NotNull(arg,
            "SharedFunction ProductionOrderProjectBuildProductionOrderCompositionState requires ProductionOrderProjectBuildProductionOrderCompositionStateArg");
        var helper = new ProcisionCompositionStateHelper(BusinessServices, sharedState);
        // The helper takes a list of ids, and here that list holds only the main order named in
        // the argument.
        await helper.BuildCompositionState(new List<int> { arg.MainProductionOrderId });
        // The response carries no payload, so the caller gets nothing back beyond success.
        return FunctionResponse.Ok();
    }
}
