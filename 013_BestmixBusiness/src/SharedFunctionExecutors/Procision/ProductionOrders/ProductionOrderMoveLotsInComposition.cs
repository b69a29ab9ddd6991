/*
 * Reorders lots in a production order's lot composition on the client. The order is looked up in
 * the shared state passed alongside the call, not taken from the executor's entity. The lot
 * entries named in the argument are then resolved and reinserted at the requested display
 * sequence. The updated composition is returned so the caller can show the new order.
 */
using System.Linq;

using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;

using Norrorel.Framework.Core;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.Validation;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.DomainObjectInterfaces;

using Bestmix.Domain.DomainObjects.Procision;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

/// <summary>
/// Moves lots within a production order's lot composition to a given display sequence.
/// </summary>
[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderMoveLotsInComposition))]
public class ProductionOrderMoveLotsInComposition : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state travels only as an in-memory pass-through object, so the function must
        // not run anywhere that object would be missing.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderMoveLotsInComposition requires IProcisionSharedState");
        var productionOrderSharedState = (IProcisionSharedState) args.PassThroughObject!;
        var functionArgument = args.Json.FromJson<ProductionOrderMoveLotsInCompositionArg>();
        Ensure.That(functionArgument != null, "SharedFunction ProductionOrderMoveLotsInComposition requires ProductionOrderMoveLotsInCompositionArg");
        // The target order is chosen by the argument's parent id from the shared state, and
        // nothing here compares it with Entity.
        var updateProductionOrder = productionOrderSharedState.ProductionOrdersById.GetValueForKey(functionArgument.ParentProductionOrderId);
        // Lot entries are resolved in the order of MovedLotIds, and that list order is what the
        // insertion receives.
        var movedLotCompositions = functionArgument.MovedLotIds.Select(id =>
            updateProductionOrder.ProductionOrderLotComposition.Find(BestmixDomainType.Lot.Name, id)).ToList();
        updateProductionOrder.ProductionOrderLotComposition.InsertItemsAtDisplaySequence(functionArgument.InsertionSequence, movedLotCompositions);
        return FunctionResponse.OkTask(updateProductionOrder.ProductionOrderLotComposition);
    }
}
