/*
 * Saves a given list of changed production orders of a project and brings the shared client-side
 * state in line with the server's reply. After making sure the optimize data is loaded, it sets or
 * clears each order's reason for change. It then sends the orders to the save API and restores
 * each one from the save data returned for its id. An empty id list skips all of this and just
 * returns Ok.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction("ProductionOrderProjectHandleSaveProductionOrders")]
public class ProductionOrderProjectHandleSaveProductionOrders : BestmixSharedFunctionExecutor<ProductionOrderProject>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderProjectSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderProjectHandleSaveProductionOrders requires ProductionOrderProjectSharedState");
        ProductionOrderProjectSharedState sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;

        // These are the ids of the production orders to save; a null list fails the check below.
        var productionOrderIdsWithChanges = args.IntListNonNullable;
        Ensure.NotNull(productionOrderIdsWithChanges, "SharedFunction ProductionOrderProjectHandleSaveProductionOrders requires productionOrderIdsWithChanges");

        if (productionOrderIdsWithChanges.Count > 0)
        {
            // This loads the data that the ProductionOrdersById lookups below depend on.
            await ExecuteSharedFunction(SharedFunction.ProductionOrderProjectEnsureDataForOptimize, Entity, new FunctionArgument().WithPassThroughObject(sharedState));

            var productionOrders = productionOrderIdsWithChanges.Select(id => sharedState.ProductionOrdersById.GetValueForKey(id)).ToList();

            // A reason entered in the shared state is applied to all changed orders; otherwise
            // each order's reason is explicitly set to null.
            if (sharedState.ReasonForChange.ReasonForChange != null)
            {
                ProductionOrderProjectAuditTrailHelper.ApplyReasonForChange(BusinessServices.Context, sharedState, productionOrderIdsWithChanges);
            }
            else
            {
                productionOrders.ForEach(productionOrder =>
                {
                    ProductionOrderProjectAuditTrailHelper.SetReasonForChange(productionOrder, sharedState, null);
                });
            }

            var saveResponse = await ExecuteFunction(ApiFunction.ProductionOrderProjectSaveProductionOrders,
                Entity, new ProductionOrderProjectSaveProductionOrdersArg(productionOrders));

            // The reply is keyed by order id; duplicate ids in it would make ToDictionary throw.
            var saveData = saveResponse.Result.Json.FromJson<List<GenericSaveData>>().ToDictionary(x => x.Id);

            foreach (var productionOrder in productionOrders)
            {
                var productionOrderSaveData = saveData.GetValueForKey(productionOrder.Id);
                // Restoring the server's save data keeps each local order in step with what was
                // stored.
                productionOrder.RestoreSaveData(productionOrderSaveData);
            }
        }

        return FunctionResponse.Ok();
    }
}
