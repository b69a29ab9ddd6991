/*
 * Works out the prices shown for one production order of a project, using only a
 * ProductionOrderProjectSharedState passed in as a pass-through object, so it only runs in a
 * client context. The order's product is repriced against the order's ingredient pricelist to get
 * its historical and current product price. The order price comes from a stored optimization
 * result when one exists. Otherwise CalculatePrice averages lot prices over the order's lot
 * composition, flattened through included orders. A predecessor order, if one is recorded, is
 * priced the same way into PreviousPrice.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Optimization;
using System.Linq;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderProjectCalculatePricesForProductionOrder))]
public class ProductionOrderProjectCalculatePricesForProductionOrder : BestmixSharedFunctionExecutor<ProductionOrderProject>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext,
          @"ProductionOrderProjectSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject,
          @"SharedFunction ProductionOrderProjectCalculatePricesForProductionOrder requires ProductionOrderProjectSharedState");

        var sharedState = (ProductionOrderProjectSharedState) args.PassThroughObject;

        int? argInt = args.Int;
        Ensure.NotNull(argInt,
          @"SharedFunction ProductionOrderProjectCalculatePricesForProductionOrder requires productionOrderId");

        var productionOrderId = argInt.Value;

        var formulaCalculatePricesHelper = new FormulaCalculatePricesHelper(BusinessServices);

        var productionOrder = sharedState.ProductionOrdersById[productionOrderId];
        // GetValueOrDefault yields 0 when the order has no predecessor entry, and 0 is exactly
        // what the check further down treats as "no previous order".
        var previousProductionOrderId = sharedState.PreviousProductionOrderIdByProductionOrderId.GetValueOrDefault(productionOrderId);

        var product = sharedState.ProductsById[productionOrder.ProductId];
        // Must be set before UpdatePriceData and CalculatePrices run on the product; a null
        // pricelist id on the order becomes 0 here.
        product.IngredientPricelistIdOverride = productionOrder.IngredientPricelistId.GetValueOrDefault();
        await formulaCalculatePricesHelper.UpdatePriceData(product, true);
        var historicalProductPrice = await formulaCalculatePricesHelper.GetHistoricalProductPrice(product);
        await formulaCalculatePricesHelper.CalculatePrices(product,
            true, true, true, true, true);
        var productPrice = product.VisualTotalPriceOnProduct;

        // Prices
        var prices = new ProductionOrderPrices
        {
            HistoricalProductPrice = historicalProductPrice,
            ProductPrice = productPrice,
            UnitDescription = WorkingDataSet.Currency?.DescriptionOrNoDescription + @"/" +
                WorkingDataSet.PriceWeightUnit?.DescriptionOrNoDescription,
            CurrencyDescription = WorkingDataSet.Currency?.DescriptionOrNoDescription
        };

        // A stored optimization result takes precedence; lot-based pricing is only the fallback
        // when none exists for this order.
        if (sharedState.OptimizationResultsByProductionOrderId.TryGetValue(productionOrderId, out var optimizationResult))
        {
            prices.Price = optimizationResult.Price;
        }
        else
        {
            prices.Price = await CalculatePrice(productionOrder, sharedState, product);
        }

        if (previousProductionOrderId != 0)
        {
            if (sharedState.OptimizationResultsByProductionOrderId.TryGetValue(previousProductionOrderId, out optimizationResult))
            {
                prices.PreviousPrice = optimizationResult.Price;
            }
            else
            {
                // The previous order is priced with the current order's product, not a product
                // looked up for the previous order.
                var previousProductionOrder = sharedState.ProductionOrdersById[previousProductionOrderId];
                prices.PreviousPrice = await CalculatePrice(previousProductionOrder, sharedState, product);
            }
        }

        return FunctionResponse.Ok(prices);
    }

    /// <summary>
    /// Returns a price per unit of order quantity: each lot entry's absolute amount times its
    /// visual lot price, summed, then divided by Quantity. Example: 400 of one lot at 2 and 600 of
    /// another at 3 give 800 + 1800 = 2600; with Quantity 1000 the result is 2.6. A missing amount
    /// or a lot without a price counts as 0, and a null Quantity makes the result null.
    /// </summary>
    private async Task<double?> CalculatePrice(ProductionOrder productionOrder,
        ProductionOrderProjectSharedState sharedState,
        Product product)
    {
        // Materialized because it is enumerated twice, for the lot ids and for the sum, and each
        // enumeration would otherwise repeat the recursive walk.
        var consolidatedLotComposition = GetConsolidatedLotComposition(productionOrder, sharedState).ToList();

        var lotIds = consolidatedLotComposition.Select(x => x.Id).Distinct();

        var unitConverter = await UnitConverterFactory.BuildUnitConverter(BusinessServices);
        var unitPriceConverter = await UnitConverterFactory.BuildUnitPriceConverter(BusinessServices);

        var productionOrderCalculatePricesHelper = new ProductionOrderCalculatePricesHelper(BusinessServices);
        var visualPriceByLotId = productionOrderCalculatePricesHelper
            .GetVisualPricesByLotId(sharedState.LotsById, lotIds, product,
                unitConverter, unitPriceConverter, WorkingDataSet, true);

        var totalVisualPriceOnProduct = consolidatedLotComposition.Sum(
            x => x.AmountAbsolute.GetValueOrDefault() * visualPriceByLotId.GetValueOrDefault(x.Id, 0));

        return totalVisualPriceOnProduct / productionOrder.Quantity;
    }

    /// <summary>
    /// Recursively yields the order's own lot composition followed by that of each included order,
    /// resolved by id from the shared state, to any depth. A null order yields nothing. Entries are
    /// not merged, so a lot used in several places appears several times: prices are fetched once
    /// per distinct lot, but the sum counts every entry.
    /// </summary>
    private static IEnumerable<CompositionValue> GetConsolidatedLotComposition(ProductionOrder productionOrder,
        ProductionOrderProjectSharedState sharedState)
    {
        if (productionOrder != null)
        {
            return productionOrder.ProductionOrderLotComposition.Concat(
                productionOrder.ProductionOrderIncludeComposition.SelectMany(x =>
                    GetConsolidatedLotComposition(sharedState.ProductionOrdersById[x.Id], sharedState)));
        }

        return [];
    }
}
