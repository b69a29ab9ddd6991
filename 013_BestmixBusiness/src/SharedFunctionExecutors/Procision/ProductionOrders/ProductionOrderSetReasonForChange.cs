/*
 * Copies the reason-for-change text from client-side shared state onto the production order. For
 * all-levels optimisation orders, it also copies the text onto every production order included in
 * the main order's material tree. The work is synchronous and a completed task is returned.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Helpers.Procision;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.SharedFunctions;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderSetReasonForChange))]
public class ProductionOrderSetReasonForChange : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.NotNull(Entity, $"SharedFunction {nameof(SharedFunction.ProductionOrderSetReasonForChange)} requires Entity");
        // The shared state arrives only through PassThroughObject, which exists in-process on the
        // client, so running in any other context fails here instead of at the cast below.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, $"{nameof(ProductionOrderSharedState)} needs to remain client side and {nameof(args.PassThroughObject)} is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(SharedFunction.ProductionOrderSetReasonForChange)} requires {nameof(ProductionOrderSharedState)}");

        ProductionOrderSharedState procisionData = (ProductionOrderSharedState)args.PassThroughObject;

        string reasonForChangeText = procisionData.ReasonForChange.ReasonForChange;
        Entity.ReasonForChange = reasonForChangeText;

        if (Entity.DomainSubTypeName == Bestmix.Domain.NorrorelEnums.BestmixProductionOrderSubType.AllLevelsOptimization.Name)
        {
            // The tree is looked up by the shared state's main order id, not the entity's id, so
            // that key must be present in MaterialTreeByMainProductionOrderId or the indexer
            // throws.
            var productionOrdersBranchingOff = ProductionOrderMaterialTreeHelper.GetIncludedProductionOrders(procisionData.ProductionOrdersRelatedData.MaterialTreeByMainProductionOrderId[procisionData.ProductionOrder.Id], Entity, procisionData);
            productionOrdersBranchingOff.ForEach(x => x.ReasonForChange = reasonForChangeText);
        }

        return FunctionResponse.OkTask();
    }
}
