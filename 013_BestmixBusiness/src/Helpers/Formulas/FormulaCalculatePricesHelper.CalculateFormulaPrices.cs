/*
 * Computes display prices for a formula and, recursively, for its nested sub-formulas.
 * CalculatePrices chooses between a product's stored historical price and a walk over the
 * composition in CalculateFormulaPrices. For each recipe-base component, that walk calls
 * CalculatePrices again and passes down the scrap values gathered on the way. Each entry's price
 * gets discounts, added cost, production cost, margin and scrap before it is summed. Results go
 * back onto the formula and its composition values. The shared working data set, the override
 * currency and weight unit, and the cached unit converter supply every conversion.
 */
using System;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Customer;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.ListObjects;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using System.Collections.ObjectModel;
using Norrorel.Framework.Security;

namespace Bestmix.Business.Helpers.Formulas;

public partial class FormulaCalculatePricesHelper
{
  /// <summary>
  /// The factor is 1 unless the formula has a cost, margin, overlay or reference total. In that
  /// case it is the inverse of one base unit expressed in the price weight unit. For example, a
  /// conversion result of 1000 gives 0.001. The override weight unit wins over the working data
  /// set's unit.
  /// </summary>
  private async Task<double> CalculateFactor(WorkingDataSet wds,Formula formula)
  {
    double num = 1.0;
    if ((formula.ProductionCost ?? 0.0) != 0.0 || (formula.Margin ?? 0.0) != 0.0 || (formula.AddedCost ?? 0.0) != 0.0
        || (formula.AddedCostConcentrate ?? 0.0) != 0.0 || (formula.OverlayPrice ?? 0.0) != 0.0 || (formula.ReferencePricesOnTop.ReferenceTotalPrice ?? 0.0) != 0.0)
    {
      var unitConverterValue = await GetUnitConverter();
      int? priceWeightUnitId = _overridePriceWeightUnitId;
      int? weightUnitId = priceWeightUnitId.HasValue ? priceWeightUnitId : wds.PriceWeightUnitId;
      double? convertedValue = unitConverterValue.ConvertValueFromBaseToUnit(new double?(1.0), weightUnitId, false);
      double divisor = convertedValue.Value;
      num = num / divisor;
    }
    return num;
  }
  /// <summary>
  /// A null or zero cost is returned unchanged. Otherwise the cost is divided by the base value of
  /// one price weight unit, moving it from the display weight unit back to base.
  /// </summary>
  public async Task<double?> ConvertVisualCost2Base(double? visualCost)
  {
    double? cost = visualCost;
    if (cost.HasValue && cost.GetValueOrDefault() != 0.0)
    {
      var unitConverterValue = await GetUnitConverter();
      double? baseValue = unitConverterValue.ConvertValueFromUnitToBase(new double?(1.0), this._wds.PriceWeightUnitId, false);
      double? factor = 1.0 / baseValue;
      cost = cost * factor;
    }
    return cost;
  }
  /// <summary>
  /// Returns the price, whether it came from an overlay, and the scrap adder that the caller
  /// multiplies by the component amount. Prices on top are refreshed after either path has set the
  /// visual totals.
  /// </summary>
  private async Task<Tuple<double?, bool, double?>> CalculatePrices(
    Formula mainFormula,NorrorelTypedId formulaTypedId,FormulaCalculatePricesParameters parameters,
    MaterialDiscountsCollection materialDiscounts,List<double?>? subFormulaScrapValues = null)
  {
    Formula formula = mainFormula.GetSelfOrSubFormula(formulaTypedId);
    Product product = formula as Product;
    var currencyFactor = await this.ConvertCostPriceUnits(formula,this._wds);
    await this.VisualizeCostsWhenCalculatingPrices(this._wds,formula,currencyFactor);
    bool isPriceOverlay = false;
    double? newPrice = new double?();
    double? hierarchyScrapPriceAdder = new double?();
    // A stored historical price is used only for a product flagged with one that is also among the
    // main formula's included sub-products. Any other formula is priced from its composition.
    if (this.IsProductWithHistoricalPrice(product,mainFormula.IncludedSubProducts.Select(x => x.Id).ToHashSet()))
    {
      (double? value, bool IsPriceOverlay) = await CalculateProductHistoricalPrice(product,parameters.ApplyAddedCost);
      newPrice = value;
      isPriceOverlay = IsPriceOverlay;
    }
    else
    {
      (double? value, bool IsPriceOverlay, double? hierarchyScrapPriceAdder1) = await this.CalculateFormulaPrices(mainFormula,formula,product,formulaTypedId,parameters,materialDiscounts,subFormulaScrapValues);
      newPrice = value;
      isPriceOverlay = IsPriceOverlay;
      hierarchyScrapPriceAdder = hierarchyScrapPriceAdder1;
    }
    if (parameters.UpdatePricesOnTop)
      this.SetVisualPriceOnTop(mainFormula,formula,this._formulaHelper,this._wds,parameters.ExcludePriceDiffs);
    FormulaCalculatePricesHelper.SetReferenceVisualPriceOnTop(formula);
    return new Tuple<double?, bool, double?>(newPrice,isPriceOverlay,hierarchyScrapPriceAdder);
  }
  /// <summary>
  /// A null product never counts as having a historical price.
  /// </summary>
  private bool IsProductWithHistoricalPrice(Product? product, HashSet<int> mainProductIds)
  {
    return product != null && product.HasHistoricalPrice == true && mainProductIds.Contains(product.Id);
  }
  private async Task<(double? newPrice, bool IsPriceOverlay)> CalculateProductHistoricalPrice(Product? product,bool applyAddedCost)
  {
    // An overlay price takes precedence over the stored total price and marks the result as an
    // overlay.
    bool isPriceOverlay = product.OverlayPrice.HasValue;
    double? priceOnProduct = product.OverlayPrice.HasValue ? product.OverlayPrice : product.TotalPriceOnProduct;
    var unitConverterValue = await GetUnitConverter();
    double? priceConverted = GetPriceConverted(priceOnProduct,product.CurrencyId,unitConverterValue);
    product.VisualTotalPrice = priceConverted;
    product.VisualTotalPriceOnProduct = priceConverted;
    return (priceConverted, isPriceOverlay);
  }
  private async Task<(double? newPrice, bool IsPriceOverlay, double? hierarchyScrapPriceAdder)> CalculateFormulaPrices(
    Formula? mainFormula, Formula? formula, Product? product, NorrorelTypedId formulaTypedId,
    FormulaCalculatePricesParameters parameters,MaterialDiscountsCollection materialDiscounts,List<double?>? subFormulaScrapValues = null)
  {
    bool isPriceOverlay = false;
    double totalIngoing = 0.0;
    double totalEvaporated = 0.0;
    double basis = 0.0;
    double basisEvaporated = 0.0;
    double concentrate = 0.0;
    double concentrateEvaporated = 0.0;
    double evaporationFactor = formula.EvaporationFactor;
    // Prices are looked up only when a pricelist is set and the user may read it. Without one, the
    // nullable totals below start as null and stay null through lifted arithmetic.
    bool hasPricelistPermission = formula.IngredientPricelistId.HasValue;
    if (hasPricelistPermission)
      hasPricelistPermission = await this._businessServices.SecurityManager.HasEntityPermission(formula.IngredientPricelistId.Value, BestmixDomainType.IngredientPricelist, EntityPermission.Read);
    int? formulaPriceListId = hasPricelistPermission ? formula.IngredientPricelistId : null;
    double? totalVisualPrice = formulaPriceListId.HasValue ? new double?(0.0) : null;
    double? totalScrapPriceAdder = formulaPriceListId.HasValue ? new double?(0.0) : null;
    double? basisVisualPrice = formulaPriceListId.HasValue ? new double?(0.0) : null;
    double? concentrateVisualPrice = formulaPriceListId.HasValue ? new double?(0.0) : null;
    var unitConverterValue = await GetUnitConverter();
    foreach (CompositionValue compositionValue in (Collection<CompositionValue>) formula.Composition)
    {
      double? visualPriceOnProduct = null;
      double? visualPriceOnDm = null;
      double? visualPriceOnPercentDm = null;
      double? dryMatterValue = null;
      bool isMaterialPriceOverlay = false;
      int? ingredientPriceCustomerId = null;
      int? ingredientPriceSiteId = null;
      bool isPriceDefaultSelected = false;
      bool isAcceptedMissingPrice = false;
      double? compositionValueScrapAdder = null;
      // A recipe-base entry is a sub-formula, so it is priced recursively rather than from the
      // pricelist.
      if (compositionValue.IsRecipeBase)
      {
        // A fresh list is built for each component, so one branch's scrap value never reaches its
        // siblings or the parent's list. For example, a parent list [0.1] plus this material's
        // 0.05 passes [0.1, 0.05] down.
        List<double?> subFormulaScrapValuesIncludingRecipeBase = new List<double?>();
        if (subFormulaScrapValues.IsNotNullOrEmpty())
          subFormulaScrapValuesIncludingRecipeBase.AddRange(subFormulaScrapValues);
        Bestmix.Domain.Blobs.MaterialScrapValue materialScrapValue = formula.MaterialScrapValues.Find(compositionValue.MaterialTypedId);
        if (materialScrapValue != null)
        {
          double? scrapValue = materialScrapValue.ScrapValue;
          if (scrapValue.HasValue)
            subFormulaScrapValuesIncludingRecipeBase.Add(materialScrapValue.ScrapValue);
        }
        (double? subFormulaPrice, bool IsPriceOverlay, double? scrapAdder) = await this.CalculatePrices(mainFormula,compositionValue.MaterialTypedId,parameters,materialDiscounts,subFormulaScrapValuesIncludingRecipeBase);
        visualPriceOnProduct = subFormulaPrice;
        isMaterialPriceOverlay = IsPriceOverlay;
        compositionValueScrapAdder = scrapAdder;
      }
      else if (formulaPriceListId.HasValue)
      {
        PriceData priceData = new PriceData(formulaPriceListId.GetValueOrDefault(),formula.SiteId,formula.CustomerId, compositionValue.Id);
        // Inside this branch a pricelist id is always present, so the first alternative is always
        // taken. The key is looked up in the main formula's stored prices, with the newly built
        // entry as the fallback.
        priceData = formulaPriceListId.HasValue || product == null || product.IsPostProcessed ? (!formulaPriceListId.HasValue ? null : mainFormula.Prices.GetByDomainKey(priceData.DomainKey)) ?? priceData : mainFormula.Prices.GetByDomainKey(priceData.DomainKey) ?? priceData;
        // A concentrate without its own concentrate recipe on the main formula is handled with the
        // ration domain type for missing-price defaults.
        string domainTypeName = formula.IsConcentrate && !mainFormula.ConcentrateRecipeId.HasValue ? BestmixDomainType.Ration.Name : formulaTypedId.DomainTypeName;
        Tuple<PriceData, bool> tuple = (await this.CostsHelper()).ApplyPriceForMissingIngredientPriceIfRequired(priceData,domainTypeName);
        priceData = tuple.Item1;
        dryMatterValue = priceData.DryMatterValue;
        visualPriceOnProduct = priceData.VisualPriceOnProduct;
        visualPriceOnDm = priceData.VisualPriceOnDM;
        visualPriceOnPercentDm = priceData.VisualPriceOnPercentDM;
        isMaterialPriceOverlay = priceData.IsPriceOverlay;
        ingredientPriceCustomerId = new int?(priceData.IngredientPriceCustomerId);
        ingredientPriceSiteId = new int?(priceData.IngredientPriceSiteId);
        // The second tuple item reports whether a default price replaced a missing one. Such
        // prices are excluded from discounts and passed to the added-cost step.
        isPriceDefaultSelected = tuple.Item2;
        isAcceptedMissingPrice = priceData.HasAcceptedMissingPrice;
      }
      // Discounts apply only to ingredients priced from a real price entry. The cast assumes every
      // ingredient's material is a list ingredient.
      if (parameters.ApplyDiscount && compositionValue.IsIngredient && !isPriceDefaultSelected)
      {
        ListIngredient part = (ListIngredient) compositionValue.Material;
        var discountResult = MaterialDiscountsHelper.ApplyDiscount(visualPriceOnProduct, visualPriceOnDm, visualPriceOnPercentDm, dryMatterValue, part.Id, part.PriceBaseName, materialDiscounts, mainFormula, formula, unitConverterValue, new Func<double?, int?, Bestmix.Business.Helpers.UnitConverter.UnitConverter, double?>(this.GetPriceConverted));
        visualPriceOnProduct = discountResult.PriceOnProduct;
        visualPriceOnDm = discountResult.PriceOnDM;
        visualPriceOnPercentDm = discountResult.PriceOnPercentDM;
        compositionValue.IsDiscountApplied = discountResult.IsDiscountApplied;
      }
      else
        compositionValue.IsDiscountApplied = false;
      compositionValue.VisualPriceOnDM = visualPriceOnDm;
      compositionValue.VisualPriceOnPercentDM = visualPriceOnPercentDm;
      compositionValue.IsPriceOverlay = isMaterialPriceOverlay;
      compositionValue.IsPriceDefault = isPriceDefaultSelected;
      compositionValue.IngredientPriceCustomerId = ingredientPriceCustomerId;
      compositionValue.IngredientPriceSiteId = ingredientPriceSiteId;
      compositionValue.HasAcceptedMissingPrice = isAcceptedMissingPrice;
      // For products, stored material info overrides the calculated overlay, default and
      // site/customer values wherever it holds a value.
      if (mainFormula.IsProduct)
      {
        MaterialInfo materialInfo = formula.FormulaMaterialInfos.GetByDomainKey(new MaterialInfo(compositionValue.MaterialTypedId,
          compositionValue.IsConcentrate).DomainKey);
        if (materialInfo != null)
        {
          compositionValue.IsPriceOverlay = materialInfo.IsPriceOverlay.GetValueOrDefault(isMaterialPriceOverlay);
          compositionValue.IsPriceDefault = materialInfo.IsPriceDefault.GetValueOrDefault(isPriceDefaultSelected);
          compositionValue.IngredientPriceSiteId = materialInfo.IngredientPriceSiteId.HasValue ? materialInfo.IngredientPriceSiteId : ingredientPriceSiteId;
          compositionValue.IngredientPriceCustomerId = materialInfo.IngredientPriceCustomerId.HasValue ? materialInfo.IngredientPriceCustomerId : ingredientPriceCustomerId;
        }
      }
      double? localScrapValueAdder = new double?(0.0);
      // Scrap is compounded across this material's value and every ancestor's value. For example,
      // 0.05 and [0.1] give 1.05 × 1.1 = 1.155, so a price of 20 adds 20 × 0.155 = 3.1.
      // Recipe-base entries instead contribute the adder returned from recursion.
      if (compositionValue.IsIngredient || compositionValue.IsPriceOverlay)
      {
        double? materialScrapValue = formula.MaterialScrapValues.Find(compositionValue.MaterialTypedId)?.ScrapValue;
        double materialScrapValueFactor = 1.0 + materialScrapValue.GetValueOrDefault();
        if (subFormulaScrapValues.IsNotNullOrEmpty())
          subFormulaScrapValues.ForEach(sv => { materialScrapValueFactor *= 1.0 + sv.GetValueOrDefault(); });
        localScrapValueAdder = visualPriceOnProduct * (materialScrapValueFactor - 1.0);
      }
      CostsHelper costsHelper = await this.CostsHelper();
      if (parameters.ApplyAddedCost)
        visualPriceOnProduct = costsHelper.ApplyAddedCost(formula, visualPriceOnProduct, isPriceDefaultSelected, false);
      // The stored component price includes added cost but not production cost or margin, which
      // are applied next.
      double? priceBeforeCosts = visualPriceOnProduct;
      compositionValue.VisualPrice = visualPriceOnProduct;
      if (parameters.ApplyProductionCost)
        visualPriceOnProduct = costsHelper.ApplyProductionCost(formula, visualPriceOnProduct);
      if (parameters.ApplyMargin)
        visualPriceOnProduct = costsHelper.ApplyMargin(formula, visualPriceOnProduct);
      // Only the cost increase is scaled by the evaporation factor. For example, a price of 10
      // raised to 12 with factor 0.8 gives 10 + 2/0.8 = 12.5.
      if (visualPriceOnProduct.HasValue)
      {
        double costsDifference = visualPriceOnProduct.GetValueOrDefault() - priceBeforeCosts.GetValueOrDefault();
        visualPriceOnProduct = new double?(priceBeforeCosts.GetValueOrDefault() + costsDifference / evaporationFactor);
      }
      // A missing amount counts as zero. Such an entry adds nothing to the amounts, prices or
      // scrap.
      double amount = compositionValue.AmountAbsolute.GetValueOrDefault();
      double evaporatedAmount = amount / evaporationFactor;
      double price = visualPriceOnProduct.GetValueOrDefault() * amount;
      totalIngoing += amount;
      totalEvaporated += evaporatedAmount;
      totalVisualPrice = totalVisualPrice + price;
      // Each entry's scrap adder is weighted by its amount, matching how prices are summed.
      totalScrapPriceAdder = totalScrapPriceAdder + (localScrapValueAdder.GetValueOrDefault() + compositionValueScrapAdder.GetValueOrDefault()) * amount;
      if (!compositionValue.IsConcentrate)
      {
        basis += amount;
        basisEvaporated += evaporatedAmount;
        basisVisualPrice = basisVisualPrice + price;
      }
      else
      {
        concentrate += amount;
        concentrateEvaporated += evaporatedAmount;
        concentrateVisualPrice = concentrateVisualPrice + price;
      }
    }
    double totalDivisor = totalEvaporated;
    // A nested concentrate or absolute-composition sub-formula is normalised to a price per
    // evaporated amount here. The divisor then becomes 1, so its per-product price is not divided
    // again.
    if (formula != mainFormula && (formula.IsConcentrate || formula.HasAbsoluteComposition))
    {
      totalDivisor = 1.0;
      totalVisualPrice = totalIngoing != 0.0 ? totalVisualPrice / totalEvaporated : new double?(0.0);
      totalScrapPriceAdder = totalIngoing != 0.0 ? totalScrapPriceAdder / totalEvaporated : new double?(0.0);
      basisVisualPrice = basis != 0.0 ? basisVisualPrice / basisEvaporated : new double?(0.0);
      concentrateVisualPrice = concentrate != 0.0 ? concentrateVisualPrice / concentrateEvaporated : new double?(0.0);
    }
    // Scrap is added to the price only at the top level. Sub-formulas return their adder
    // separately so the caller can weight it by amount.
    if (mainFormula == formula)
      totalVisualPrice = totalVisualPrice + totalScrapPriceAdder;
    // A zero factor becomes null, so the divisions below yield null instead of dividing by zero.
    if (parameters.Factor == 0.0)
      parameters.Factor = new double?();
    // With no product, id 0 is looked up.
    bool isIncludedSubProduct = mainFormula.IncludedSubProducts.Select(x => x.Id).ToHashSet().Contains(product?.Id ?? 0);
    // When calculation is avoided, a product that is not an included sub-product shows its stored
    // prices, converted to the display currency and unit.
    if (parameters.AvoidCalculationPrice && !isIncludedSubProduct)
    {
      formula.VisualTotalPriceOnProduct = this.GetPriceConverted(product.TotalPriceOnProduct, product.CurrencyId,unitConverterValue);
      formula.VisualTotalPrice = this.GetPriceConverted(product.TotalPrice, product.CurrencyId,unitConverterValue) / parameters.Factor;
    }
    else
    {
      formula.VisualTotalPrice = totalVisualPrice / parameters.Factor;
      formula.VisualTotalPriceOnProduct = totalDivisor != 0.0 ? totalVisualPrice / totalDivisor : new double?(0.0);
    }
    // An overlay price replaces the computed total after conversion to the display currency and
    // price weight unit. The scrap adder is zeroed so the caller adds none on top.
    if (formula.OverlayPrice.HasValue)
    {
      totalVisualPrice = new double?(formula.OverlayPrice.Value);
      totalVisualPrice = new double?(unitConverterValue.ConvertValueFromUnitToUnit(totalVisualPrice,formula.CurrencyId,this._overrideCurrencyId ?? this._wds.CurrencyId).GetValueOrDefault());
      int? priceWeightUnitId = this._overridePriceWeightUnitId;
      int? weightUnitId = priceWeightUnitId.HasValue ? priceWeightUnitId : this._wds.PriceWeightUnitId;
      double? convertedValue = unitConverterValue.ConvertValueFromBaseToUnit(new double?(1.0), weightUnitId, false);
      double weightDivisor = convertedValue.Value;
      totalVisualPrice = totalVisualPrice / weightDivisor;
      formula.OverlayPriceOnProduct = totalVisualPrice;
      isPriceOverlay = true;
      totalScrapPriceAdder = new double?(0.0);
    }
    // When the formula is itself a concentrate, the basis and concentrate divisors become 1 and
    // the accumulated sums are used as per-product prices directly.
    if (formula.FormulateAsConcentrate)
    {
      formula.VisualBasisPrice = basisVisualPrice / parameters.Factor;
      basisEvaporated = !formula.IsConcentrate ? basisEvaporated : 1.0;
      formula.VisualBasisPriceOnProduct = basisEvaporated != 0.0 ? basisVisualPrice / basisEvaporated : new double?(0.0);
      formula.VisualConcentratePrice = concentrateVisualPrice / parameters.Factor;
      concentrateEvaporated = !formula.IsConcentrate ? concentrateEvaporated : 1.0;
      formula.VisualConcentratePriceOnProduct = concentrateEvaporated != 0.0 ? concentrateVisualPrice / concentrateEvaporated : new double?(0.0);
    }
    // Runs after all prices are set, so the missing-price check sees the final composition values.
    await this.ApplyIngredientNotAvailableForMissingIngredientPriceIfRequired(formula.MaterialConstraints, formula.Composition,formulaTypedId.DomainTypeName);
    return (totalVisualPrice,isPriceOverlay,totalScrapPriceAdder);
  }
}
