/*
 * Adds material constraints for product composition materials that have no base amount, or a base
 * amount that is effectively zero. The constraints go to the main production order and chosen
 * included orders, and all the work happens on the client-side shared state passed through the
 * argument. The orders are either those named by id in the argument or, when no ids are given, the
 * included orders with the main order's PO number plus the main order itself. Each order is paired
 * with its product from the shared state's product lookup. Each unflagged order gets new
 * constraints appended, optionally followed by a nested shared-function call that syncs data for
 * the added ingredients.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Procision;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderAddRejectedMaterials))]
public class ProductionOrderAddRejectedMaterials : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state travels only as a pass-through object, which is not serialized, so a
        // non-client context would receive no usable state here.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "IProcisionSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderAddRejectedMaterials requires IProcisionSharedState");
        IProcisionSharedState sharedState = (IProcisionSharedState)args.PassThroughObject!;
        ProductionOrderAddRejectedMaterialsArg addArg = args.Json.FromJson<ProductionOrderAddRejectedMaterialsArg>()!;
        Ensure.NotNull(addArg, "SharedFunction ProductionOrderAddRejectedMaterials requires ProductionOrderAddRejectedMaterialsArg");
        // The main product is only used in the no-ids branch, where it is appended together with
        // the entity.
        Product mainProduct = sharedState.ProductsById.GetValueForKey(Entity.ProductId);

        List<ProductionOrder> productionOrders = ProductionOrderMaterialTreeHelper.GetIncludedProductionOrdersForMainProductionOrder(Entity, sharedState);

        List<(ProductionOrder ProductionOrder, Product Product)> ordersAndProducts;
        // When ids are given, the candidates are the included orders plus the entity, filtered to
        // those ids; for example, ids {5, 7} keep only orders 5 and 7. The join is an inner join,
        // so an order whose product id is not a key in ProductsById is dropped.
        if (addArg.ProductionOrderIds.Any())
        {
            ordersAndProducts = productionOrders
                .Append(Entity)
                .Where(x => addArg.ProductionOrderIds.Contains(x.Id))
                .Join(sharedState.ProductsById, x => x.ProductId, y => y.Key,
                    (x, y) => (x, y.Value))
                .ToList();
        }
        else
        {
            // Without ids, included orders are filtered by the entity's PONumber and joined to
            // their products, and then the entity is appended with the main product, so it is
            // processed last.
            ordersAndProducts = productionOrders
                .Where(x => x.PONumber == Entity.PONumber)
                .Join(sharedState.ProductsById, x => x.Product.Id, y => y.Key, (x, y) => (x, y.Value))
                .Append((Entity, mainProduct))
                .ToList();
        }

        foreach ((ProductionOrder productionOrder, Product product) in ordersAndProducts)
        {
            // Orders already flagged with rejected materials are skipped entirely.
            if (productionOrder.WithRejectedMaterials)
            {
                continue;
            }

            // A material qualifies when AmountOnBase is null or its absolute value is below
            // 0.000001 (0.0000004 qualifies, 0.00001 does not). Materials already listed in the
            // main entity's added-material constraints are removed, and the set drops duplicates.
            HashSet<NorrorelTypedId> productMaterialsToBeConverted = product.Composition
                .Where(x => !x.AmountOnBase.HasValue || Math.Abs(x.AmountOnBase.Value) < 0.000001)
                .Select(x => x.MaterialTypedId)
                .Except(Entity.ProductionOrderAddedMaterialConstraints.Select(x => x.MaterialTypedId))
                .ToHashSet();

            // The default constraint type depends on whether this order is an include order.
            string defaultContraintType = ProductionOrderInitializationHelper.GetDefaultConstraintType(productionOrder.IsInclude);
            if (productMaterialsToBeConverted.Any())
            {
                // Two build paths: empty constraints for the qualifying materials, or mappings
                // from the product's own material constraints restricted to those materials.
                MaterialConstraintCollection emptyConstraints = addArg.UseProductCompositionAsConstraints
                        ? ProductionOrderInitializationHelper.MapToEmptyConstraints(productMaterialsToBeConverted, product.MaterialConstraints, defaultContraintType)
                        : ProductionOrderInitializationHelper.MapProductConstraints(product.MaterialConstraints, productMaterialsToBeConverted, defaultContraintType);

                if (!addArg.UseProductCompositionAsConstraints)
                {
                    // Only the product-constraint path gets the formula material infos applied on
                    // top.
                    ProductionOrderInitializationHelper.ApplyProductionConstraints(emptyConstraints, product.FormulaMaterialInfos, productMaterialsToBeConverted, defaultContraintType);
                }

                // If the helpers produce nothing, the order is left untouched and no sync runs.
                if (emptyConstraints.Any())
                {
                    productionOrder.ProductionOrderMaterialConstraints.AddRange(emptyConstraints);
                    if (addArg.SyncSharedState)
                    {
                        // Only ingredient-typed constraints are passed to the sync; it is awaited
                        // once per order, in loop order, with the same shared state.
                        List<int> ingredientIds = emptyConstraints.Where(x => x.MaterialTypedId.IsIngredient()).Select(x => x.Id).ToList();
                        await ExecuteSharedFunction(SharedFunction.ProductionOrderSyncDataForAddedIngredients,
                            new FunctionArgument()
                                .WithJsonObject(new ProductionOrderSyncDataForAddedIngredientsArg(ingredientIds))
                                .WithPassThroughObject(sharedState));
                    }
                }
            }
        }

        // The orders are changed in place, so the response carries no payload.
        return FunctionResponse.Ok();
    }
}
