/*
 * Trims the snapshot history kept in the client-side production order shared state down to its
 * newest entry, removing the same number of items from both the snapshot contexts list and the
 * snapshot data list.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Dtos.Procision;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;
using Domain.DomainObjects.Procision;

[ExecutesSharedFunction("ProductionOrderClearSnapshots")]
public class ProductionOrderClearSnapshots : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderClearSnapshots requires ProductionOrderSharedState");

        var productionOrderSharedState = (ProductionOrderSharedState)args.PassThroughObject;
        
        // Keep only the last one
        var count = Math.Max(0, productionOrderSharedState.Snapshots.SnapshotContexts.Count - 1);
        // Math.Max keeps count at 0 for an empty list. Example: 5 contexts give count 4, so
        // indexes 0 to 3 are removed and the newest stays. SnapshotData must hold at least count
        // items, or RemoveRange throws.
        productionOrderSharedState.Snapshots.SnapshotContexts.RemoveRange(0, count);
        productionOrderSharedState.Snapshots.SnapshotData.RemoveRange(0, count);
        return FunctionResponse.Ok();
    }

}
