/*
 * Prices production orders for a product and writes those prices back onto the order.
 * CalculateProductionOrderPrices temporarily adjusts the product, meaning its customer id, its
 * composition and constraints and its ingredient price list. It refreshes the product's price
 * data, prices every lot and then sums lot costs over the order and every nested production order.
 * When isMain is set it also produces the previous order's price, a price per reference nutrient
 * and a historical price, and then it restores the product. UpdateEntityPrices copies a result
 * onto the entity, and the GetVisualPrices methods map lot ids to a price in the working currency
 * and price weight unit.
 */
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using System.Collections.Concurrent;

namespace Bestmix.Business.Helpers.Procision.ProductionOrders;

public sealed class ProductionOrderCalculatePricesHelper
{
    private readonly IBestmixSharedBusinessServices _businessServices;
    /// <summary>
    /// Captured once at construction; GetVisualPricesByLotIds reads the working data set from the
    /// services instead.
    /// </summary>
    private readonly WorkingDataSet _wds;

    public ProductionOrderCalculatePricesHelper(IBestmixSharedBusinessServices businessServices)
    {
        _businessServices = businessServices;
        _wds = _businessServices.WorkingDataSet;
    }

    public async Task<ProductionOrderPrices> CalculateProductionOrderPrices(ProductionOrder productionOrder, Product product, IProcisionSharedState sharedState, bool isMain)
    {
        ProductionOrder? previousProductionOrder = null;
        // An id of 0 (the default) means no previous order; a non-zero id absent from
        // ProductionOrdersById makes the indexer throw.
        var previousProductionOrderId = sharedState.PreviousProductionOrderIdByProductionOrderId.GetValueOrDefault(productionOrder.Id);
        if (previousProductionOrderId != default) previousProductionOrder = sharedState.ProductionOrdersById[previousProductionOrderId];

        var productCustomerId = product.CustomerId;
        // The original customer id is kept and written back just before returning.
        product.CustomerId = -1;

        // Materials already present are recorded so that only the ones appended here are removed
        // again at the end.
        var existingCompositionMaterials = product.Composition.Select(x => x.MaterialTypedId).ToHashSet();
        product.Composition.AddRange(productionOrder.ProductionOrderAddedMaterialConstraints.Where(x => !existingCompositionMaterials.Contains(x.MaterialTypedId)).Select(x => new CompositionValue(x.MaterialTypedId, false)));
        var existingConstraintsMaterials = product.MaterialConstraints.Select(x => x.MaterialTypedId).ToHashSet();
        product.MaterialConstraints.AddRange(productionOrder.ProductionOrderAddedMaterialConstraints.Where(x => !existingConstraintsMaterials.Contains(x.MaterialTypedId)).Select(x => new MaterialConstraint(x.MaterialTypedId, false)));

        var formulaCalculatePricesHelper = new FormulaCalculatePricesHelper(_businessServices, null, null);
        // A null price list id on the order becomes 0.
        product.IngredientPricelistIdOverride = productionOrder.IngredientPricelistId ?? 0;
        await formulaCalculatePricesHelper.UpdatePriceData(product, true);

        var unitConverter = await UnitConverterFactory.BuildUnitConverter(_businessServices);
        var priceConverter = await UnitConverterFactory.BuildUnitPriceConverter(_businessServices);

        var visualPriceByLotId = GetVisualPricesByLotId(sharedState.LotsById, product, unitConverter, priceConverter, _wds, true);
        var price = CalculatePrice(sharedState.ProductionOrdersById, productionOrder, visualPriceByLotId, product.VisualProductionCost, product.VisualMargin);
        // The previous order is priced with the current lot prices and the current product's
        // production cost and margin.
        var previousPrice = isMain ? CalculatePrice(sharedState.ProductionOrdersById, previousProductionOrder, visualPriceByLotId, product.VisualProductionCost, product.VisualMargin) : default;
        var pricePerRefNutr = isMain ? CalculatePricePerRefNutr(productionOrder, price) : default;
        var historicalProductPrice = isMain ? await formulaCalculatePricesHelper.GetHistoricalProductPrice(product) : default;

        // Runs after the lot prices are taken, and ProductPrice is read from the product only
        // after this call.
        await formulaCalculatePricesHelper.CalculatePrices(product, true, true, true, true, true);

        var productPrice = product.VisualTotalPriceOnProduct;
        double? totalPrice = null;
        // The allocated quantity is converted only when both units share a subtype; otherwise
        // totalPrice stays null, so TotalPrice below is null too.
        if (_wds.UnitSystem.CompositionUnit?.DomainSubTypeName == _wds.PriceWeightUnit?.DomainSubTypeName)
        {
            totalPrice = unitConverter.ConvertFromUnitToUnit(productionOrder.VisualAllocatedQuantity, _wds.UnitSystem.CompositionUnitId, _wds.PriceWeightUnitId);
        }

        var productionOrderPrices = new ProductionOrderPrices
        {
            Price = price, PricePerRefNutr = pricePerRefNutr, PreviousPrice = previousPrice, HistoricalProductPrice = historicalProductPrice, ProductPrice = productPrice
        };
        productionOrderPrices.UnitDescription = $"{_wds.Currency?.DescriptionOrNoDescription}" + "/" + $"{_wds.PriceWeightUnit?.DescriptionOrNoDescription}";
        productionOrderPrices.TotalPrice = price * totalPrice;
        productionOrderPrices.CurrencyDescription = _wds.Currency?.DescriptionOrNoDescription;

        // Restores the product to its state before the call.
        product.CustomerId = productCustomerId;
        product.Composition.RemoveRange(product.Composition.Where(x => !existingCompositionMaterials.Contains(x.MaterialTypedId)).ToList());
        product.MaterialConstraints.RemoveRange(product.MaterialConstraints.Where(x => !existingConstraintsMaterials.Contains(x.MaterialTypedId)).ToList());

        return productionOrderPrices;
    }

    /// <summary>
    /// Returns null when the order is null or its quantity is null or 0. Otherwise it walks the
    /// order and every nested order with a stack, adds (lot price + production cost + margin) ×
    /// amount for each lot and divides by the top-level quantity only. Example: quantity 10, a lot
    /// of 4 at 2 with cost 0.5 and margin 0.5 gives 12, and a nested order's lot of 6 at 1 with the
    /// same cost and margin gives 12, so the price is 24 / 10 = 2.4.
    /// </summary>
    static double? CalculatePrice(ConcurrentDictionary<int, ProductionOrder> productionOrdersById, ProductionOrder? productionOrder, Dictionary<int, double?> visualPriceByLotId, double? visualProductionCost, double? visualMargin)
    {
        double? price = null;
        if (productionOrder != null && productionOrder.Quantity.GetValueOrDefault() != 0)
        {
            var quantity = productionOrder.Quantity;
            var productionOrders = new Stack<ProductionOrder>();
            productionOrders.Push(productionOrder);
            price = 0;
            while (productionOrders.Any())
            {
                productionOrder = productionOrders.Pop();

                // Lots whose absolute amount is null or 0 add nothing; a null lot price counts as
                // 0, though cost and margin still apply.
                foreach (var lot in productionOrder.ProductionOrderLotComposition.Where(x => x.IsLot && x.AmountAbsolute.GetValueOrDefault() != 0))
                {
                    var price2 = (visualPriceByLotId.GetValueForKey(lot.Id).GetValueOrDefault() + visualProductionCost.GetValueOrDefault() + visualMargin.GetValueOrDefault()) * lot.AmountAbsolute;
                    price = price + price2;
                }
                foreach (var materialConstraint in productionOrder.ProductionOrderMaterialConstraintsWithAddedMaterialConstraints().Where(x => x.IsProductionOrder))
                {
                    // Constraints marked as production orders lead to more orders to price; a null
                    // lookup result is skipped.
                    var productionOrder2 = productionOrdersById.GetValueForKey(materialConstraint.Id);
                    if (productionOrder2 != null) productionOrders.Push(productionOrder2);
                }
            }
            price = price / quantity;
        }
        return price;
    }

    /// <summary>
    /// Divides the price by the order's analysis value for the reference nutrient and scales it by
    /// the reference value. For example, price 300, analysis value 20 and reference value 10 give
    /// 15 × 10 = 150. The result is null when there is no valid reference or when the analysis
    /// value is missing or 0.
    /// </summary>
    static double? CalculatePricePerRefNutr(ProductionOrder productionOrder, double? price)
    {
        double? pricePerRefNutr = null;
        if (productionOrder.HasValidReferenceNutrientAndValue)
        {
            var value = productionOrder.Analysis.GetByNutrientId(productionOrder.ReferenceNutrientId.GetValueOrDefault())?.ValueOnProduct ?? 0;
            if (value != 0)
            {
                var pricePerValue = price / value;
                pricePerRefNutr = pricePerValue * productionOrder.ReferenceNutrientValue;
            }
        }
        return pricePerRefNutr;
    }

    public static void UpdateEntityPrices(ProductionOrder productionOrder, ProductionOrderPrices prices, UnitConverter.UnitConverter unitConverter, WorkingDataSet workingDataSet)
    {
        productionOrder.CurrencyId = workingDataSet.CurrencyId;
        // The base value of one price weight unit; dividing by it turns a per-price-unit price
        // into a per-base-unit price, so a factor of 1000 turns 500 into 0.5.
        var unitFactor = unitConverter.ConvertValueFromUnitToBase(1, workingDataSet.PriceWeightUnitId);
        productionOrder.TotalPrice = prices.TotalPrice;
        productionOrder.TotalPriceOnProduct = prices.Price / unitFactor;
        productionOrder.ProductPriceOnProduct = prices.ProductPrice / unitFactor;
    }

    /// <summary>
    /// Prices every lot in the dictionary, keyed by the same ids.
    /// </summary>
    public Dictionary<int, double?> GetVisualPricesByLotId(Dictionary<int, Lot> lotsById, Product product, UnitConverter.UnitConverter unitConverter, UnitConverterPrice priceConverter, WorkingDataSet wds, bool addAddedCost)
    {
        var costsHelper = new CostsHelper(_businessServices, priceConverter);
        return lotsById.ToDictionary(x => x.Key, x => GetVisualPriceForLot(costsHelper, x.Value, product, unitConverter, wds, addAddedCost));
    }

    /// <summary>
    /// Prices only the listed ids; an id with no lot gets the missing-price fallback, and a
    /// duplicate id makes ToDictionary throw.
    /// </summary>
    public Dictionary<int, double?> GetVisualPricesByLotId(Dictionary<int, Lot> lotsById, IEnumerable<int> lotIds, Product product, UnitConverter.UnitConverter unitConverter, UnitConverterPrice priceConverter, WorkingDataSet wds, bool addAddedCost)
    {
        var costsHelper = new CostsHelper(_businessServices, priceConverter);
        return lotIds.ToDictionary(x => x, x => GetVisualPriceForLot(costsHelper, lotsById.GetValueOrDefault(x), product, unitConverter, wds, addAddedCost));
    }

    double? GetVisualPriceForLot(CostsHelper costsHelper, Lot? lot, Product product, UnitConverter.UnitConverter unitConverter, WorkingDataSet wds, bool addAddedCost)
    {
        double? result = null;
        if (lot != null)
        {
            if (lot.Price != null)
            {
                // The lot price is converted from the lot's currency to base and then to the
                // working currency. Dividing by the unit value of one base unit of the price
                // weight unit then expresses it per price weight unit.
                result = unitConverter.ConvertValueFromUnitToBase(lot.Price.Value, lot.CurrencyId);
                result = unitConverter.ConvertValueFromBaseToUnit(result, wds.CurrencyId);
                result = result / unitConverter.ConvertValueFromBaseToUnit(1, wds.PriceWeightUnitId);
            }
            else if (lot.LinkedMaterialTypeName == BestmixDomainType.Ingredient.Name)
            {
                // Uses the product's price entry for the linked ingredient, or null if there is
                // none.
                result = product.Prices?.FirstOrDefault(x => x.IngredientId == lot.LinkedMaterialId)?.VisualPriceOnProduct;
            }
            else if (lot.LinkedMaterialTypeName == BestmixDomainType.Product.Name)
            {
                // Looks first for a sub-formula by typed id, then for an included sub-product with
                // the lot's product master id.
                var subFormula = product.GetSubFormula(lot.LinkedMaterialTypedId) ?? product.IncludedSubProducts.FirstOrDefault(x => x.ProductMasterId == lot.ProductMasterId);
                result = subFormula?.VisualTotalPriceOnProduct;
            }
            else throw new NotImplementedException($"GetVisualPriceForLot {lot.LinkedMaterialTypeName}");
        }

        // A price that is still null is replaced by the costs helper's missing-price fallback
        // without the added cost; a found price gets the product's added cost when addAddedCost is
        // set.
        if (result == null) result = costsHelper.ApplyPriceForMissingIngredientPriceIfRequired(-1, result, BestmixDomainType.Product.Name).visualPrice;
        else result = result + (addAddedCost ? product.VisualAddedCost ?? 0 : 0);
        return result;
    }

    public async Task<Dictionary<int, double?>> GetVisualPricesByLotIds(IProcisionSharedState sharedState, ProductionOrder productionOrder)
    {
        // The indexer throws if the order's product is not in the shared state.
        var product = sharedState.ProductsById[productionOrder.ProductId];
        var unitConverter = await UnitConverterFactory.BuildUnitConverter(_businessServices);
        var priceConverter = await UnitConverterFactory.BuildUnitPriceConverter(_businessServices);
        return GetVisualPricesByLotId(sharedState.LotsById, product, unitConverter, priceConverter, _businessServices.WorkingDataSet, true);
    }
}
