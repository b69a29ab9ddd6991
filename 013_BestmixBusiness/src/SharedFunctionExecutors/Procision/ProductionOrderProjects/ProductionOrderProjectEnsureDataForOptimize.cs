/*
 * On the client, brings a production order project's shared state up to date for optimization, but
 * only while the project phase flag for inverse-calculation initialization is dirty. It selects
 * the orders the state lacks or has not yet initialized and fetches their data in one remote call.
 * That data is mapped with the site list and hydrated into the shared state. Each selected order
 * is then initialized on the client with that same state, global constraints are synced and the
 * flag is cleared. The apply-constraints results from the remote call are returned, or an empty
 * list when nothing was fetched.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction(nameof(ProductionOrderProjectEnsureDataForOptimize))]
public class ProductionOrderProjectEnsureDataForOptimize : BestmixSharedFunctionExecutor<Bestmix.Domain.DomainObjects.Procision.ProductionOrderProject>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state travels only as PassThroughObject, which is not serialized, so any
        // non-client context fails here before the state is touched.
        Ensure.That(BusinessServices.Context is INorrorelClientContext,
            $"ProductionOrderProjectSharedState needs to remain client side and " +
            $"{nameof(args.PassThroughObject)} is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(ProductionOrderProjectEnsureDataForOptimize)} " +
            $"requires {nameof(ProductionOrderProjectSharedState)}");

        // This one instance is mutated by hydration and passed on to the per-order initialization
        // and to the constraint sync, so all of them work on the same state.
        var sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;
        // Stays empty when the phase is clean or no order needs fetching, so the final Ok then
        // carries an empty list.
        var applyConstraintsFromProductResults = new List<ProductionOrderApplyConstraintsFromProductResult>();

        // With the flag already clear, the executor does no work and returns Ok with the empty
        // list.
        if (sharedState.ChangeManagement.ProjectPhase.IsDirty(ProductionOrderProjectPhase.InverseCalculationInitialized))
        {
            // An order is picked when its id is absent from ProductionOrdersById, or when it is
            // present, main and still dirty for InverseCalculationInitialized; for example, with
            // order 1 missing, order 2 main and dirty, and order 3 present but not main, the list
            // is [1, 2].
            var productionOrderIdsToInitialize = Entity.ProductionOrders.Where(x =>
                    !sharedState.ProductionOrdersById.TryGetValue(x.Id, out var po) || 
                    (po.IsMain && po.InitializationPhase.IsDirty(ProductionOrderInitializationPhase.InverseCalculationInitialized)))
                .Select(x => x.Id)
                .ToList();

            if (productionOrderIdsToInitialize.Count > 0)
            {
                // Besides the order ids, the call gets the ids of the templates, products and lots
                // already held, plus the project template's UseProductCompositionAsConstraints
                // setting.
                var arg = new ProductionOrderProjectGetDataForOptimizeArg(
                    productionOrderIdsToInitialize,
                    sharedState.ProductionOrderTemplatesById.Keys.ToList(),
                    sharedState.ProductsById.Keys.ToList(),
                    sharedState.LotsById.Keys.ToList(),
                    sharedState.ProjectTemplate.UseProductCompositionAsConstraints);

                var resultRemote = await ExecuteFunction(ApiFunction.ProductionOrderProjectGetDataForOptimize, Entity, arg);
                var result = JsonExtensions.FromJson<ProductionOrderProjectGetDataForOptimizeResult>(resultRemote.Result.Json);
                applyConstraintsFromProductResults = result.ApplyConstraintsFromProductResults;

                ProductionOrdersInitializationData productionOrdersInitializationData;
                // The mapping is timed as its own tracker request, named after this executor and
                // the mapping method.
                using (NorrorelTracker.StartRequest($"{nameof(ProductionOrderProjectEnsureDataForOptimize)} {nameof(MapToProductionOrdersInitializationData)}"))
                {
                    productionOrdersInitializationData =
                        MapToProductionOrdersInitializationData(result.OpenProductionOrdersResult);
                }

                // Hydration comes before the loop so the fetched orders are already in the state
                // handed to each client initialization.
                ProductionOrderInitializationHelper.HydrateProductionOrderProjectSharedState(
                    productionOrdersInitializationData, sharedState);

                foreach (var productionOrderId in productionOrderIdsToInitialize)
                {
                    // For each id, ProductionOrderInitializeOnClient runs on a new ProductionOrder
                    // entity, with the id and false as its argument and the shared state as
                    // pass-through.
                    var initializeResult = JsonExtensions.FromJson<ProductionOrderInitializeOnClientResult>(
                        (await ExecuteSharedFunction(
                            SharedFunction.ProductionOrderInitializeOnClient,
                            new Domain.DomainObjects.Procision.ProductionOrder(),
                            new FunctionArgument()
                                .WithJsonObject(new ProductionOrderInitializeOnClientArg(productionOrderId, false))
                                .WithPassThroughObject(sharedState)))
                        .Result.Json)!;

                    // The first invalid quantity aborts the run: later orders stay uninitialized,
                    // the constraint sync is skipped and the phase stays dirty, so the next call
                    // selects orders again.
                    if (initializeResult.InvalidQuantity)
                        return FunctionResponse.Fail(BestmixToken.ErrMsg_ProductOrder_NoValidQuantity);
                }
            }

            // Runs whenever the phase was dirty, even if no order needed initialization.
            await ExecuteSharedFunction(SharedFunction.ProductionOrderProjectSyncGlobalConstraints,
                Entity,
                new FunctionArgument { PassThroughObject = sharedState });

            // Reached only after every initialization succeeded and the constraints were synced.
            sharedState.ChangeManagement.ProjectPhase.ClearDirty(ProductionOrderProjectPhase.InverseCalculationInitialized);
        }

        return FunctionResponse.Ok(applyConstraintsFromProductResults);
    }

    private ProductionOrdersInitializationData MapToProductionOrdersInitializationData(
        OpenProductionOrdersResult openProductionOrderResult)
    {
        // The cached site list is materialized and handed to the helper together with the open
        // production orders result.
        var sitesCache = BusinessServices.ListObjectCache.Get<ListSite>().ToList();
        return ProductionOrderInitializationHelper.MapToProductionOrdersInitializationData(
            openProductionOrderResult, sitesCache);
    }
}
