/*
 * Removes from the project entity every production order whose id is in the integer list argument,
 * then passes the same id set to the shared state's OnAfterProductionOrdersRemoved. The shared
 * state only exists as PassThroughObject, so a client context is required.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.DomainObjects.Procision;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction("ProductionOrderProjectRemoveProductionOrders")]
public class ProductionOrderProjectRemoveProductionOrders : BestmixSharedFunctionExecutor<ProductionOrderProject> {
  public override Task<FunctionResponse> Execute(FunctionArgument args) {
    Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderProjectSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
    Ensure.NotNull(args.PassThroughObject, $"SharedFunction ProductionOrderProjectRemoveProductionOrders requires {nameof(ProductionOrderProjectSharedState)}");
    var sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;

    var productionOrderIds = args.IntListNonNullable.ToHashSet();

    // An empty id list skips both the removal and the shared-state callback.
    if (productionOrderIds.Count > 0) {
      Entity.ProductionOrders.RemoveAll(po => productionOrderIds.Contains(po.Id));

      sharedState.OnAfterProductionOrdersRemoved(productionOrderIds);
    }
    return FunctionResponse.OkTask();
  }
}
