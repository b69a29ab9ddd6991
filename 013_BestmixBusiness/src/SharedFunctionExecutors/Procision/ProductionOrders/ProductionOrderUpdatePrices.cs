/*
 * Applies production order prices, read from the argument's JSON, to the entity through
 * ProductionOrderCalculatePricesHelper with a freshly built unit converter and the working data
 * set. The shared state is required and cast, but nothing else here reads it.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.SharedFunctions;


namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderUpdatePrices), false)]
public class ProductionOrderUpdatePrices : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.NotNull(Entity, "SharedFunction ProductionOrderUpdatePrices requires Entity");
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderUpdatePrices requires IProcisionSharedState");
        // The cast makes the pass-through have to be an IProcisionSharedState; any other type
        // throws InvalidCastException.
        var _ = (IProcisionSharedState)args.PassThroughObject;
        var prices = args.Json.FromJson<ProductionOrderPrices>();
        Ensure.That(prices != null, "SharedFunction ProductionOrderUpdatePrices requires ProductionOrderPrices");

        var unitConverter = await UnitConverterFactory.BuildUnitConverter(BusinessServices);

        ProductionOrderCalculatePricesHelper.UpdateEntityPrices(Entity, prices, unitConverter, WorkingDataSet);
        return FunctionResponse.Ok();
    }
}
