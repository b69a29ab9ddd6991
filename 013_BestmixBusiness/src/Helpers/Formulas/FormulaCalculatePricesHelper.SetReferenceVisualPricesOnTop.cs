/*
 * Records a formula's displayed on-top price values as reference values, then derives converted
 * reference prices from them. Each displayed value's serialized text is parsed into a nullable
 * double and stored on ReferencePricesOnTop. The active product prices come from the formula's own
 * product data and from its first concentrate sub-recipe. SetReferenceVisualPriceOnTop then runs
 * on these visual fields, and each reference price is its visual value times a factor built from
 * the unit converter. The passed formula is changed in place and nothing is returned.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Formulas;

public partial class FormulaCalculatePricesHelper
{

    /// <summary>
    /// Needs formula, its ReferencePricesOnTop and every Visual…OnTop object to be non-null,
    /// because they are dereferenced directly; only the FormulaRelatedData and IncludedSubRecipes
    /// chains are null-conditional.
    /// </summary>
    private async Task SetReferenceVisualPricesOnTop(Formula formula)
    {
        var helper = await GetUnitConverter();

        // Reciprocal of one price-weight unit expressed in base units: if one such unit converts
        // to 1000 base units, priceFactor is 0.001. A conversion result of zero gives infinity
        // under double division rather than throwing.
        double? priceFactor = 1 / helper.ConvertValueFromUnitToBase(1, _wds.PriceWeightUnitId);

        // Absolute compositions leave the weight-based prices unscaled (factor 1); otherwise they
        // are scaled like the on-product prices.
        double? weightConversionFactor = formula.HasAbsoluteComposition ? 1 : priceFactor;

        // Each reference visual field takes the parsed serialized display text of its matching
        // on-top visual value.
        formula.ReferencePricesOnTop.ReferenceVisualTotalPrice = formula.VisualTotalPriceOnTop.SerializedVisualValue.ToNullableDouble();
        formula.ReferencePricesOnTop.ReferenceVisualBasisPrice = formula.VisualBasisPriceOnTop.SerializedVisualValue.ToNullableDouble();
        formula.ReferencePricesOnTop.ReferenceVisualConcentratePrice = formula.VisualConcentratePriceOnTop.SerializedVisualValue.ToNullableDouble();

        formula.ReferencePricesOnTop.ReferenceVisualTotalPriceOnProduct = formula.VisualTotalPriceOnProductOnTop.SerializedVisualValue.ToNullableDouble();
        formula.ReferencePricesOnTop.ReferenceVisualBasisPriceOnProduct = formula.VisualBasisPriceOnProductOnTop.SerializedVisualValue.ToNullableDouble();
        formula.ReferencePricesOnTop.ReferenceVisualConcentratePriceOnProduct = formula.VisualConcentratePriceOnProductOnTop.SerializedVisualValue.ToNullableDouble();

        formula.ReferencePricesOnTop.ReferenceVisualPricePerReferenceNutrient = formula.VisualPricePerReferenceNutrientOnTop.SerializedVisualValue.ToNullableDouble();
        formula.ReferencePricesOnTop.ReferenceVisualTotalPricePerReferenceNutrient = formula.VisualTotalPricePerReferenceNutrientOnTop.SerializedVisualValue.ToNullableDouble();
        formula.ReferencePricesOnTop.ReferenceVisualBasisPricePerReferenceNutrient = formula.VisualBasisPricePerReferenceNutrientOnTop.SerializedVisualValue.ToNullableDouble();
        formula.ReferencePricesOnTop.ReferenceVisualConcentratePricePerReferenceNutrient = formula.VisualConcentratePricePerReferenceNutrientOnTop.SerializedVisualValue.ToNullableDouble();

        formula.ReferencePricesOnTop.ReferenceVisualOverlayPrice = formula.VisualOverlayPriceOnTop.SerializedVisualValue.ToNullableDouble();

        formula.ReferencePricesOnTop.ReferenceVisualProductionCost = formula.VisualProductionCostOnTop.SerializedVisualValue.ToNullableDouble();
        formula.ReferencePricesOnTop.ReferenceVisualMargin = formula.VisualMarginOnTop.SerializedVisualValue.ToNullableDouble();
        formula.ReferencePricesOnTop.ReferenceVisualAddedCost = formula.VisualAddedCostOnTop.SerializedVisualValue.ToNullableDouble();
        formula.ReferencePricesOnTop.ReferenceVisualAddedCostConcentrate = formula.VisualAddedCostConcentrateOnTop.SerializedVisualValue.ToNullableDouble();
        formula.ReferencePricesOnTop.ReferenceVisualActiveProductPrice = formula.VisualProductPriceOnTop.SerializedVisualValue.ToNullableDouble();

        formula.ReferencePricesOnTop.ReferenceVisualConcentrateActiveProductPrice = formula.VisualConcentrateProductPriceOnTop.SerializedVisualValue.ToNullableDouble();
        // The null-conditional chain gives null when related data or product data is absent.
        formula.ReferencePricesOnTop.ReferenceVisualActiveProductPrice = formula.FormulaRelatedData?.ProductData?.VisualProductPrice;

        // Takes the first included sub-recipe flagged IsConcentrate; null when there are no
        // included sub-recipes or none is a concentrate.
        formula.ReferencePricesOnTop.ReferenceVisualConcentrateActiveProductPrice = formula.IncludedSubRecipes?.FirstOrDefault(x => x.IsConcentrate)?.FormulaRelatedData?.ProductData?.VisualProductPrice;

        // Runs after every reference visual field is filled and before the conversions below, so
        // the conversions use whatever values the visual fields hold after this call.
        SetReferenceVisualPriceOnTop(formula);

        #region Calculate reference prices

        // Lifted nullable multiplication, so a null visual value or factor leaves the reference
        // price null. Example: a visual total of 250 with priceFactor 0.001 gives 0.25 for a
        // non-absolute composition, while an absolute one keeps 250.
        formula.ReferencePricesOnTop.ReferenceTotalPrice = formula.ReferencePricesOnTop.ReferenceVisualTotalPrice * weightConversionFactor;
        formula.ReferencePricesOnTop.ReferenceBasisPrice = formula.ReferencePricesOnTop.ReferenceVisualBasisPrice * weightConversionFactor;
        formula.ReferencePricesOnTop.ReferenceConcentratePrice = formula.ReferencePricesOnTop.ReferenceVisualConcentratePrice * weightConversionFactor;
        // On-product prices, production cost, margin and added costs use priceFactor even when the
        // composition is absolute.
        formula.ReferencePricesOnTop.ReferenceTotalPriceOnProduct = formula.ReferencePricesOnTop.ReferenceVisualTotalPriceOnProduct * priceFactor;
        formula.ReferencePricesOnTop.ReferenceBasisPriceOnProduct = formula.ReferencePricesOnTop.ReferenceVisualBasisPriceOnProduct * priceFactor;
        formula.ReferencePricesOnTop.ReferenceConcentratePriceOnProduct = formula.ReferencePricesOnTop.ReferenceVisualConcentratePriceOnProduct * priceFactor;
        formula.ReferencePricesOnTop.ReferencePricePerReferenceNutrient = formula.ReferencePricesOnTop.ReferenceVisualPricePerReferenceNutrient * weightConversionFactor;
        formula.ReferencePricesOnTop.ReferenceTotalPricePerReferenceNutrient = formula.ReferencePricesOnTop.ReferenceVisualTotalPricePerReferenceNutrient * weightConversionFactor;
        formula.ReferencePricesOnTop.ReferenceBasisPricePerReferenceNutrient = formula.ReferencePricesOnTop.ReferenceVisualBasisPricePerReferenceNutrient * weightConversionFactor;
        formula.ReferencePricesOnTop.ReferenceConcentratePricePerReferenceNutrient = formula.ReferencePricesOnTop.ReferenceVisualConcentratePricePerReferenceNutrient * weightConversionFactor;
        formula.ReferencePricesOnTop.ReferenceOverlayPrice = formula.ReferencePricesOnTop.ReferenceVisualOverlayPrice * weightConversionFactor;
        formula.ReferencePricesOnTop.ReferenceProductionCost = formula.ReferencePricesOnTop.ReferenceVisualProductionCost * priceFactor;
        formula.ReferencePricesOnTop.ReferenceMargin = formula.ReferencePricesOnTop.ReferenceVisualMargin * priceFactor;
        formula.ReferencePricesOnTop.ReferenceAddedCost = formula.ReferencePricesOnTop.ReferenceVisualAddedCost * priceFactor;
        formula.ReferencePricesOnTop.ReferenceAddedCostConcentrate = formula.ReferencePricesOnTop.ReferenceVisualAddedCostConcentrate * priceFactor;

        // Reads product data directly instead of the reference visual fields, so changes that
        // SetReferenceVisualPriceOnTop makes to those fields do not reach these two results.
        formula.ReferencePricesOnTop.ReferenceActiveProductPrice = formula.FormulaRelatedData?.ProductData?.VisualProductPrice * weightConversionFactor;
        formula.ReferencePricesOnTop.ReferenceConcentrateActiveProductPrice = formula.IncludedSubRecipes?.FirstOrDefault(x => x.IsConcentrate)?.FormulaRelatedData?.ProductData?.VisualProductPrice * weightConversionFactor;

        #endregion
    }

}
