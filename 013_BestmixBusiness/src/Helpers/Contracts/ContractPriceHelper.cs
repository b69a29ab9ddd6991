/*
 * Keeps a contract's price and per-site costs in two forms: persisted in the contract's currency
 * and visual in the working data set's currency and price weight unit. Reading converts the
 * currency first and then the weight unit. Writing reverses both steps, in the opposite order. The
 * setters write the visual and persisted values together so they stay in step.
 */
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers.Contracts;

public static class ContractPriceHelper
{
    /// <summary>
    /// Refreshes the visual price and every site cost from their persisted values; the persisted
    /// values are not touched.
    /// </summary>
    public static void CalculateVisualPriceData(UnitConverter.UnitConverter unitConverter, WorkingDataSet wds, params IEnumerable<Contract> contracts)
    {
        foreach (var contract in contracts)
        {
            contract.PriceData.VisualPrice = ConvertPersistedToVisualPriceValue(unitConverter, wds, contract.PriceData.CurrencyId, contract.PriceData.Price);

            foreach (var cost in contract.PriceData.Costs)
            {
                cost.VisualCost = ConvertPersistedToVisualPriceValue(unitConverter, wds, contract.PriceData.CurrencyId, cost.Cost);
            }
        }
    }

    public static void SetPrice(UnitConverter.UnitConverter unitConverter, WorkingDataSet wds, Contract contract, double? visualPrice)
    {
        contract.PriceData.VisualPrice = visualPrice;
        contract.PriceData.Price = ConvertVisualToPersistedPriceValue(unitConverter, wds, contract.PriceData.CurrencyId, visualPrice);
    }

    /// <summary>
    /// Costs are looked up by site id; an existing entry is updated in place, and a site with no
    /// entry gets a new ContractSiteCost added with both values set.
    /// </summary>
    public static void SetCostForSite(UnitConverter.UnitConverter unitConverter, WorkingDataSet wds, Contract contract, int siteId, double? visualCost)
    {
        if (contract.PriceData.Costs.TryGetValue(siteId, out var cost))
        {
            cost.VisualCost = visualCost;
            cost.Cost = ConvertVisualToPersistedPriceValue(unitConverter, wds, contract.PriceData.CurrencyId, visualCost);
        }
        else
        {
            cost = new ContractSiteCost { SiteId = siteId, VisualCost = visualCost, Cost = ConvertVisualToPersistedPriceValue(unitConverter, wds, contract.PriceData.CurrencyId, visualCost) };

            contract.PriceData.Costs.Add(cost);
        }
    }

    /// <summary>
    /// Currency goes from the contract's currency to the working currency; the weight step then
    /// uses the unit-to-base direction for the price weight unit.
    /// </summary>
    private static double? ConvertPersistedToVisualPriceValue(UnitConverter.UnitConverter unitConverter, WorkingDataSet wds, int? persistedCurrencyId, double? persistedPrice)
    {
        //convert to working currency
        var visualValue = unitConverter.ConvertValueFromUnitToUnit(persistedPrice, persistedCurrencyId, wds.CurrencyId);

        //convert to the base weight unit
        return unitConverter.ConvertValueFromUnitToBase(visualValue, wds.PriceWeightUnitId);
    }

    /// <summary>
    /// The inverse of the method above: working currency back to the contract's currency, then
    /// base-to-unit for the price weight unit.
    /// </summary>
    private static double? ConvertVisualToPersistedPriceValue(UnitConverter.UnitConverter unitConverter, WorkingDataSet wds, int? persistedCurrencyId, double? visualPrice)
    {
        var priceValue = unitConverter.ConvertValueFromUnitToUnit(visualPrice, wds.CurrencyId, persistedCurrencyId);

        //convert to the base weight unit
        return unitConverter.ConvertValueFromBaseToUnit(priceValue, wds.PriceWeightUnitId);
    }
}
