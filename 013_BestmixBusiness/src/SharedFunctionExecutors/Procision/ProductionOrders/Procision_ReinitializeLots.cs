/*
 * Re-checks the lot selections of production orders held in the client-side shared state and,
 * where they differ from the latest estimated lots, sends them through one
 * Procision_SynchronizeLots call and copies the results back. Each requested order, and each order
 * included under it in its material tree, goes through the same private step, which adds a sync
 * item only when the order needs one. After a successful call, each synced order is looked up
 * again in the shared state by id, and its lot composition and lot constraints are replaced. The
 * response tells whether synchronizing was needed.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Procision;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Core;
using System.Threading.Tasks;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Business.Helpers.Procision;
using System.Collections.Generic;
using System.Linq;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.ApiFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders
{
    [ExecutesSharedFunction("Procision_ReinitializeLots")]
    public class Procision_ReinitializeLots : BestmixSharedFunctionExecutor<Domain.DomainObjectInterfaces.IHasProcisionSharedState>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(this.BusinessServices.Context is INorrorelClientContext, "IProcisionSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction Procision_ReinitializeLots requires IProcisionSharedState");

            var sharedState = (IProcisionSharedState)args.PassThroughObject;
            var reinitilizeLotsArg = args.Json.FromJson<ReinitializeLotsArg>();
            Ensure.That(reinitilizeLotsArg != null, "SharedFunction Procision_ReinitializeLots requires ReinitializeLotsArg");

            var productionOrderIds = reinitilizeLotsArg.ProductionOrderIds;
            var saveAfterSync = reinitilizeLotsArg.SaveAfterSync;
            var syncArgItems = new List<ProductionOrderSynchronizeLotsArgItem>();
            foreach (var id in productionOrderIds)
            {
                // Process main production order
                var productionOrder = sharedState.ProductionOrdersById[id];
                await ProcessProductionOrderForLotSync(productionOrder, sharedState, syncArgItems, BusinessServices);

                // Process included production orders
                var includedProductionOrders = ProductionOrderMaterialTreeHelper.GetIncludedProductionOrdersForMainProductionOrder(productionOrder, sharedState);
                foreach (var includedOrder in includedProductionOrders)
                {
                    await ProcessProductionOrderForLotSync(includedOrder, sharedState, syncArgItems, BusinessServices);
                }
            }

            // This flag is set before the call, so the returned value is true even when the
            // synchronize call fails.
            var lotsNeedSynchronizing = syncArgItems.Any();

            if (lotsNeedSynchronizing)
            {
                // A single call carries the items for all orders; if it fails, nothing in the
                // shared state is changed here.
                var response = await ExecuteFunction(ApiFunction.Procision_SynchronizeLots, Entity, new SynchronizeLotsArgCollection(syncArgItems, saveAfterSync));
                if (response.Success)
                {
                    var result = response.Result.Json.FromJson<ProductionOrderSynchronizeLotsResultCollection>();
                    foreach (var syncItem in result.SyncedItems)
                    {
                        var po = sharedState.ProductionOrdersById.GetValueForKey(syncItem.GenericSaveData.Id);
                        // With SaveAfterSync the order first takes the saved data from the result;
                        // the lot collections are overwritten afterwards in both cases, so they
                        // end up matching the synced item.
                        if (saveAfterSync)
                        {
                            po.RestoreSaveData(syncItem.GenericSaveData);
                        }
                        po.ProductionOrderLotComposition.OverwriteFrom(syncItem.ProductionOrderLotComposition);
                        po.ProductionOrderLotConstraints.OverwriteFrom(syncItem.ProductionOrderLotConstraints);
                    }
                }
            }
            return FunctionResponse.Ok(lotsNeedSynchronizing);
        }

        /// <summary>
        /// Compares the ids in the order's current lot composition with the ids of the latest lots
        /// the helper estimates for it, and queues an item carrying those estimated ids when the
        /// helper reports a difference; an empty ListLot list is passed as the helper's first
        /// argument.
        /// </summary>
        private static async Task ProcessProductionOrderForLotSync(ProductionOrder entity, IProcisionSharedState sharedState, List<ProductionOrderSynchronizeLotsArgItem> syncArgItems, Norrorel.Framework.SharedFunctions.ISharedBusinessServices businessServices)
        {
            var currentEstimatedLots = (await ProductionOrderInitializationHelper.GetLatestLotsForProductionOrder(entity, sharedState, businessServices)).Select(x => x.Id).ToList();
            var existingSelectedLotIds = entity.ProductionOrderLotComposition.Select(x => x.Id).ToHashSet();
            if (ProductionOrderInitializationHelper.CalculateIfLotsNeedSynchronizing(new List<ListLot>(), existingSelectedLotIds, currentEstimatedLots))
            {
                syncArgItems.Add(new ProductionOrderSynchronizeLotsArgItem(entity, currentEstimatedLots));
            }
        }
    }
}
