/*
 * Adds production orders, given by id, to a production order project on the client side. Ids
 * already on the project are dropped, and each remaining id becomes a new project entry that is
 * used and applies the combination constraint. After that the simulation phase is marked dirty and
 * the shared state passed in as the pass-through object is told about the additions; when no new
 * id remains, nothing changes.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.Trackers.Procision;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderProjectAddProductionOrders), false)]
public class ProductionOrderProjectAddProductionOrders : BestmixSharedFunctionExecutor<ProductionOrderProject>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderProjectSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderProjectAddProductionOrders requires ProductionOrderProjectSharedState");
        var sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;
        // Except is set-based, so it also drops duplicate ids in the argument: ids [3, 5, 5]
        // against an existing [5] yield [3].
        var poIds = args.IntListNonNullable.Except(Entity.ProductionOrders.Select(x => x.Id)).ToList();
        if (poIds.Count > 0)
        {
            var productionOrderProjectPOs = poIds.Select(x => new ProductionOrderProjectPO(x) { ApplyCombinationConstraint = true, Use = true });
            Entity.ProductionOrders.AddRange(productionOrderProjectPOs);
            sharedState.ChangeManagement.ProjectPhase.MakeDirty(ProductionOrderProjectPhase.Simulation);
            sharedState.OnAfterProductionOrdersAdded(Entity);
        }

        return FunctionResponse.OkTask();
    }
}
