/*
 * Returns the consolidated values of the comb-type external material constraints for the
 * production order in Entity as a JSON object. Constraints are gathered for the Comb type name
 * only. The material tree is consolidated for either the whole order or the include node of
 * Entity, and the helper computes combination values against a total percentage. That percentage
 * is 100 for a main order and the include node's main visual amount percentage otherwise.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Helpers.Procision;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Procision;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;
using Domain.DomainObjects.Procision;

[ExecutesSharedFunction("ProductionOrderGetConsolidatedExternalConstraintsComb")]
public sealed class ProductionOrderGetConsolidatedExternalConstraintsComb : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "IProcisionSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderGetConsolidatedExternalConstraintsComb requires IProcisionSharedState");

        // The cast is to the concrete ProductionOrderSharedState, so any other pass-through type
        // throws InvalidCastException.
        var sharedState = (ProductionOrderSharedState)args.PassThroughObject;
        
        var constraintCollection = await ProductionOrderExternalConstraintsHelper.GetExternalConstraintCollection(
            Entity,
            sharedState,
            BusinessServices,
            [BestmixExternalMaterialConstraintType.Comb.Name]);
        
        ProductionOrderCalculateExtraConstraintValuesHelper helper = new(BusinessServices);
        var materialTree = sharedState.MaterialTree;
        var productionOrderDataByNodeId = sharedState.ProductionOrderDataByNodeId;
        
        NorrorelTypedId includeId;
        double totalPercentage;
        // For an include, its node is found in the material tree by typed id, and its node data
        // must exist in ProductionOrderDataByNodeId. A missing percentage falls back to 0 through
        // GetValueOrDefault. Example: an include at 25% of the main order passes 25, while a main
        // order passes 100 with no include id.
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
        
        // ConsolidateNodes receives the include id, or null for a main order. Its result, together
        // with Entity.Id, is the input for the combination calculation.
        var dictionary = ProductionOrderCalculateExtraConstraintValuesHelper.ConsolidateNodes(materialTree, sharedState.ProductionOrderDataByNodeId, includeId);
        var combinationValues = 
            await helper.CalculateConsolidatedExternalConstraintCombinationValues(Entity.Id, 
                constraintCollection,
                sharedState.ExternalConstraintsById,
                dictionary,
                totalPercentage);
        return FunctionResponse.Ok().WithJsonObject(combinationValues);
    }
}
