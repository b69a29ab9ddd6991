/*
 * Builds the material tree of the current production order from the constraints of the production
 * orders held in the client-side shared state. The tree is stored in the shared state under this
 * order's Id, replacing any earlier tree for it. The response carries no data; callers read the
 * tree from the shared state afterwards.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Procision;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Procision;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction("ProductionOrderBuildMaterialTree")]
public class ProductionOrderBuildMaterialTree : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderBuildMaterialTree requires ProductionOrderSharedState");

            var sharedState = (ProductionOrderSharedState)args.PassThroughObject;
        var product = sharedState.Product;
        var previousProductionOrder = sharedState.PreviousProductionOrder;
        var lotsById = sharedState.LotsById;
        var productionOrdersById = sharedState.ProductionOrdersById;
                                     
        // Validation of the entity against the product and the previous production order runs
        // before the tree is built or stored.
        ProductionOrderInitializationHelper.ValidateState(Entity, product, previousProductionOrder);
        MaterialTree materialTree = ProductionOrderMaterialTreeHelper.BuildTreeFromConstraints(Entity.Id, productionOrdersById);
        // This indexer assignment overwrites an existing entry, so rebuilding the tree for the
        // same order replaces it.
        sharedState.ProductionOrdersRelatedData.MaterialTreeByMainProductionOrderId[Entity.Id] = materialTree;
        
        return FunctionResponse.OkTask();
    }
}
