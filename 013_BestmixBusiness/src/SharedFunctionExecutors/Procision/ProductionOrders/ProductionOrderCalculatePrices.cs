/*
 * Calculates prices for the production order in Entity and returns the helper's result in an Ok
 * response. It needs an entity, a client-side context and shared state implementing
 * IProcisionSharedState, from which the order's product is looked up.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Dtos.Procision;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;
using Domain.DomainObjects.Procision;
using Helpers.Procision.ProductionOrders;

[ExecutesSharedFunction("ProductionOrderCalculatePrices")]
public sealed class ProductionOrderCalculatePrices : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.NotNull(Entity, "SharedFunction ProductionOrderCalculatePrices requires Entity");
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "IProcisionSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderCalculatePrices requires IProcisionSharedState");

        var sharedState = (IProcisionSharedState)args.PassThroughObject;
        // Entity.ProductId must be a key of ProductsById, because the product is read through the
        // indexer.
        var product = sharedState.ProductsById[Entity.ProductId];


        // A new helper is built on each call over the same BusinessServices.
        ProductionOrderCalculatePricesHelper productionOrderCalculatePricesHelper = new(BusinessServices);
        // Priced as a main order, so previous, per-reference-nutrient and historical prices are included.
        return FunctionResponse.Ok(await productionOrderCalculatePricesHelper.CalculateProductionOrderPrices(
            Entity,
            product,
            sharedState, isMain: true));
    }
}
