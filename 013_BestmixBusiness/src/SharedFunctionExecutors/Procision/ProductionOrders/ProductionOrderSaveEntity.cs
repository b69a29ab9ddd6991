using System.Collections.Generic;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.Procision;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.SharedFunctions;

using Norrorel.Framework.Core;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.DomainObjectInterfaces;

using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

/// <summary>
/// Executes the saving of a <see cref="ProductionOrder"/> entity and any included production orders.
/// Calculates included production order prices and delegates persistence via the API function.
/// </summary>
[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderSaveEntity))]
public partial class ProductionOrderSaveEntity : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state used to find included orders lives only in client memory.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderSaveEntity requires ProductionOrderSharedState");
        var productionOrderSharedState = (ProductionOrderSharedState) args.PassThroughObject!;

        // Get included production orders to save as well
        var includedProductionOrders = ProductionOrderMaterialTreeHelper.GetIncludedProductionOrdersForMainProductionOrder(Entity, productionOrderSharedState);

        // Prices are calculated only when included orders exist, before saving, so they are
        // persisted with current prices.
        if (includedProductionOrders.IsNotNullOrEmpty())
        {
            await CalculateIncludedProductionOrderPrices(includedProductionOrders, productionOrderSharedState);
        }

        var arg = new ProductionOrderSaveEntityArg(Entity, includedProductionOrders);
        // The main order and its included orders are saved in one API call.
        FunctionResponse result = await ExecuteFunction(ApiFunction.ProductionOrderSaveEntity, Entity, arg);

        // Client side return object
        FunctionResponse response = FunctionResponse.Ok();
        // The API result is copied even on failure; a failed API result is returned as is.
        response.Result.Json = result.Result.Json;
        
        // Copy save state information back to originating objects
        if (result.Success)
        {
            var saveResult = result.Result.Json.FromJson<ProductionOrderSaveEntityResult>();
            foreach (var includedProductionOrder in includedProductionOrders)
            {
                // Each included order must have an entry keyed by its id in the save result, or
                // the lookup throws.
                includedProductionOrder.RestoreSaveData(saveResult.GenericSaveDataById[includedProductionOrder.Id]);
            }
        }

        return result.Success ? response : result;
    }

    /// <summary>
    /// Prices every included order as a sub order (no previous or historical price) and writes the
    /// prices onto the order, as ProductionOrderUpdatePrices does for the main order.
    /// </summary>
    private async Task CalculateIncludedProductionOrderPrices(List<ProductionOrder> includedProductionOrders, ProductionOrderSharedState sharedState)
    {
        var pricesHelper = new ProductionOrderCalculatePricesHelper(BusinessServices);
        var unitConverter = await UnitConverterFactory.BuildUnitConverter(BusinessServices);
        foreach (var includedProductionOrder in includedProductionOrders)
        {
            var product = sharedState.ProductsById[includedProductionOrder.ProductId];
            var prices = await pricesHelper.CalculateProductionOrderPrices(includedProductionOrder, product, sharedState, false);
            ProductionOrderCalculatePricesHelper.UpdateEntityPrices(includedProductionOrder, prices, unitConverter, WorkingDataSet);
        }
    }
}
