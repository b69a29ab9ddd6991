/*
 * Refreshes the client-side shared state for a production order project before further work on it.
 * After the client-context and pass-through checks, it reads the participating production order
 * ids from the JSON argument. When they differ from the stored set, it clears the materials cache
 * and replaces the set. It then builds composition state through `ProcisionCompositionStateHelper`
 * for a chosen list of orders. That list is the project's own orders when it has any, or otherwise
 * the main orders in the shared state that are not a value in the previous-order map.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects
{
    [ExecutesSharedFunction(nameof(ProductionOrderProjectSyncSharedState))]
    public class ProductionOrderProjectSyncSharedState : BestmixSharedFunctionExecutor<Bestmix.Domain.DomainObjects.Procision.ProductionOrderProject>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            /* SHARED FUNCTION VALIDATE */
            Ensure.That(BusinessServices.Context is INorrorelClientContext, $"{nameof(ProductionOrderProjectSharedState)} needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(ProductionOrderProjectSyncSharedState)} requires {nameof(ProductionOrderProjectSharedState)}");

            var sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;

            var argument = args.Json?.FromJson<ProductionOrderProjectSyncSharedStateArg>();
            Ensure.NotNull(argument, $"SharedFunction {nameof(ProductionOrderProjectSyncSharedState)} requires {nameof(ProductionOrderProjectSyncSharedStateArg)}");

            // SetEquals ignores order and duplicates, so a stored {1, 2} against an argument of
            // [2, 1, 1] counts as equal and the cache is kept.
            if (!sharedState.ProductionOrderProjectRelatedData.ParticiptatingProductionOrderIds.SetEquals(argument.ParticipatingProductionOrderIds))
            {
                // The materials cache is reset only when the participating set actually changes,
                // and before the set is replaced.
                sharedState.MaterialsCache.ResetMaterials();
                sharedState.ProductionOrderProjectRelatedData.ParticiptatingProductionOrderIds.Clear();
                sharedState.ProductionOrderProjectRelatedData.ParticiptatingProductionOrderIds.AddRange(argument.ParticipatingProductionOrderIds);
            }

            // get productionOrders
            List<int> productionOrderIdsToFetch =
                [
                    ..Entity.ProductionOrders.Any()
                        ? Entity.ProductionOrders.Select(productionOrder => productionOrder.Id).ToList()
                        : sharedState.ProductionOrdersById.Values.Where(productionOrder => productionOrder.IsMain).Select(productionOrder => productionOrder.Id)
                            .Except(sharedState.PreviousProductionOrderIdByProductionOrderId.Values)
                ];

            // The helper works on the same shared state object, so what BuildCompositionState
            // produces stays in that client-side state.
            var productionOrderCompositionHelper = new ProcisionCompositionStateHelper(BusinessServices, sharedState);
            await productionOrderCompositionHelper.BuildCompositionState(productionOrderIdsToFetch);

            return FunctionResponse.Ok();
        }

        /// <summary>
        /// Returns the ids of the project's orders that are loaded in the shared state but are not
        /// in the participating set.
        /// </summary>
        private IEnumerable<int> GetNonParticipatingProductionOrderIds(ProductionOrderProjectSharedState sharedState)
        {
            return Entity.ProductionOrders.Select(po => po.Id).Where(id => sharedState.ProductionOrdersById.ContainsKey(id) && !sharedState.ProductionOrderProjectRelatedData.ParticiptatingProductionOrderIds.Contains(id));
        }
    }
}
