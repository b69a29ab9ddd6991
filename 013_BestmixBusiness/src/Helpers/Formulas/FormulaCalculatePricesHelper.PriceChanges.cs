/*
 * Converts, reconciles and deletes a formula's ingredient prices, and derives its
 * price-per-reference-nutrient figures. ConvertPrices rescales prices and constraint costs between
 * the working data set's currency and price weight unit and any override units; passing reverse
 * undoes that scaling. ApplyChangesToPrices and ApplyPossibleChangedPrices push an edited price
 * onto the prices that share its ingredient and pricelist, choosing targets through the customer
 * and site levels and the site hierarchy. DeletePriceWithSecurityChecks gates DeletePrice behind
 * permission checks. AfterPriceChange runs the refresh, price update, recalculation and optional
 * financial equation in a fixed order after any price edit.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Utilities;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Equations;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Microsoft.AspNetCore.Http;
using System.Linq.Expressions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Text.Json;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Cloning;
using Bestmix.Domain.DomainObjectInterfaces;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Domain.DomainTypes;
using System.Diagnostics.CodeAnalysis;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.Dtos.Equations;
using System.ServiceModel;
using RestSharp;
using Jaldatia.EquationKeywordParser;
using Bestmix.Optimization;
using Microsoft.CodeAnalysis.Scripting;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Newtonsoft.Json;
using System.Threading.Tasks.Dataflow;
using System.Collections;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Bestmix.ImportExport;

namespace Bestmix.Business.Helpers.Formulas
{
    public partial class FormulaCalculatePricesHelper
    {
        /// <summary>
        /// Scales the formula's prices and constraint costs by one combined factor. With reverse
        /// set, both factors are inverted, so a second call undoes the first. Nothing happens when
        /// the formula has no prices.
        /// </summary>
        public async Task ConvertPrices(WorkingDataSet wds, Formula formula, bool reverse)
        {
            if (formula.Prices != null && formula.Prices.Any())
            {
                var unitConverter = await GetUnitConverter();
                var factor = 1.0;

                // Converting 1.0 from the data set currency to base, then from base to the
                // override currency, gives the currency rate. The factor stays 1 when there is no
                // override or it matches the data set currency.
                if (_overrideCurrencyId != null && _overrideCurrencyId != wds.CurrencyId)
                {
                    factor = unitConverter.ConvertValueFromUnitToBase(factor, wds.CurrencyId).Value;
                    factor = unitConverter.ConvertValueFromBaseToUnit(factor, _overrideCurrencyId).Value;
                }

                var factorCostUnit = factor; // makes no sense to convert weight to volume (e.g: isoliquid formula)

                // Prices are per weight unit, so the weight conversions divide the factor instead
                // of multiplying it. Example: a currency factor of 2 with weight conversions of 4
                // and 0.5 gives 2 / 4 / 0.5 = 1.
                if (_overridePriceWeightUnitId != null && _overridePriceWeightUnitId != wds.PriceWeightUnitId)
                {
                    factor /= unitConverter.ConvertValueFromUnitToBase(1.0, wds.PriceWeightUnitId).Value;
                    factor /= unitConverter.ConvertValueFromBaseToUnit(1.0, _overridePriceWeightUnitId).Value;
                }

                // Both factors are tested because one can be 1 while the other is not. In the
                // example above, factor is 1 but factorCostUnit is 2, so cost units still need
                // scaling.
                if (factor != 1.0 || factorCostUnit != 1.0)
                {
                    if (reverse)
                    {
                        factor = 1.0 / factor;
                        factorCostUnit = 1.0 / factorCostUnit;
                    }

                    formula.Prices.ForEach(x => x.VisualPriceOnProduct = x.VisualPriceOnProduct * factor);
                    
                    // Material constraints of included concentrate sub-recipes are scaled along
                    // with the formula's own. Each included sub-recipe is cast to Formula.
                    var restrictions = formula.MaterialConstraints
                        .Concat(formula.IncludedSubRecipes.Where(x => ((Formula)x).IsConcentrate).SelectMany(x => ((Formula)x).MaterialConstraints))
                        .ToList();

                    // Price bounds take the full factor, including the weight conversion. Their
                    // cost units take only the currency factor below.
                    restrictions.ForEach(x =>
                    {
                        x.LowerPrice = x.LowerPrice * factor;
                        x.UpperPrice = x.UpperPrice * factor;
                        x.VisualLowerPrice = x.VisualLowerPrice * factor;
                        x.VisualUpperPrice = x.VisualUpperPrice * factor;
                    });

                    // The cost unit conversion is applied to every constraint collection, not only
                    // the material restrictions scaled above.
                    ConvertCostUnit(restrictions, factorCostUnit);
                    ConvertCostUnit(formula.NutrientConstraints, factorCostUnit);
                    ConvertCostUnit(formula.InternalMaterialConstraints, factorCostUnit);
                    ConvertCostUnit(formula.ExternalMaterialConstraints, factorCostUnit);
                    ConvertCostUnit(formula.BasisNutrientConstraints, factorCostUnit);
                    ConvertCostUnit(formula.ConcentrateNutrientConstraints, factorCostUnit);
                    ConvertCostUnit(formula.ConcentrateRatioConstraints, factorCostUnit);
                    ConvertCostUnit(formula.ConsolidatedMaterialConstraints, factorCostUnit);
                }
            }
        }

        /// <summary>
        /// Multiplies CostUnit and VisualCostUnit of each entry by the given factor. A null
        /// collection is skipped, so formulas lacking some constraint kinds pass through unchanged.
        /// </summary>
        private void ConvertCostUnit(IEnumerable<IHasRestrictionSensitivity> hasRestrictionSensitivities, double factorCostUnit)
        {
            if (hasRestrictionSensitivities != null)
                hasRestrictionSensitivities.ForEach(x =>
                {
                    x.CostUnit = x.CostUnit * factorCostUnit;
                    x.VisualCostUnit = x.VisualCostUnit * factorCostUnit;
                });
        }

        /// <summary>
        /// Copies newPriceData onto every price it replaces and drops any matching pending removal.
        /// Targets are chosen by how the price's customer and site level moved; -1 marks the
        /// general level.
        /// </summary>
        private void ApplyChangesToPrices(PriceData newPriceData, OverwritableCollection<PriceData> prices, List<PriceData> removedPrices, int oldIngredientPriceCustomerId, int oldIngredientPriceSiteId, HierarchyHelper hierarchyHelper)
        {
            IEnumerable<PriceData> changedPrices;

            // When the level did not change, targets are the prices still pointing at the same
            // ingredient, pricelist, customer and site.
            if (oldIngredientPriceCustomerId == newPriceData.IngredientPriceCustomerId && oldIngredientPriceSiteId == newPriceData.IngredientPriceSiteId)
            {
                changedPrices = prices.Where(x =>
                    x.IngredientId == newPriceData.IngredientId &&
                    x.IngredientPricelistId == newPriceData.IngredientPricelistId &&
                    x.IngredientPriceCustomerId == oldIngredientPriceCustomerId &&
                    x.IngredientPriceSiteId == oldIngredientPriceSiteId);
            }
            // Check if we have moved to Cutomer General ingredient price.
            // This case needs to find all general site wide ingredients of the selected customer
            else if (oldIngredientPriceCustomerId == -1 && newPriceData.IngredientPriceCustomerId != -1)
            {
                // Prices are matched by their own CustomerId, not by the ingredient price ids they
                // currently reference. This catches every site of that customer.
                changedPrices = prices.Where(x =>
                    x.IngredientId == newPriceData.IngredientId &&
                    x.IngredientPricelistId == newPriceData.IngredientPricelistId &&
                    x.CustomerId == newPriceData.CustomerId);
            }
            else
            {
                // For any other move, only prices whose SiteId lies in the hierarchy returned for
                // the new site are updated.
                var hierarchy = hierarchyHelper.GetChildren(newPriceData.IngredientPriceSiteId, true);

                changedPrices = prices.Where(x =>
                    x.IngredientId == newPriceData.IngredientId &&
                    x.IngredientPricelistId == newPriceData.IngredientPricelistId &&
                    x.IngredientPriceCustomerId == oldIngredientPriceCustomerId &&
                    x.IngredientPriceSiteId == oldIngredientPriceSiteId &&
                    hierarchy.Contains(x.SiteId)
                );
            }

            changedPrices.ForEach(x => x.UpdatePrice(newPriceData));

            // A pending removal keyed like the new price is taken back out of removedPrices. When
            // none matches, Remove gets null and the list is unchanged; more than one match makes
            // SingleOrDefault throw.
            var removedPrice = removedPrices.SingleOrDefault(x =>
                x.IngredientId == newPriceData.IngredientId &&
                x.IngredientPricelistId == newPriceData.IngredientPricelistId &&
                x.IngredientPriceCustomerId == newPriceData.IngredientPriceCustomerId &&
                x.IngredientPriceSiteId == newPriceData.IngredientPriceSiteId);

            removedPrices.Remove(removedPrice);
        }

        /// <summary>
        /// Refreshes prices being added from prices already edited in the collection. It runs only
        /// when at least one price reports changes. Candidates are all prices with the same
        /// pricelist and ingredient, whether or not they changed themselves.
        /// </summary>
        private async Task ApplyPossibleChangedPrices(IEnumerable<PriceData> pricesToAdd, OverwritableCollection<PriceData> prices)
        {
            if (prices.Where(x => x.HasChanges).Any())
            {
                foreach (var priceToAdd in pricesToAdd)
                {
                    PriceData priceToApply = null;
                    var changedIngPrices = prices
                        .Where(x => x.IngredientPricelistId == priceToAdd.IngredientPricelistId && x.IngredientId == priceToAdd.IngredientId).ToList();

                    if (changedIngPrices.Any())
                    {
                        // Customer ingredients and customer pricelists take the general price, the
                        // one with customer and site both -1.
                        if (priceToAdd.IsCustomerIngredient || priceToAdd.IsCustomerIngredientPricelist)
                            priceToApply = changedIngPrices.FirstOrDefault(x => x.IngredientPriceCustomerId == -1 && x.IngredientPriceSiteId == -1);

                        else if (priceToAdd.CustomerId != priceToAdd.IngredientPriceCustomerId || priceToAdd.SiteId != priceToAdd.IngredientPriceSiteId)
                        {
                            // Specific cutomer, update with change cutomer if any
                            priceToApply = changedIngPrices.FirstOrDefault(x => x.IngredientPriceCustomerId == priceToAdd.CustomerId && priceToAdd.CustomerId != -1);

                            // General customer, find appropiate site for it
                            if (priceToApply == null && priceToAdd.IngredientPriceCustomerId == -1)
                            {
                                // Parents of the price's site are walked in the order the helper
                                // returns them. The first changed price whose site id matches
                                // wins, so that order decides which level applies.
                                var siteHierarchy = (await GetHierarchyHelper()).GetParents(priceToAdd.SiteId, false, true);
                                foreach (int siteId in siteHierarchy)
                                {
                                    priceToApply = changedIngPrices.FirstOrDefault(x => x.IngredientPriceSiteId == siteId);
                                    if (priceToApply != null)
                                        break;
                                }
                            }
                        }

                        // A price whose customer and site equal its ingredient price ids, or for
                        // which no candidate was found, keeps its values.
                        if (priceToApply != null)
                            priceToAdd.UpdatePrice(priceToApply);

                        priceToApply = null;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes a price only if the checks pass; a refusal returns quietly without raising an
        /// error.
        /// </summary>
        private async Task DeletePriceWithSecurityChecks(PriceData priceToDelete, Formula mainFormula)
        {
            var canDeletePrice = true;

            // only check permission when settings as 'CheckRightUponRemovingPrices' is true.
            if (_businessServices.ApplicationSettings.CheckRightsUponRemovingPrices)
            {
                // The permission object matches the most specific level the price belongs to: a
                // site overlay first, then a customer overlay.
                if (priceToDelete.IngredientPriceSiteId != -1)
                {
                    var pricelistSite = new IngredientPricelistSiteOverlay
                    {
                        IngredientPricelistId = priceToDelete.IngredientPricelistId,
                        CustomerId = priceToDelete.IngredientPriceCustomerId,
                        SiteId = priceToDelete.IngredientPriceSiteId
                    };

                    canDeletePrice = await _businessServices.SecurityManager.HasEntityPermission(pricelistSite, EntityPermission.Delete);
                }
                else if (priceToDelete.IngredientPriceCustomerId != -1)
                {
                    var pricelistCustomer = new IngredientPricelistCustomerOverlay
                    {
                        IngredientPricelistId = priceToDelete.IngredientPricelistId,
                        CustomerId = priceToDelete.IngredientPriceCustomerId,
                        SiteId = priceToDelete.IngredientPriceSiteId
                    };
                    canDeletePrice = await _businessServices.SecurityManager.HasEntityPermission(pricelistCustomer, EntityPermission.Delete);
                }
                // #8647: check on general price list if IngredientPriceCustomerId and IngredientPriceSiteId are -1.
                else
                {
                    canDeletePrice = await _businessServices.SecurityManager.HasEntityPermission(priceToDelete.IngredientPricelistId, BestmixDomainType.IngredientPricelist, EntityPermission.Delete);
                }
            }

            // Only want to check if can delete if user can delete at the specific site
            if (canDeletePrice)
            {
                // This helper runs even when the setting skips the permission checks above.
                var helper = new DeleteGeneralAndSiteIngredientPriceHelper(priceToDelete, _businessServices.Context.Permissions);
                canDeletePrice = helper.CanDeletePrice(mainFormula);
            }

            if (canDeletePrice)
            {
                DeletePrice(priceToDelete, mainFormula.Prices, mainFormula.RemovedPrices);
            }
        }

        /// <summary>
        /// Records a clone of the deleted price in removedPrices, then removes every price sharing
        /// its ingredient, pricelist, customer and site ids. Several entries can match.
        /// </summary>
        private void DeletePrice(PriceData priceToDelete, OverwritableCollection<PriceData> prices, List<PriceData> removedPrices)
        {
            removedPrices.Add(priceToDelete.Clone());
            // The matches are materialised with ToList before RemoveRange, so the query is not
            // enumerated while the collection changes.
            var priceDatas = prices.Where(x => x.IngredientId == priceToDelete.IngredientId && x.IngredientPricelistId == priceToDelete.IngredientPricelistId && x.IngredientPriceCustomerId == priceToDelete.IngredientPriceCustomerId && x.IngredientPriceSiteId == priceToDelete.IngredientPriceSiteId).ToList();
            prices.RemoveRange(priceDatas);
        }

        /// <summary>
        /// Recalculates a formula after a price edit. The product is refreshed before the price
        /// data is rebuilt and the prices are recalculated, and the optimization is marked invalid
        /// afterwards.
        /// </summary>
        public async Task AfterPriceChange(Formula entity, bool executeFinancialEquation)
        {
            var formulaHelper = new FormulaHelper(_businessServices);
            await formulaHelper.RefreshActiveProduct(entity);
            await UpdatePriceData(entity, true);
            await CalculatePrices(entity, true, false, true, true, true);
            formulaHelper.SetOptimizationInvalid(entity, null);

            // Cheap conditions are checked first: the caller's request, a formula cache, an
            // equation id and the equations feature. The read permission query on the equation
            // runs only when all of them pass.
            var executeFinancialEquationPossible = executeFinancialEquation
                && entity.FormulaRelatedData.FormulaCache != null
                && entity.FinancialEquationId.HasValue
                && _businessServices.Context.Permissions.HasFeature(BestmixFeature.UseEquations);

            if (executeFinancialEquationPossible)
                executeFinancialEquationPossible = await _businessServices.SecurityManager.HasEntityPermission(entity.FinancialEquationId.Value, BestmixDomainType.Equation, EntityPermission.Read);

            // The financial equation runs in the Financial context and keeps the formula's
            // RecalculateTotalTo100Percent setting.
            if (executeFinancialEquationPossible)
                await _businessServices.ExecuteSharedFunction(SharedFunction.FormulaExecuteEquation, entity,
                                new FormulaExecuteEquationArg(new EquationContextMap()
                                    .AddEquationIdWithContext(entity.FinancialEquationId.Value, BestmixEquationContext.Financial.Name),
                                    false, false, entity.RecalculateTotalTo100Percent)
                            );
        }

        /// <summary>
        /// Sets the currency unit of the on-top totals to the override currency when present,
        /// otherwise to the working data set's currency. Basis and concentrate totals are set only
        /// for concentrate formulas, and _wds must already be set.
        /// </summary>
        public async Task SetVisualPriceProperties(Formula entity)
        {
            await Task.FromResult(true);
            entity.VisualTotalPriceOnTop.UnitId = _overrideCurrencyId ?? _wds.CurrencyId;

            if (entity.FormulateAsConcentrate)
            {
                entity.VisualBasisPriceOnTop.UnitId = _overrideCurrencyId ?? _wds.CurrencyId;
                entity.VisualConcentratePriceOnTop.UnitId = _overrideCurrencyId ?? _wds.CurrencyId;
            }
        }

        /// <summary>
        /// Derives price per reference nutrient for the total and, for concentrate formulas, for
        /// the basis and concentrate parts. It also derives a total-weight figure, then writes all
        /// four back to the formula.
        /// </summary>
        public void CalculatePricePerReferenceNutrient(Formula mainFormula, Formula formula, bool excludePriceDiffs, UnitConverter.UnitConverter unitConverter, bool updatePricesOnTop)
        {
            double? visualPricePerReferenceNutrient = null;
            double? visualBasisPricePerReferenceNutrient = null;
            double? visualConcentratePricePerReferenceNutrient = null;
            double? _visualTotalPricePerRefNutrRelativeToTotalWeight = null;

            if (formula.HasValidReferenceNutrientAndValue && formula.VisualTotalPrice.HasValue)
            {
                var refNutrValue = ReferenceNutrientValue(formula, formula.Analysis);
                // Total price divided by the reference nutrient's value in the analysis gives the
                // price per unit of that nutrient; a value of zero yields null instead of
                // dividing. Example: price 200, nutrient value 20, giving 10.
                var priceForTotalWeight = refNutrValue == 0 ? null : formula.VisualTotalPriceOnProduct / refNutrValue;

                if (priceForTotalWeight == null || formula.ReferenceNutrientValue == null)
                    visualPricePerReferenceNutrient = null;
                else
                    visualPricePerReferenceNutrient = priceForTotalWeight * formula.ReferenceNutrientValue;

                if (formula.FormulateAsConcentrate)
                {
                    // Basis and concentrate repeat the total calculation against their own
                    // analyses and on-product prices.
                    var refNutrBasisValue = ReferenceNutrientValue(formula, formula.BasisAnalysis);
                    var priceForTotalBasisWeight = refNutrBasisValue == 0 ? null : formula.VisualBasisPriceOnProduct / refNutrBasisValue;

                    if (priceForTotalBasisWeight == null || formula.ReferenceNutrientValue == null)
                        visualBasisPricePerReferenceNutrient = null;
                    else
                        visualBasisPricePerReferenceNutrient = priceForTotalBasisWeight * formula.ReferenceNutrientValue;

                    var refNutrConcentrateValue = ReferenceNutrientValue(formula, formula.ConcentrateAnalysis);
                    var priceForTotalConcentrateWeight = refNutrConcentrateValue == 0 ? null : formula.VisualConcentratePriceOnProduct / refNutrConcentrateValue;

                    if (priceForTotalConcentrateWeight == null || formula.ReferenceNutrientValue == null)
                        visualConcentratePricePerReferenceNutrient = null;
                    else
                        visualConcentratePricePerReferenceNutrient = priceForTotalConcentrateWeight * formula.ReferenceNutrientValue;
                }
            }

            if (visualPricePerReferenceNutrient != null)
            {
                var priceUnitId = _overridePriceWeightUnitId ?? _wds.PriceWeightUnitId;
                var compositionUnitId = _wds.UnitSystem.CompositionUnitId;

                var calculateCompositionAmounts = new FormulaCalculateCompositionAmountsHelper(_businessServices);
                // The total-weight figure uses the formula's absolute visual amount and the ratio
                // between the price weight unit and the composition unit. Example: conversions of
                // 2 and 4 give 0.5, and 50 × 100 × 0.5 = 2500.
                var totalAmount = calculateCompositionAmounts.CalculateVisualAmountAbsoluteTotal(formula);

                var convertedUnit = unitConverter.ConvertValueFromBaseToUnit(1, priceUnitId);
                var convertedBase = unitConverter.ConvertValueFromBaseToUnit(1, compositionUnitId);
                var factor = convertedUnit / convertedBase;
                _visualTotalPricePerRefNutrRelativeToTotalWeight = (visualPricePerReferenceNutrient * totalAmount) * factor;
            }

            // All four properties are always assigned, so a formula without a valid reference
            // nutrient or total price has earlier values cleared to null.
            formula.VisualPricePerReferenceNutrient = visualPricePerReferenceNutrient;
            formula.VisualBasisPricePerReferenceNutrient = visualBasisPricePerReferenceNutrient;
            formula.VisualConcentratePricePerReferenceNutrient = visualConcentratePricePerReferenceNutrient;
            formula.VisualTotalPricePerRefNutrRelativeToTotalWeight = _visualTotalPricePerRefNutrRelativeToTotalWeight;

            // The on-top values are refreshed only when the caller asks for them.
            if (updatePricesOnTop)
                SetVisualPricePerReferenceNutrientOnTop(formula, excludePriceDiffs);
        }
    }
}
