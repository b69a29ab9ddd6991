/*
 * Turns on rejected materials for selected production orders of a project, saves them and rebuilds
 * the client-side shared state. It first runs the optimize-data function, then runs two per-order
 * shared functions on each chosen order that does not yet have rejected materials. It collects
 * those orders together with their included orders, applies or clears the reason for change, and
 * saves them all through one API call. The save result is written back onto the orders, which are
 * then removed from the shared state, reloaded and re-added before a final sync.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Procision;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.Trackers.Procision;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderProjectAddRejectedMaterials), false)]
public class ProductionOrderProjectAddRejectedMaterials : BestmixSharedFunctionExecutor<ProductionOrderProject>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderProjectSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderProjectAddRejectedMaterials requires ProductionOrderProjectSharedState");
        var sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;
        var addRejectedArg = args.Json.FromJson<ProductionOrderProjectAddRejectedMaterialsArg>();
        Ensure.NotNull(addRejectedArg, "SharedFunction ProductionOrderProjectAddRejectedMaterials requires ProductionOrderProjectAddRejectedMaterialsArg");

        // Runs before the lookups below, which read production orders and templates from the
        // shared state.
        await ExecuteSharedFunction(SharedFunction.ProductionOrderProjectEnsureDataForOptimize, Entity, new FunctionArgument().WithPassThroughObject(sharedState));

        var includedPoIds = addRejectedArg.ProductionOrderIds;
        // Orders that already have rejected materials are skipped: with ids [1, 2] where order 2
        // already has them, only order 1 is processed and reported.
        List<ProductionOrder> productionOrders = includedPoIds.Select(id => sharedState.ProductionOrdersById.GetValueForKey(id)).Where(x => !x.WithRejectedMaterials).ToList();

        if (productionOrders.Count > 0)
        {
            var productionOrdersToSave = new List<ProductionOrder>(productionOrders.Count);

            foreach (var productionOrder in productionOrders)
            {
                var productionOrderTemplate = sharedState.ProductionOrderTemplatesById.GetValueForKey(productionOrder.TemplateId);

                // The order first gets the rejected materials for its product, using the
                // template's choice of product composition as constraints; then the next call
                // flags it as having them.
                var functionArgument = new FunctionArgument().WithJsonObject(new ProductionOrderAddRejectedMaterialsArg(productionOrder.ProductId, productionOrderTemplate.UseProductCompositionAsConstraints, false)).WithPassThroughObject(sharedState);
                await ExecuteSharedFunction(SharedFunction.ProductionOrderAddRejectedMaterials, productionOrder, functionArgument);

                functionArgument = new FunctionArgument().WithJsonObject(new ProductionOrderSetWithRejectedMaterialsArg(true, true)).WithPassThroughObject(sharedState);
                await ExecuteSharedFunction(SharedFunction.ProductionOrderSetWithRejectedMaterials, productionOrder, functionArgument);

                productionOrdersToSave.Add(productionOrder);

                // The orders included under this main order are saved in the same call.
                List<ProductionOrder> includedProductionOrders = ProductionOrderMaterialTreeHelper.GetIncludedProductionOrdersForMainProductionOrder(productionOrder, sharedState);
                productionOrdersToSave.AddRange(includedProductionOrders);
            }

            // Only the main orders' ids go to the reason-for-change helper, although included
            // orders are saved in the same list.
            List<int> productionOrderIds = productionOrdersToSave.Where(x => x.IsMain).Select(x => x.Id).ToList();
            if (sharedState.ReasonForChange.ReasonForChange != null)
            {
                ProductionOrderProjectAuditTrailHelper.ApplyReasonForChange(BusinessServices.Context, sharedState, productionOrderIds);
            }
            else
            {
                // Without a reason for change, any reason left on the orders is cleared before
                // saving.
                productionOrdersToSave.ForEach(productionOrder => productionOrder.ReasonForChange = null);
            }
            var jsonShallowData = await ExecuteFunction(ApiFunction.ProductionOrderProjectSaveProductionOrders, Entity, new ProductionOrderProjectSaveProductionOrdersArg(productionOrdersToSave));
            // The save returns one record per saved order keyed by Id; ToDictionary throws on two
            // records with the same Id, and the lookup below throws if a saved order got no
            // record.
            var shallowSaveDatasById = jsonShallowData.Result.Json.FromJson<IEnumerable<GenericSaveData>>().ToDictionary(x => x.Id);
            foreach (var productionOrder in productionOrdersToSave)
            {
                productionOrder.RestoreSaveData(shallowSaveDatasById[productionOrder.Id]);
            }
            // Removing the saved orders here and re-adding the project after the reload below lets
            // the shared state pick up the saved data.
            sharedState.OnAfterProductionOrdersRemoved(productionOrdersToSave.Select(po => po.Id));

            sharedState.ChangeManagement.ProjectPhase.MakeDirty(ProductionOrderProjectPhase.Simulation);

            //Will re-generate ProductionOrderProjectMaterialTreeNode for removed po.Id's
            await ExecuteSharedFunction(SharedFunction.ProductionOrderProjectEnsureDataForOptimize, Entity, new FunctionArgument().WithPassThroughObject(sharedState));
            sharedState.OnAfterProductionOrdersAdded(Entity);
            // Only the orders chosen at the start are synced, not their included orders.
            await ExecuteSharedFunction(SharedFunction.ProductionOrderProjectSyncSharedState, Entity, new FunctionArgument().WithJsonObject(new ProductionOrderProjectSyncSharedStateArg(productionOrders.Select(x => x.Id).ToList())).WithPassThroughObject(sharedState));
        }

        // Returns the ids of the processed orders; the list is empty when none qualified.
        return FunctionResponse.Ok(new ProductionOrderProjectAddRejectedMaterialsResult(productionOrders.Select(po => po.Id).ToList()));
    }
}
