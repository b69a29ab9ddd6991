/*
 * Returns the consolidated values of ratio-type external material constraints for the production
 * order in Entity. It loads the constraints filtered to the Ratio type name and consolidates the
 * material tree for either the whole order or the include node of Entity. It then passes the
 * static helper's result to the Ok response. The total percentage handed on as the parent's main
 * visual amount percentage is 100 for a main order and the include node's own percentage
 * otherwise.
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

[ExecutesSharedFunction("ProductionOrderGetConsolidatedExternalConstraintsRatio")]
public sealed class ProductionOrderGetConsolidatedExternalConstraintsRatio : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "IProcisionSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderGetConsolidatedExternalConstraintsRatio requires IProcisionSharedState");

        var sharedState = (ProductionOrderSharedState )args.PassThroughObject;
        
        // Only the Ratio type name is requested, so constraints of other types are not part of
        // this collection.
        var constraintCollection = await ProductionOrderExternalConstraintsHelper.GetExternalConstraintCollection(
            Entity,
            sharedState,
            BusinessServices,
            [BestmixExternalMaterialConstraintType.Ratio.Name]);
        

        
        var materialTree = sharedState.MaterialTree;
        var productionOrderDataByNodeId =sharedState.ProductionOrderDataByNodeId;
        
        NorrorelTypedId includeId;
        double totalPercentage;
        // An include's node data must exist for its node id. A null percentage becomes 0, which is
        // then the parent share passed on. Example: an include at 40% passes 40, while a main
        // order passes 100 with a null include id.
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
        
        // The include id, or null for a main order, selects which part of the tree
        // ConsolidateNodes gathers. The same dictionary and percentage then drive the constraint
        // value calculation.
        var dictionary = ProductionOrderCalculateExtraConstraintValuesHelper.ConsolidateNodes(materialTree, productionOrderDataByNodeId, includeId);
        return FunctionResponse.Ok(ProductionOrderCalculateExtraConstraintValuesHelper.CalculateConsolidatedExternalMaterialConstraintValues(
            constraintCollection,
            dictionary,
            sharedState.ExternalConstraintsById,
            parentProductionOrderVisualAmountPercentageMain: totalPercentage));
    }
}
