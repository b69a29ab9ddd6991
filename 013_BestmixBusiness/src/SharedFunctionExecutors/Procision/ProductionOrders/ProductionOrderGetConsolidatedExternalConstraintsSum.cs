/*
 * Returns the consolidated values of sum-type external material constraints for the production
 * order in Entity. Constraints are loaded for the Sum type name only, and the material tree is
 * consolidated for the whole order or the include node of Entity. The static helper then computes
 * the values, and its result goes straight into the Ok response. The parent percentage it receives
 * is 100 for a main order and the include node's main visual amount percentage otherwise.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Helpers.Procision;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Procision;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;
using Domain.DomainObjects.Procision;

[ExecutesSharedFunction("ProductionOrderGetConsolidatedExternalConstraintsSum")]
public sealed class ProductionOrderGetConsolidatedExternalConstraintsSum : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "IProcisionSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderGetConsolidatedExternalConstraintsSum requires IProcisionSharedState");

        var sharedState = (ProductionOrderSharedState)args.PassThroughObject;
        
        // Only the Sum type name is requested, so constraints of other types are not part of this
        // collection.
        var constraintCollection = await ProductionOrderExternalConstraintsHelper.GetExternalConstraintCollection(
            Entity,
            sharedState,
            BusinessServices,
            [BestmixExternalMaterialConstraintType.Sum.Name]);
        
        var materialTree = sharedState.MaterialTree;
        var productionOrderDataByNodeId =sharedState.ProductionOrderDataByNodeId;
        
        NorrorelTypedId includeId;
        double totalPercentage;
        // An include needs node data under its node id in ProductionOrderDataByNodeId, and a null
        // percentage becomes 0 through GetValueOrDefault. Example: an include at 30% passes 30,
        // while a main order passes 100 with a null include id.
        if (Entity.IsInclude)
        {
            includeId = Entity.GetTypedId();
            var includeNodeId = ProductionOrderMaterialTreeHelper.GetNodeIdForInclude(materialTree, includeId);
            var nodeData = productionOrderDataByNodeId[includeNodeId];
            totalPercentage = nodeData.ProductionOrderVisualAmountPercentageMain.GetValueOrDefault();
        }
        else
        {
            includeId = null;
            totalPercentage = 100;
        }
        
        // The include id, or null for a main order, chooses the part of the tree that
        // ConsolidateNodes gathers for the calculation.
        var dictionary = ProductionOrderCalculateExtraConstraintValuesHelper.ConsolidateNodes(materialTree, productionOrderDataByNodeId, includeId);
        return FunctionResponse.Ok(ProductionOrderCalculateExtraConstraintValuesHelper.CalculateConsolidatedExternalMaterialConstraintValues(
            constraintCollection,
            dictionary,
            sharedState.ExternalConstraintsById,
            parentProductionOrderVisualAmountPercentageMain: totalPercentage));
    }
}
