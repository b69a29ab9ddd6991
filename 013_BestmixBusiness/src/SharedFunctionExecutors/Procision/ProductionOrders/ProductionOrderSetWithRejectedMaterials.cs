/*
 * Sets the with-rejected-materials flag on production orders. When the argument asks for shared
 * state, the flag goes to orders found in the main order's material tree through client-side
 * state. Otherwise only the entity itself changes.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Procision;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.SharedFunctions;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderSetWithRejectedMaterials))]
public class ProductionOrderSetWithRejectedMaterials : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        ProductionOrderSetWithRejectedMaterialsArg arguments = args.Json.FromJson<ProductionOrderSetWithRejectedMaterialsArg>();

        bool useSharedState = arguments.UseSharedState;
        bool withRejectedMaterials = arguments.WithRejectedMaterials;
        var productionOrderIds = arguments.ProductionOrderIds;

        await Task.CompletedTask;

        if (useSharedState)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext, $"{nameof(IProcisionSharedState)} needs to remain client side and {nameof(args.PassThroughObject)} is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(SharedFunction.ProductionOrderSetWithRejectedMaterials)} requires {nameof(IProcisionSharedState)}");

            
            IProcisionSharedState sharedState = (IProcisionSharedState)args.PassThroughObject;

            var productionOrdersBranchingOff = ProductionOrderMaterialTreeHelper.GetIncludedProductionOrdersForMainProductionOrder(Entity, sharedState);

            // A non-empty id list selects only tree orders with those ids, so ids outside the tree
            // are ignored and the entity changes only if the tree returns it. For example, ids 5
            // and 7 against a tree holding 5 and 9 update order 5 alone. An empty list selects the
            // tree orders sharing the entity's PONumber and always appends the entity itself.
            var updateableOrders = productionOrderIds.Any() ? productionOrdersBranchingOff.Where(x => productionOrderIds.Contains(x.Id)) : productionOrdersBranchingOff.Where(x => x.PONumber == Entity.PONumber).Append(Entity);
            // The filter is lazy and only runs here, when ForEach enumerates it.
            updateableOrders.ForEach(x => x.WithRejectedMaterials = withRejectedMaterials);
        }
        else 
        {
            Entity.WithRejectedMaterials = withRejectedMaterials;
        }

        return FunctionResponse.Ok();
    }
}
