/*
 * Converts product prices between currencies and weight units, fills a formula's "on top" display
 * price fields along with their differences from earlier values, and rescales those differences
 * for a chosen currency. It also flags ingredient constraints whose composition entry has no
 * price, and writes a user-edited ingredient price back into the main formula's Prices collection.
 * For an edit, the row is found by domain key (a missing row throws), and a null price deletes it.
 * Otherwise the entered value is converted into the row's price base, CalculateNewPriceData
 * decides whether the edit lands on the original row or on a site or customer copy, and
 * ApplyChangesToPrices stores it.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Formulas
{
    public partial class FormulaCalculatePricesHelper
    {
        /// <summary>
        /// Builds a fresh unit converter, moves the product's total price from the product's
        /// currency into the working data set's currency, then rescales it by how many price-weight
        /// units one base unit equals. A null from any conversion makes the result null.
        /// </summary>
        public async Task<double?> GetHistoricalProductPrice(Product product)
        {
            var unitConverter = await UnitConverterFactory.BuildUnitConverter(_businessServices);
            // kgEquivalent is the size of one base unit expressed in the working data set's price
            // weight unit.
            double? kgEquivalent = unitConverter.ConvertValueFromBaseToUnit(1, _businessServices.WorkingDataSet.PriceWeightUnitId);
            // The price goes through the base currency, because the converter only converts
            // between a unit and the base.
            double? putPriceInEuroBase = unitConverter.ConvertValueFromUnitToBase(product.TotalPriceOnProduct, product.CurrencyId);
            double? priceInKgUnit = unitConverter.ConvertValueFromBaseToUnit(putPriceInEuroBase, _businessServices.WorkingDataSet.CurrencyId);
            // Dividing by kgEquivalent turns a price per base unit into a price per price-weight
            // unit; for example, kgEquivalent 0.001 and a price of 2 give 2 × 1000 = 2000.
            var priceInKgUnitTimesKgEquivalent = priceInKgUnit * (1 / kgEquivalent);
            return priceInKgUnitTimesKgEquivalent;
        }
        /// <summary>
        /// Copies the formula's computed prices into the VisualValue of each "on top" field. When
        /// excludePriceDiffs is true, only the values are copied and the ValueDifference and
        /// ValueDifferenceNumeric of every field are left untouched. Total, basis and concentrate
        /// prices go through ApplyFactor100, with the flag set when the composition is absolute or
        /// not percentual; the on-product variants are copied as they are.
        /// </summary>
        private void SetVisualPriceOnTop(Formula mainFormula, Formula formula, FormulaHelper formulaHelper, WorkingDataSet wds, bool excludePriceDiffs)
        {
            if (excludePriceDiffs)
            {
                formula.VisualTotalPriceOnTop.VisualValue = formulaHelper.ApplyFactor100(mainFormula, formula, formula.VisualTotalPrice, formula.HasAbsoluteComposition || (!formula.IsPercentual));
                formula.VisualTotalPriceOnProductOnTop.VisualValue = formula.VisualTotalPriceOnProduct;
                formula.VisualBasisPriceOnTop.VisualValue = formulaHelper.ApplyFactor100(mainFormula, formula, formula.VisualBasisPrice, formula.HasAbsoluteComposition || (!formula.IsPercentual));
                formula.VisualBasisPriceOnProductOnTop.VisualValue = formula.VisualBasisPriceOnProduct;
                formula.VisualConcentratePriceOnTop.VisualValue = formulaHelper.ApplyFactor100(mainFormula, formula, formula.VisualConcentratePrice, formula.HasAbsoluteComposition || (!formula.IsPercentual));
                formula.VisualConcentratePriceOnProductOnTop.VisualValue = formula.VisualConcentratePriceOnProduct;
                formula.VisualOverlayPriceOnTop.VisualValue = formula.OverlayPriceOnProduct;
                formula.VisualProductionCostOnTop.VisualValue = formula.VisualProductionCost;
                formula.VisualMarginOnTop.VisualValue = formula.VisualMargin;
                formula.VisualAddedCostOnTop.VisualValue = formula.VisualAddedCost;
                formula.VisualAddedCostConcentrateOnTop.VisualValue = formula.VisualAddedCostConcentrate;
                // The concentrate product price comes from the first included sub-recipe marked
                // IsConcentrate; with no such sub-recipe, or no sub-recipes at all, it becomes
                // null.
                formula.VisualProductPriceOnTop.VisualValue = formula.FormulaRelatedData?.ProductData?.VisualProductPrice;
                formula.VisualConcentrateProductPriceOnTop.VisualValue = formula.IncludedSubRecipes?.FirstOrDefault(x => x.IsConcentrate)?.FormulaRelatedData?.ProductData?.VisualProductPrice;
                formula.VisualHistoricalProductPriceOnTop.VisualValue = formula.FormulaRelatedData?.ProductData?.VisualHistoricalProductPrice;
                return;
            }


            // The old VisualValue must be read before it is overwritten, because the difference is
            // taken between the previous and the new value of the same field.
            double? formerValue = (double?)formula.VisualTotalPriceOnTop.VisualValue;
            formula.VisualTotalPriceOnTop.VisualValue = formulaHelper.ApplyFactor100(mainFormula, formula, formula.VisualTotalPrice, formula.HasAbsoluteComposition || (!formula.IsPercentual));
            double? newValue = (double?)formula.VisualTotalPriceOnTop.VisualValue;
            (formula.VisualTotalPriceOnTop.ValueDifference, formula.VisualTotalPriceOnTop.ValueDifferenceNumeric) = ValueComparisonHelper.CalculateSignedAndNumericDifference(formerValue, newValue, formula.FormulaRelatedData?.Template?.PriceDifferenceName, formula.VisualTotalPriceOnTop.NumberOfDecimals);

            // formerValue is reused for each field, so each read has to sit directly before the
            // assignment that replaces it.
            formerValue = (double?)formula.VisualTotalPriceOnProductOnTop.VisualValue;
            formula.VisualTotalPriceOnProductOnTop.VisualValue = formula.VisualTotalPriceOnProduct;
            var newValue2 = (double?)formula.VisualTotalPriceOnProductOnTop.VisualValue;
            (formula.VisualTotalPriceOnProductOnTop.ValueDifference, formula.VisualTotalPriceOnProductOnTop.ValueDifferenceNumeric) = ValueComparisonHelper.CalculateSignedAndNumericDifference(formerValue, newValue2, formula.FormulaRelatedData?.Template?.PriceDifferenceName, formula.VisualTotalPriceOnProductOnTop.NumberOfDecimals);

            formerValue = (double?)formula.VisualBasisPriceOnTop.VisualValue;
            formula.VisualBasisPriceOnTop.VisualValue = formulaHelper.ApplyFactor100(mainFormula, formula, formula.VisualBasisPrice, formula.HasAbsoluteComposition || (!formula.IsPercentual));
            newValue = (double?)formula.VisualBasisPriceOnTop.VisualValue;
            (formula.VisualBasisPriceOnTop.ValueDifference, formula.VisualBasisPriceOnTop.ValueDifferenceNumeric) = ValueComparisonHelper.CalculateSignedAndNumericDifference(formerValue, newValue, formula.FormulaRelatedData?.Template?.PriceDifferenceName, formula.VisualBasisPriceOnTop.NumberOfDecimals);

            formerValue = (double?)formula.VisualBasisPriceOnProductOnTop.VisualValue;
            formula.VisualBasisPriceOnProductOnTop.VisualValue = formula.VisualBasisPriceOnProduct;
            newValue2 = (double?)formula.VisualBasisPriceOnProductOnTop.VisualValue;
            (formula.VisualBasisPriceOnProductOnTop.ValueDifference, formula.VisualBasisPriceOnProductOnTop.ValueDifferenceNumeric) = ValueComparisonHelper.CalculateSignedAndNumericDifference(formerValue, newValue2, formula.FormulaRelatedData?.Template?.PriceDifferenceName, formula.VisualBasisPriceOnProductOnTop.NumberOfDecimals);

            formerValue = (double?)formula.VisualConcentratePriceOnTop.VisualValue;
            formula.VisualConcentratePriceOnTop.VisualValue = formulaHelper.ApplyFactor100(mainFormula, formula, formula.VisualConcentratePrice, formula.HasAbsoluteComposition || (!formula.IsPercentual));
            newValue = (double?)formula.VisualConcentratePriceOnTop.VisualValue;
            (formula.VisualConcentratePriceOnTop.ValueDifference, formula.VisualConcentratePriceOnTop.ValueDifferenceNumeric) = ValueComparisonHelper.CalculateSignedAndNumericDifference(formerValue, newValue, formula.FormulaRelatedData?.Template?.PriceDifferenceName, formula.VisualConcentratePriceOnTop.NumberOfDecimals);

            formerValue = (double?)formula.VisualConcentratePriceOnProductOnTop.VisualValue;
            formula.VisualConcentratePriceOnProductOnTop.VisualValue = formula.VisualConcentratePriceOnProduct;
            newValue2 = (double?)formula.VisualConcentratePriceOnProductOnTop.VisualValue;
            (formula.VisualConcentratePriceOnProductOnTop.ValueDifference, formula.VisualConcentratePriceOnProductOnTop.ValueDifferenceNumeric) = ValueComparisonHelper.CalculateSignedAndNumericDifference(formerValue, newValue2, formula.FormulaRelatedData?.Template?.PriceDifferenceName, formula.VisualConcentratePriceOnProductOnTop.NumberOfDecimals);

            // These two fields are set before their differences are computed, and the comparison
            // target is not their own previous value.
            formula.VisualProductPriceOnTop.VisualValue = formula.FormulaRelatedData?.ProductData?.VisualProductPrice;
            // Product price differences compare the stored product price with the formula's
            // on-product price computed above. That is why they must follow the updates to
            // VisualTotalPriceOnProductOnTop and VisualConcentratePriceOnProductOnTop.
            formula.VisualConcentrateProductPriceOnTop.VisualValue = formula.IncludedSubRecipes?.FirstOrDefault(x => x.IsConcentrate)?.FormulaRelatedData?.ProductData?.VisualProductPrice;
            (formula.VisualProductPriceOnTop.ValueDifference, formula.VisualProductPriceOnTop.ValueDifferenceNumeric) = ValueComparisonHelper.CalculateSignedAndNumericDifference((double?)formula.VisualProductPriceOnTop.VisualValue, (double?)formula.VisualTotalPriceOnProductOnTop.VisualValue, formula.FormulaRelatedData?.Template?.PriceDifferenceName, formula.VisualProductPriceOnTop.NumberOfDecimals);
            (formula.VisualConcentrateProductPriceOnTop.ValueDifference, formula.VisualConcentrateProductPriceOnTop.ValueDifferenceNumeric) = ValueComparisonHelper.CalculateSignedAndNumericDifference((double?)formula.VisualConcentrateProductPriceOnTop.VisualValue, (double?)formula.VisualConcentratePriceOnProductOnTop.VisualValue, formula.FormulaRelatedData?.Template?.PriceDifferenceName, formula.VisualConcentrateProductPriceOnTop.NumberOfDecimals);

            // These remaining fields are display copies only and get no difference.
            formula.VisualHistoricalProductPriceOnTop.VisualValue = formula.FormulaRelatedData?.ProductData?.VisualHistoricalProductPrice;
            formula.VisualOverlayPriceOnTop.VisualValue = formula.OverlayPriceOnProduct;
            formula.VisualProductionCostOnTop.VisualValue = formula.VisualProductionCost;
            formula.VisualMarginOnTop.VisualValue = formula.VisualMargin;
            formula.VisualAddedCostOnTop.VisualValue = formula.VisualAddedCost;
            formula.VisualAddedCostConcentrateOnTop.VisualValue = formula.VisualAddedCostConcentrate;
        }
        /// <summary>
        /// Reformats the six price differences that SetVisualPriceOnTop stored, so they show in the
        /// requested currency with 2 decimals. Only the ValueDifference strings are rewritten from
        /// the unchanged ValueDifferenceNumeric values, so calling this again with another currency
        /// does not compound the scaling.
        /// </summary>
        public async Task ConvertPriceDifferencesToOnScreenValues(WorkingDataSet wds, Formula formula, int? currencyId)
        {
            var unitConverter = await this.GetUnitConverter();
            // Percentual differences are relative, so they are never rescaled for currency.
            bool isPercentual = formula.FormulaRelatedData?.Template?.PriceDifferenceName == BestmixPriceDifference.Percentual.Name;
            double factor = 1;
            // A null currencyId, or the same currency as the working data set, keeps the factor at
            // 1.
            if (currencyId != null && !isPercentual)
            {
                if (currencyId != wds.CurrencyId)
                {
                    // The factor is how much of the target currency one working-currency unit
                    // equals, found by going through the base currency. If either conversion
                    // returns null, .Value throws.
                    factor = unitConverter.ConvertValueFromUnitToBase(1, wds.CurrencyId).Value;
                    factor = unitConverter.ConvertValueFromBaseToUnit(factor, currencyId).Value;
                    // The factor is then inverted; for example, a converted amount of 1.25 gives a
                    // factor of 0.8, so a numeric difference of 10 is shown as 8.
                    factor = 1 / factor;
                }
            }
            // Product and concentrate product price differences are not rescaled here; only these
            // six fields are.
            formula.VisualTotalPriceOnTop.ValueDifference = ValueComparisonHelper.FormatDifference(formula.VisualTotalPriceOnTop.ValueDifferenceNumeric * factor, isPercentual, 2);
            formula.VisualTotalPriceOnProductOnTop.ValueDifference = ValueComparisonHelper.FormatDifference(formula.VisualTotalPriceOnProductOnTop.ValueDifferenceNumeric * factor, isPercentual, 2);
            formula.VisualBasisPriceOnTop.ValueDifference = ValueComparisonHelper.FormatDifference(formula.VisualBasisPriceOnTop.ValueDifferenceNumeric * factor, isPercentual, 2);
            formula.VisualBasisPriceOnProductOnTop.ValueDifference = ValueComparisonHelper.FormatDifference(formula.VisualBasisPriceOnProductOnTop.ValueDifferenceNumeric * factor, isPercentual, 2);
            formula.VisualConcentratePriceOnTop.ValueDifference = ValueComparisonHelper.FormatDifference(formula.VisualConcentratePriceOnTop.ValueDifferenceNumeric * factor, isPercentual, 2);
            formula.VisualConcentratePriceOnProductOnTop.ValueDifference = ValueComparisonHelper.FormatDifference(formula.VisualConcentratePriceOnProductOnTop.ValueDifferenceNumeric * factor, isPercentual, 2);
        }
        /// <summary>
        /// Runs only when the application setting for the formula's domain type says a missing
        /// ingredient price makes the ingredient unavailable. When that setting is off, the
        /// existing UnavailableByPrice flags are left as they are.
        /// </summary>
        private async Task ApplyIngredientNotAvailableForMissingIngredientPriceIfRequired(MaterialConstraintCollection materialConstraints, CompositionValueCollection composition, string parentFormulaDomainTypeName)
        {
            bool applyActionUnAvailable = await this.ApplyActionIngredientNotAvailable(parentFormulaDomainTypeName);
            if (applyActionUnAvailable)
            {
                foreach (MaterialConstraint constraint in materialConstraints)
                {
                    if (constraint.IsIngredient)
                    {
                        var existingCompositionValue = composition.GetByDomainKey(constraint.DomainKey);
                        // The flag is true only when a composition value exists and explicitly has
                        // no price. A constraint with no composition entry gets false, because
                        // null == false is false.
                        constraint.UnavailableByPrice = existingCompositionValue?.HasPrice == false;
                    }
                    else
                    {
                        //reset just in case
                        constraint.UnavailableByPrice = false;
                    }
                }
            }
        }
        /// <summary>
        /// The settings must be loaded before the cached fields are read. Recipe and Product
        /// formulas use the recipe setting, whose nullable .Value throws if it was not loaded, and
        /// every other domain type uses the ration setting.
        /// </summary>
        private async Task<bool> ApplyActionIngredientNotAvailable(string parentFormulaDomainTypeName)
        {
            await this.LoadApplicationSettingsForNoIngredientPrice();
            return parentFormulaDomainTypeName == BestmixDomainType.Recipe.Name || parentFormulaDomainTypeName == BestmixDomainType.Product.Name ? this._recipeNoIngredientPriceApplyNotAvailable.Value : this._rationNoIngredientPriceApplyNotAvailable;
        }
        /// <summary>
        /// Entry point for edits that may delete a price. The lookup throws before anything changes
        /// if the domain key is not among the main formula's prices. A null visualPrice deletes
        /// through the security-checked path; any other value goes to the private SetChangedPrice.
        /// </summary>
        public async Task SetChangedPriceWithDeletePermissionCheck(Formula mainFormula, Formula formulaToUpdate, string priceDataDomainKey, double? visualPrice, double? visualDiscount, string fieldName)
        {
            var hierarchyHelper = await this.GetHierarchyHelper();
            var existingPriceData = GetExistingPriceData(mainFormula, priceDataDomainKey);
            if (visualPrice == null)
            {
                await DeletePriceWithSecurityChecks(existingPriceData, mainFormula);
            }
            else
            {
                SetChangedPrice(existingPriceData, mainFormula, formulaToUpdate.GetTypedId().DomainTypeName, visualPrice, visualDiscount, fieldName, hierarchyHelper);
            }
        }
        /// <summary>
        /// Builds the PriceData domain key from the formula's ingredient pricelist, the ingredient,
        /// the site and the customer. IngredientPricelistId.Value throws when the formula has no
        /// pricelist. A null price here is deleted directly from Prices into RemovedPrices, without
        /// permission checks.
        /// </summary>
        public void SetChangedPrice(Formula mainFormula, Formula formulaToUpdate, int ingredientId, double? visualPrice, double? visualDiscount, string fieldName, HierarchyHelper hierarchyHelper)
        {
            var domainKey = PriceData.CreateDomainKey(formulaToUpdate.IngredientPricelistId.Value, ingredientId, formulaToUpdate.SiteId, formulaToUpdate.CustomerId);
            var existingPriceData = GetExistingPriceData(mainFormula, domainKey);
            if (visualPrice == null)
            {
                DeletePrice(existingPriceData, mainFormula.Prices, mainFormula.RemovedPrices);
            }
            else
            {
                SetChangedPrice(existingPriceData, mainFormula, formulaToUpdate.GetTypedId().DomainTypeName, visualPrice, visualDiscount, fieldName, hierarchyHelper);
            }
        }
        /// <summary>
        /// Prices are always looked up on the main formula, even when a sub-formula is the one
        /// being edited.
        /// </summary>
        private PriceData GetExistingPriceData(Formula mainFormula, string domainKey)
        {
            var existingPriceData = mainFormula.Prices.GetByDomainKey(domainKey);
            if (existingPriceData == null)
            {
                throw new NorrorelException(NorrorelExceptionCode.ApiFunction, $"PriceData not found");
            }
            return existingPriceData;
        }
        /// <summary>
        /// Converts the entered value into the unit of the row's price base, adds the discount
        /// (null counts as 0), and applies the result. Each price base accepts only certain field
        /// names; any other combination, or an unknown price base, throws before the prices are
        /// touched.
        /// </summary>
        private void SetChangedPrice(PriceData existingPriceData, Formula mainFormula, string formulaToUpdateDomainTypeName, double? visualPrice, double? visualDiscount, string fieldName, HierarchyHelper hierarchyHelper)
        {
            double? valueOnProductOrDM = null;
            if (existingPriceData.PriceBaseName == BestmixPriceBase.OnProduct.Name)
            {
                if (fieldName == "VisualPrice")
                {
                    valueOnProductOrDM = visualPrice + visualDiscount.GetValueOrDefault();
                }
                else
                {
                    throw new NorrorelException(NorrorelExceptionCode.ApiFunction, $"You should not be able to set the '{fieldName}' field when the price base is '{existingPriceData.PriceBaseName}'");
                }
            }
            else if (existingPriceData.PriceBaseName == BestmixPriceBase.OnDryMatter.Name)
            {
                if (fieldName == "VisualPrice")
                {
                    // An on-product price is divided by the dry matter value; for example, 30 with
                    // a dry matter value of 0.6 gives 50 on dry matter, and a discount of 2 makes
                    // it 52.
                    valueOnProductOrDM = (visualPrice / existingPriceData.DryMatterValue) + visualDiscount.GetValueOrDefault();
                }
                else if (fieldName == "VisualPriceOnDM")
                {
                    valueOnProductOrDM = visualPrice + visualDiscount.GetValueOrDefault();
                }
                else
                {
                    throw new NorrorelException(NorrorelExceptionCode.ApiFunction, $"You should not be able to set the '{fieldName}' field when the price base is '{existingPriceData.PriceBaseName}'");
                }
            }
            else if (existingPriceData.PriceBaseName == BestmixPriceBase.OnPercentDryMatter.Name)
            {
                if (fieldName == "VisualPrice")
                {
                    // The extra division by 100 expresses the price per percent of dry matter; for
                    // example, 30 / 0.6 / 100 gives 0.5 before the discount.
                    valueOnProductOrDM = (visualPrice / existingPriceData.DryMatterValue) / 100 + visualDiscount.GetValueOrDefault();
                }
                else if (fieldName == "VisualPriceOnPercentDM")
                {
                    valueOnProductOrDM = visualPrice + visualDiscount.GetValueOrDefault();
                }
                else
                {
                    throw new NorrorelException(NorrorelExceptionCode.ApiFunction, $"You should not be able to set the '{fieldName}' field when the price base is '{existingPriceData.PriceBaseName}'");
                }
            }
            else
            {
                throw new NorrorelException(NorrorelExceptionCode.ApiFunction, "Incorrect price base: '" + existingPriceData.PriceBaseName + "'");
            }
            // The returned object may be the existing row or a new site or customer copy, so the
            // new price is set on whatever comes back.
            var newPriceData = CalculateNewPriceData(existingPriceData, formulaToUpdateDomainTypeName);
            newPriceData.VisualPrice = valueOnProductOrDM;
            newPriceData.HasChanges = true;
            // VisualPrice is set first because UpdateVisualPriceOnProduct derives the on-product
            // price from it.
            newPriceData.UpdateVisualPriceOnProduct();
            // The existing row's customer and site ids are passed so ApplyChangesToPrices can
            // relate a new copy to the row it came from.
            ApplyChangesToPrices(newPriceData, mainFormula.Prices, mainFormula.RemovedPrices, existingPriceData.IngredientPriceCustomerId, existingPriceData.IngredientPriceSiteId, hierarchyHelper);
        }
        /// <summary>
        /// Chooses where an edited price is saved, based on the Recipe/Product or the ration
        /// save-as settings. A value of -1 in these ids is treated as unset.
        /// </summary>
        private PriceData CalculateNewPriceData(PriceData currentPriceData, string parentFormulaDomainTypeName)
        {
            var appSettings = _businessServices.ApplicationSettings;
            var applicationSettingsFormulaPriceSiteSaveAs = parentFormulaDomainTypeName == BestmixDomainType.Recipe.Name || parentFormulaDomainTypeName == BestmixDomainType.Product.Name ? appSettings.RecipePriceSiteSaveAsName : appSettings.RationPriceSiteSaveAsName;
            var applicationSettingsFormulaPriceCustomerSaveAs = parentFormulaDomainTypeName == BestmixDomainType.Recipe.Name || parentFormulaDomainTypeName == BestmixDomainType.Product.Name ? appSettings.RecipePriceCustomerSaveAsName : appSettings.RationPriceCustomerSaveAsName;
            // When both settings say Original, the edit goes straight onto the existing row.
            if (applicationSettingsFormulaPriceSiteSaveAs == BestmixPriceSaveAs.Original.Name && applicationSettingsFormulaPriceCustomerSaveAs == BestmixPriceSaveAs.Original.Name)
            {
                return currentPriceData;
            }
            if (currentPriceData.IsCustomerIngredientPricelist ||
                currentPriceData.IsCustomerIngredient ||
                currentPriceData.IngredientPriceCustomerId != -1) //customer pricelists are unchangable
            {
                // Any row tied to a customer is edited in place and never redirected to another
                // copy.
                return currentPriceData;
            }
            var newSiteId = currentPriceData.IngredientPriceSiteId;
            var newCustomerId = currentPriceData.IngredientPriceCustomerId;

            // A customer copy takes priority over a site copy, but only when the formula has a
            // customer and the customer setting asks for it.
            if (currentPriceData.CustomerId != -1 && applicationSettingsFormulaPriceCustomerSaveAs == BestmixPriceSaveAs.CustomerOverlay.Name)
            {
                // customer overlay
                newCustomerId = currentPriceData.CustomerId;
                // The customer copy is not tied to any site.
                newSiteId = -1;
            }
            else if (applicationSettingsFormulaPriceSiteSaveAs == BestmixPriceSaveAs.SiteOverlay.Name)
            {
                //site overlay
                newCustomerId = -1;
                // The site copy takes the formula's site and clears the customer.
                newSiteId = currentPriceData.SiteId;
            }
            // A new PriceData is built even when neither overlay applies, keeping the original
            // site and customer ids.
            return new PriceData(currentPriceData, newSiteId, newCustomerId);
        }
    }
}
