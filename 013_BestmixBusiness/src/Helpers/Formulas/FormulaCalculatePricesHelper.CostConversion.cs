/*
 * Converts a formula's cost and reference prices between currencies and fills the Visual copies
 * used for display. ConvertCostPriceUnits works out a currency factor from the formula's currency
 * to the override currency, or else the working data set's currency. It then either rewrites the
 * stored prices with that factor or, for products outside the post-processed, non-cloned state,
 * writes only the Visual fields and returns the factor. That returned factor fits the
 * currencyFactor parameter of VisualizeCostsWhenCalculatingPrices, which scales the Visual fields
 * by a further factor from CalculateFactor. VisualizeCosts does the same from stored prices with
 * no currency factor, and both end in CalculateReferenceValues.
 */
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Formulas;

public partial class FormulaCalculatePricesHelper
{
    /// <summary>
    /// Returns 1 when the stored prices were rewritten or no conversion applied, otherwise the
    /// currency factor held back from the reference prices. The first branch also sets CurrencyId
    /// to the target, so a second call finds equal currencies and leaves factor at 1.
    /// </summary>
    public async Task<double> ConvertCostPriceUnits(Formula formula, WorkingDataSet wds)
    {
        // factors
        var factor = 1d;
        // Stays 1 unless the visualizing branch runs, and is the return value.
        var referenceCurrencyFactor = 1d;

        // Conversion is skipped when the formula has no currency, already uses the target currency
        // (the override wins over the data set's), or all listed cost fields are zero or null.
        // GetValueOrDefault counts null as zero. The other reference prices are not checked, so if
        // only they are non-zero the factor stays 1.
        if (formula.CurrencyId.HasValue && formula.CurrencyId != (_overrideCurrencyId ?? wds.CurrencyId)
            && (formula.OverlayPrice.GetValueOrDefault() != 0 || formula.ProductionCost.GetValueOrDefault() != 0 || formula.Margin.GetValueOrDefault() != 0 || formula.AddedCost.GetValueOrDefault() != 0 || formula.AddedCostConcentrate.GetValueOrDefault() != 0
               || formula.ReferencePricesOnTop.ReferenceTotalPrice.GetValueOrDefault() != 0))
        {
            var unitConverter = await GetUnitConverter();

            // Two-step conversion through the base unit: one unit of the formula currency is
            // expressed in base, then that base amount in the target currency. For example, if the
            // first call gives 0.5 and the second turns 0.5 into 0.55, the factor is 0.55 and a
            // cost of 100 becomes 55.
            factor = unitConverter.ConvertValueFromUnitToBase(1, formula.CurrencyId).Value;
            factor = unitConverter.ConvertValueFromBaseToUnit(factor, _overrideCurrencyId ?? wds.CurrencyId).Value;
        }

        // Null for formulas that are not products, and such formulas always take the first branch.
        var product = formula as Product;

        // VisualXXX values are already converted in backend
        if (product == null || product is { IsPostProcessed: true, CloneFromId: 0 })
        {
            // budget prices
            formula.OverlayPrice = formula.OverlayPrice * factor;
            formula.ProductionCost = formula.ProductionCost * factor;
            formula.Margin = formula.Margin * factor;
            formula.AddedCost = formula.AddedCost * factor;
            formula.AddedCostConcentrate = formula.AddedCostConcentrate * factor;

            // Set even when factor stayed 1, so after this branch the formula counts as being in
            // the target currency and a later call will not convert it again.
            formula.CurrencyId = _overrideCurrencyId ?? wds.CurrencyId;

            // total costs
            if (product != null)
            {
                // Only products carry total prices, and they are scaled with the same factor as
                // the budget prices.
                product.TotalPrice = product.TotalPrice * factor;
                product.TotalPriceOnProduct = product.TotalPriceOnProduct * factor;
            }
        }
        else
        {
            // visualizing prices
            formula.VisualOverlayPrice = formula.OverlayPrice * factor;
            // Stored prices and CurrencyId stay unchanged here, and only the Visual fields receive
            // converted values.
            formula.VisualProductionCost = formula.ProductionCost * factor;
            formula.VisualMargin = formula.Margin * factor;
            formula.VisualAddedCost = formula.AddedCost * factor;
            formula.VisualAddedCostConcentrate = formula.AddedCostConcentrate * factor;

            // Since the stored prices keep their own currency, the reference prices below must not
            // be scaled either. So factor drops to 1 and the conversion is handed back to the
            // caller instead.
            referenceCurrencyFactor = factor;
            factor = 1d;
        }

        // top reference prices
        formula.ReferencePricesOnTop.ReferenceTotalPrice = formula.ReferencePricesOnTop.ReferenceTotalPrice * factor;
        // Reference prices are scaled in place only when the stored prices are rewritten; the
        // visualizing branch sets factor to 1 before this point. Null values stay null, because
        // multiplying a nullable double by a number keeps null.
        formula.ReferencePricesOnTop.ReferenceBasisPrice = formula.ReferencePricesOnTop.ReferenceBasisPrice * factor;
        formula.ReferencePricesOnTop.ReferenceConcentratePrice = formula.ReferencePricesOnTop.ReferenceConcentratePrice * factor;

        formula.ReferencePricesOnTop.ReferenceTotalPriceOnProduct = formula.ReferencePricesOnTop.ReferenceTotalPriceOnProduct * factor;
        formula.ReferencePricesOnTop.ReferenceBasisPriceOnProduct = formula.ReferencePricesOnTop.ReferenceBasisPriceOnProduct * factor;
        formula.ReferencePricesOnTop.ReferenceConcentratePriceOnProduct = formula.ReferencePricesOnTop.ReferenceConcentratePriceOnProduct * factor;

        formula.ReferencePricesOnTop.ReferencePricePerReferenceNutrient = formula.ReferencePricesOnTop.ReferencePricePerReferenceNutrient * factor;
        formula.ReferencePricesOnTop.ReferenceTotalPricePerReferenceNutrient = formula.ReferencePricesOnTop.ReferenceTotalPricePerReferenceNutrient * factor;
        formula.ReferencePricesOnTop.ReferenceBasisPricePerReferenceNutrient = formula.ReferencePricesOnTop.ReferenceBasisPricePerReferenceNutrient * factor;
        formula.ReferencePricesOnTop.ReferenceConcentratePricePerReferenceNutrient = formula.ReferencePricesOnTop.ReferenceConcentratePricePerReferenceNutrient * factor;

        formula.ReferencePricesOnTop.ReferenceOverlayPrice = formula.ReferencePricesOnTop.ReferenceOverlayPrice * factor;
        formula.ReferencePricesOnTop.ReferenceProductionCost = formula.ReferencePricesOnTop.ReferenceProductionCost * factor;
        formula.ReferencePricesOnTop.ReferenceMargin = formula.ReferencePricesOnTop.ReferenceMargin * factor;
        formula.ReferencePricesOnTop.ReferenceAddedCost = formula.ReferencePricesOnTop.ReferenceAddedCost * factor;
        formula.ReferencePricesOnTop.ReferenceAddedCostConcentrate = formula.ReferencePricesOnTop.ReferenceAddedCostConcentrate * factor;

        formula.ReferencePricesOnTop.ReferenceActiveProductPrice = formula.ReferencePricesOnTop.ReferenceActiveProductPrice * factor;
        formula.ReferencePricesOnTop.ReferenceConcentrateActiveProductPrice = formula.ReferencePricesOnTop.ReferenceConcentrateActiveProductPrice * factor;
        // Example with a factor of 0.55: the first branch scales everything and returns 1, while
        // the visualizing branch returns 0.55 and leaves every ReferencePricesOnTop field
        // unscaled.
        return referenceCurrencyFactor;
    }

    /// <summary>
    /// For non-post-processed products the Visual fields are scaled in place, so they must already
    /// hold values, such as those written by the visualizing branch of ConvertCostPriceUnits.
    /// Calling this twice scales them twice. Other formulas and post-processed products recompute
    /// the Visual fields from stored prices each time.
    /// </summary>
    public async Task VisualizeCostsWhenCalculatingPrices(WorkingDataSet wds, Formula formula, double currencyFactor = 1d)
    {
        var factor = await CalculateFactor(wds, formula);

        if (formula is Product product && !product.IsPostProcessed)
        {
            formula.VisualProductionCost = formula.VisualProductionCost * factor;
            formula.VisualMargin = formula.VisualMargin * factor;
            formula.VisualAddedCost = formula.VisualAddedCost * factor;
            formula.VisualAddedCostConcentrate = formula.VisualAddedCostConcentrate * factor;
            formula.VisualOverlayPrice = formula.VisualOverlayPrice * factor;
        }
        else
        {
            formula.VisualProductionCost = formula.ProductionCost * factor;
            formula.VisualMargin = formula.Margin * factor;
            formula.VisualAddedCost = formula.AddedCost * factor;
            formula.VisualAddedCostConcentrate = formula.AddedCostConcentrate * factor;
            formula.VisualOverlayPrice = formula.OverlayPrice * factor;
        }

        // When currencyFactor is the value ConvertCostPriceUnits returned, this applies the
        // currency conversion that was held back from the reference prices.
        CalculateReferenceValues(formula, factor, currencyFactor);
    }

    /// <summary>
    /// Always derives the Visual fields from stored prices, so repeated calls give the same result.
    /// The reference values get a currencyFactor of 1.
    /// </summary>
    public async Task VisualizeCosts(WorkingDataSet wds, Formula formula)
    {
        var factor = await CalculateFactor(wds, formula);

        formula.VisualProductionCost = formula.ProductionCost * factor;
        formula.VisualMargin = formula.Margin * factor;
        formula.VisualAddedCost = formula.AddedCost * factor;
        formula.VisualAddedCostConcentrate = formula.AddedCostConcentrate * factor;
        formula.VisualOverlayPrice = formula.OverlayPrice * factor;

        CalculateReferenceValues(formula, factor);
    }

    /// <summary>
    /// Example: factor 2 and currencyFactor 1.1 give refFactor 2.2 and factor 2.2. With an absolute
    /// composition, refFactor is 1.1 while factor is still 2.2.
    /// </summary>
    private static void CalculateReferenceValues(Formula formula, double factor, double currencyFactor = 1d)
    {
        // when absolute composition, factor of 1 needed; a currency factor applies to all fields
        var refFactor = (formula.HasAbsoluteComposition ? 1 : factor) * currencyFactor;
        // Must follow the refFactor line, because refFactor already includes currencyFactor and
        // computing it from the updated factor would apply the currency twice.
        factor *= currencyFactor;

        // With an absolute composition, these fields use refFactor, which is then the currency
        // factor alone. The on-product prices, production cost, margin, added costs and active
        // product prices always use the full factor.
        formula.ReferencePricesOnTop.ReferenceVisualTotalPrice = formula.ReferencePricesOnTop.ReferenceTotalPrice * refFactor;
        formula.ReferencePricesOnTop.ReferenceVisualBasisPrice = formula.ReferencePricesOnTop.ReferenceBasisPrice * refFactor;
        formula.ReferencePricesOnTop.ReferenceVisualConcentratePrice = formula.ReferencePricesOnTop.ReferenceConcentratePrice * refFactor;

        formula.ReferencePricesOnTop.ReferenceVisualTotalPriceOnProduct = formula.ReferencePricesOnTop.ReferenceTotalPriceOnProduct * factor;
        formula.ReferencePricesOnTop.ReferenceVisualBasisPriceOnProduct = formula.ReferencePricesOnTop.ReferenceBasisPriceOnProduct * factor;
        formula.ReferencePricesOnTop.ReferenceVisualConcentratePriceOnProduct = formula.ReferencePricesOnTop.ReferenceConcentratePriceOnProduct * factor;

        formula.ReferencePricesOnTop.ReferenceVisualPricePerReferenceNutrient = formula.ReferencePricesOnTop.ReferencePricePerReferenceNutrient * refFactor;
        formula.ReferencePricesOnTop.ReferenceVisualTotalPricePerReferenceNutrient = formula.ReferencePricesOnTop.ReferenceTotalPricePerReferenceNutrient * refFactor;
        formula.ReferencePricesOnTop.ReferenceVisualBasisPricePerReferenceNutrient = formula.ReferencePricesOnTop.ReferenceBasisPricePerReferenceNutrient * refFactor;
        formula.ReferencePricesOnTop.ReferenceVisualConcentratePricePerReferenceNutrient = formula.ReferencePricesOnTop.ReferenceConcentratePricePerReferenceNutrient * refFactor;

        // The reference overlay price uses refFactor, unlike the formula's VisualOverlayPrice,
        // which the callers scale by the full factor.
        formula.ReferencePricesOnTop.ReferenceVisualOverlayPrice = formula.ReferencePricesOnTop.ReferenceOverlayPrice * refFactor;
        formula.ReferencePricesOnTop.ReferenceVisualProductionCost = formula.ReferencePricesOnTop.ReferenceProductionCost * factor;
        formula.ReferencePricesOnTop.ReferenceVisualMargin = formula.ReferencePricesOnTop.ReferenceMargin * factor;
        formula.ReferencePricesOnTop.ReferenceVisualAddedCost = formula.ReferencePricesOnTop.ReferenceAddedCost * factor;
        formula.ReferencePricesOnTop.ReferenceVisualAddedCostConcentrate = formula.ReferencePricesOnTop.ReferenceAddedCostConcentrate * factor;

        formula.ReferencePricesOnTop.ReferenceVisualActiveProductPrice = formula.ReferencePricesOnTop.ReferenceActiveProductPrice * factor;
        formula.ReferencePricesOnTop.ReferenceVisualConcentrateActiveProductPrice = formula.ReferencePricesOnTop.ReferenceConcentrateActiveProductPrice * factor;
    }
}
