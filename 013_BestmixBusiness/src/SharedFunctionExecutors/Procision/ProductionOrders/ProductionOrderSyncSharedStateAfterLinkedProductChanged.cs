/*
 * Rebuilds the client-side production order shared state after the main order's product changes,
 * then rebuilds the material tree from that state. Execute reads the new included orders from the
 * JSON argument and gives them the main order's PO number. It swaps the old product for the newly
 * cached one, then replaces the order map with the new orders plus unrelated orders it held
 * before. The old included orders are read from the shared state before the order map is cleared,
 * which fixes the order of the steps.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.SharedFunctions;
using System.Threading.Tasks;
using Bestmix.Business.Helpers.Procision;
using System.Linq;
using Norrorel.Framework.DomainObjects;
using Bestmix.Domain.Blobs;
using System.Collections.Generic;
using Bestmix.Business.Calculation;
using Newtonsoft.Json;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders
{
    [ExecutesSharedFunction("ProductionOrderSyncSharedStateAfterLinkedProductChanged", false)]
    public class ProductionOrderSyncSharedStateAfterLinkedProductChanged : BestmixSharedFunctionExecutor<ProductionOrder>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderSyncSharedStateAfterLinkedProductChanged requires ProductionOrderSharedState");
            var sharedState = (ProductionOrderSharedState)args.PassThroughObject;
            var includedProductionOrders = args.Json.FromJson<List<ProductionOrder>>();
            var updateProductionOrder = await BusinessServices.DomainObjectCache.Cache<Bestmix.Domain.DomainObjects.Formulas.Product>(Entity.ProductId, true);

            if (includedProductionOrders.IsNotNullOrEmpty())
            {
                foreach (var po in includedProductionOrders)
                {
                    po.PONumber = Entity.PONumber;
                }
            }

            // Keyed by Id, so ToDictionary throws if an included order shares an Id with another
            // included order or with the main order.
            var updatedProductionOrders = includedProductionOrders.Append(Entity).ToDictionary(x => x.Id);
            var previousProductionOrders = ProductionOrderMaterialTreeHelper.GetIncludedProductionOrdersForMainProductionOrder(Entity, sharedState);
            var oldProductionOrders = previousProductionOrders.Append(Entity).ToDictionary(x => x.Id);
            // Keeps shared-state entries whose key-value pair is not among the old set. For
            // example, a map holding A, B and C with old set {A, B} keeps only C, which survives
            // the rebuild below.
            var previousProductionOrdersToPersist = sharedState.ProductionOrdersById.Except(oldProductionOrders).ToDictionary(x => x.Key, y => y.Value);

            // The current product's Id is removed first because TryAdd never overwrites, so an
            // included product already in the map keeps its existing instance.
            sharedState.ProductsById.TryRemove(sharedState.Product.Id, out _);
            sharedState.ProductsById.TryAdd(updateProductionOrder.Id, updateProductionOrder);

            if (includedProductionOrders.IsNotNullOrEmpty())
            {
                var includedProducts = await BusinessServices.DomainObjectCache.Cache<Bestmix.Domain.DomainObjects.Formulas.Product>(includedProductionOrders.Select(x => x.ProductId), true);
                foreach (var product in includedProducts)
                {
                    sharedState.ProductsById.TryAdd(product.Id, product);
                }
            }

            // Cleared only here because the lookups above still needed the previous map; the new
            // orders are added before the preserved ones.
            sharedState.ProductionOrdersById.Clear();
            sharedState.ProductionOrdersById.AddRange(updatedProductionOrders);
            sharedState.ProductionOrdersById.AddRange(previousProductionOrdersToPersist);
            sharedState.UpdateFields(Entity.Id);

            Entity.ProductionOrderLotOverlayAnalysis.Clear();

            // The same shared state is passed through again so the tree is rebuilt from the
            // updated maps.
            await ExecuteSharedFunction(SharedFunction.ProductionOrderBuildMaterialTree, new FunctionArgument().WithPassThroughObject(sharedState));

            return FunctionResponse.Ok();
        }
    }
}
