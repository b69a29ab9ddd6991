/*
 * Builds the rows for the internal ratio material constraints of the production order in Entity
 * and returns them as JSON. It consolidates the material tree for the whole order or the include
 * node of Entity. It then runs the ratio value calculation on Entity's internal constraints and
 * appends material rows followed by summary rows to one collection. The work is synchronous, so
 * the result is wrapped with Task.FromResult.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Helpers.Procision;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Procision;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;
using Domain.DomainObjects.Procision;

[ExecutesSharedFunction("ProductionOrderGetConsolidatedInternalConstraintsRatio")]
public sealed class ProductionOrderGetConsolidatedInternalConstraintsRatio : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderGetConsolidatedInternalConstraintsRatio requires ProductionOrderSharedState");


        ProductionOrderSharedState sharedState = (ProductionOrderSharedState)args.PassThroughObject;
        
        var materialTree = sharedState.MaterialTree;
        var productionOrderDataByNodeId = sharedState.ProductionOrderDataByNodeId;
        
        NorrorelTypedId includeId;
        double totalPercentage;
        // For an include, ProductionOrderVisualAmountPercentageMain is read with .Value, so the
        // include node must have a percentage, and a null throws InvalidOperationException. A main
        // order uses 100 and a null include id.
        if (Entity.IsInclude)
        {
            includeId = Entity.GetTypedId();
            var includeNodeId = ProductionOrderMaterialTreeHelper.GetNodeIdForInclude(materialTree, includeId);
            var nodeData = productionOrderDataByNodeId[includeNodeId];
            totalPercentage = nodeData.ProductionOrderVisualAmountPercentageMain.Value;
        }
        else
        {
            includeId = null;
            totalPercentage = 100;
        }
        
        var dictionary = ProductionOrderCalculateExtraConstraintValuesHelper.ConsolidateNodes(materialTree, productionOrderDataByNodeId, includeId);

        
        // No return value is taken from this call. The row helpers below read the same
        // Entity.ProductionOrderInternalMaterialConstraints afterwards, so this step comes first.
        ProductionOrderCalculateExtraConstraintValuesHelper.CalculateConsolidatedInternalMaterialConstraintRatioValues(
            Entity.ProductionOrderInternalMaterialConstraints,
            dictionary,
            totalPercentage);

        InternalMaterialConstraintRowCollection rowCollection = new();
        // Material rows are added before summary rows, which fixes their order in the response.
        // Only the material rows use the consolidated nodes and the total percentage.
        rowCollection.AddRange(ProductionOrderGetInternalConstraintRowsHelper.GetConsolidatedInternalConstraintRatioMaterialsRows(
            Entity.ProductionOrderInternalMaterialConstraints,
            dictionary,
            totalPercentage));
        rowCollection.AddRange(ProductionOrderGetInternalConstraintRowsHelper.GetConsolidatedInternalConstraintRatioSummaryRows(
            Entity.ProductionOrderInternalMaterialConstraints));

        return Task.FromResult(FunctionResponse.Ok().WithJsonObject(rowCollection));
    }
}
