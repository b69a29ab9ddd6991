/*
 * Calculates and stores prices on formulas: each formula gets empty price collections if it has
 * none, a weight factor and discount settings, then the per-formula CalculatePrices overload and
 * the price-per-reference-nutrient step run in that order. When prices changed or were removed,
 * the formula is flagged with CALCULATE_PRICES. Helpers work out which ingredient ids a price list
 * still needs and fill them from prices already held on the formula. That fill walks a fixed
 * fallback order: exact site and customer, customer ingredient, customer only, then the parent
 * site hierarchy.
 */
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Customer;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DomainFormula = Bestmix.Domain.DomainObjects.Formulas.Formula;
using CollectionPriceData = Bestmix.Domain.Dtos.PriceData;

namespace Bestmix.Business.Helpers.Formulas
{
    public partial class FormulaCalculatePricesHelper
    {
        /// <summary>
        /// Collects the ingredient ids of every constraint and composition line in the formulas
        /// that match the price list, site and customer. It adds the SaveAsIngredientId of each
        /// referenced recipe that has ApplyIngredientPriceWhenIncluded set. For example,
        /// ingredients 5 and 7 plus recipe 30 saved as ingredient 40 give {5, 7, 40}; if
        /// filterOutExisting is set and the main formula already holds a price for 7 on that list,
        /// the result is {5, 40}.
        /// </summary>
        private HashSet<int> DetermineIngredientIds(DomainFormula mainFormula, List<DomainFormula> formulas, PriceListToGet priceListToGet, bool filterOutExisting = false)
        {
            var existingIngredientIds = new HashSet<int>();

            // When the flag is off this set stays empty, so the final filter keeps every id.
            if (filterOutExisting)
            {
                // Compares the nullable price list id directly, like the filter further down.
                var mainPrices = mainFormula.Prices.Where(x => x.IngredientPricelistId == priceListToGet.IngredientPriceListId && x.SiteId == priceListToGet.SiteId && x.CustomerId == priceListToGet.CustomerId).ToList();

                existingIngredientIds = new HashSet<int>(mainPrices.Select(x => x.IngredientId));
            }

            // Formulas on another price list, site or customer add no ids; this query is
            // enumerated twice below.
            var innerFormulas = formulas.Where(x => x.IngredientPricelistId == priceListToGet.IngredientPriceListId && x.SiteId == priceListToGet.SiteId && x.CustomerId == priceListToGet.CustomerId);

            var ingredientIds = innerFormulas.SelectMany(x => x.MaterialConstraints.Where(y => y.IsIngredient).Select(y => y.Id)).Concat(innerFormulas.SelectMany(x => x.Composition.Where(y => y.IsIngredient).Select(y => y.Id))).ToHashSet();

            var recipeIds = innerFormulas.SelectMany(x => x.MaterialConstraints.Where(y => y.IsRecipe).Select(y => y.Id)).Concat(innerFormulas.SelectMany(x => x.Composition.Where(y => y.IsRecipe).Select(y => y.Id))).ToHashSet();

            // Searches all formulas, not only the matching ones, but a recipe only counts if a
            // matching formula references its id.
            var recipeCorrespondingIngredientIds = formulas.OfType<Recipe>()
                .Where(x => x.ApplyIngredientPriceWhenIncluded && x.SaveAsIngredientId.HasValue && recipeIds.Contains(x.Id))
                .Select(x => x.SaveAsIngredientId.Value);

            // Hash sets merge duplicates, so an id found both directly and through a recipe
            // appears once.
            return new HashSet<int>(ingredientIds.Concat(recipeCorrespondingIngredientIds).Where(x => !existingIngredientIds.Contains(x)));
        }

        /// <summary>
        /// Wraps a single formula in a list so both overloads share one path.
        /// </summary>
        public Task CalculatePrices(DomainFormula mainFormula, bool applyMargin = true, bool excludePriceDiffs = false, bool updatePricesOnTop = true, bool applyAddedCost = true, bool applyProductionCost = true, bool avoidCalculationPrice = false)
        {
            return CalculatePrices( new List<DomainFormula>()
            {
                   mainFormula,
            }, applyMargin, excludePriceDiffs, updatePricesOnTop, applyAddedCost, applyProductionCost, avoidCalculationPrice);
        }

        public async Task CalculatePrices(List<DomainFormula> mainFormulas, bool applyMargin = true, bool excludePriceDiffs = false, bool updatePricesOnTop = true, bool applyAddedCost = true, bool applyProductionCost = true, bool avoidCalculationPrice = false)
        {
            foreach (var mainFormula in mainFormulas)
            {
                // Later Any and Add calls on these collections depend on them being non-null.
                mainFormula.Prices ??= new OverwritableCollection<CollectionPriceData>();
                mainFormula.RemovedPrices ??= new List<CollectionPriceData>();

                var unitConverter = await GetUnitConverter();

                // The factor is the base amount of one price weight unit; an override unit, when
                // set, wins over the _wds setting.
                var factor = unitConverter.ConvertValueFromUnitToBase(1, _overridePriceWeightUnitId ?? _wds.PriceWeightUnitId, false).Value;

                // For non-absolute compositions with ApplyFactor100ToComposition, the factor is
                // scaled down a hundredfold, e.g. 1000 becomes 10.
                if (!mainFormula.HasAbsoluteComposition && mainFormula.ApplyFactor100ToComposition)
                {
                    factor /= 100;
                }

                // Discounts apply only to a Ration with a real customer; -1 stands for no
                // customer, as in the buffered price lookup below.
                var applyDiscount = mainFormula is Ration && mainFormula.CustomerId != -1;

                // An empty collection, never null, is passed when no discounts apply or none are
                // loaded.
                var materialDiscounts = applyDiscount ? (mainFormula.FormulaRelatedData?.MaterialDiscountsForFormulaCustomer ?? new MaterialDiscountsCollection()) : new MaterialDiscountsCollection();

                var parameters = new FormulaCalculatePricesParameters()
                {
                    Factor = factor,
                    ApplyMargin = applyMargin,
                    ExcludePriceDiffs = excludePriceDiffs,
                    UpdatePricesOnTop = updatePricesOnTop,
                    ApplyAddedCost = applyAddedCost,
                    ApplyProductionCost = applyProductionCost,
                    AvoidCalculationPrice = avoidCalculationPrice,
                    ApplyDiscount = applyDiscount,
                };

                await CalculatePrices(mainFormula, mainFormula.GetTypedId(), parameters, materialDiscounts, null);

                CalculatePricePerReferenceNutrient(mainFormula, mainFormula, excludePriceDiffs, unitConverter, updatePricesOnTop);

                // Only a changed or removed price marks the formula dirty; a run that changes
                // nothing leaves it clean.
                if (mainFormula.Prices.Any(x => x.HasChanges) || mainFormula.RemovedPrices.Any())
                {
                    mainFormula.ChangeManagement.FormulaChanges.MakeDirty(Domain.Enums.SingleFormulaChanges.CALCULATE_PRICES);
                }
            }
        }

        /// <summary>
        /// Converts the price from the given currency to base and then to the _wds currency. It
        /// scales the result by the reciprocal of one base unit expressed in the price weight unit:
        /// if 1 base unit is 0.001 of that unit, the factor is 1000.
        /// </summary>
        public double? GetPriceConverted(double? price, int? currencyId, UnitConverter.UnitConverter unitConverter)
        {
            var priceBase = unitConverter.ConvertValueFromUnitToBase(price, currencyId, false);

            var factor = 1 / unitConverter.ConvertValueFromBaseToUnit(1, _wds.PriceWeightUnitId, false);

            return unitConverter.ConvertValueFromBaseToUnit(priceBase, _wds.CurrencyId, false) * factor;
        }

        private async Task ApplyPossibleBufferedPrices(IEnumerable<PriceListCalculationData> priceListCalculationDatas, OverwritableCollection<CollectionPriceData> prices)
        {
            // Nothing to fill from or nothing to fill: both cases return without touching either
            // input.
            if (!prices.Any())
            {
                return;
            }

            if (!priceListCalculationDatas.Any())
            {
                return;
            }

            foreach (var priceListCalculationData in priceListCalculationDatas)
            {
                // Parent and child sites are looked up once per calculation data and reused for
                // all of its ingredients.
                var parentSiteIds = (await GetHierarchyHelper()).GetParents(priceListCalculationData.SiteId, false, true);
                var childSiteIds = (await GetHierarchyHelper()).GetChildren(priceListCalculationData.SiteId, true);

                // Iterates a copy because matched ids are removed from IngredientIds inside the
                // loop, which would break a live enumeration.
                foreach (var ingredientId in priceListCalculationData.IngredientIds.ToList())
                {
                    var bufferedPrice = ApplyPossibleBufferedPrice(ingredientId, priceListCalculationData, prices, parentSiteIds, childSiteIds);

                    if (bufferedPrice != null)
                    {
                        prices.Add(bufferedPrice);
                        // Removing the id marks it as served by a buffered price, so it no longer
                        // counts as needing one.
                        priceListCalculationData.IngredientIds.Remove(ingredientId);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a copy of the first match in a fixed order, re-labelled with the calculation
        /// data's site and customer, or null when nothing on this price list matches.
        /// </summary>
        private CollectionPriceData ApplyPossibleBufferedPrice(int ingredientId, PriceListCalculationData priceListCalculationData, OverwritableCollection<CollectionPriceData> prices, List<int> parentSiteIds, List<int> childSiteIds)
        {
            var possiblePrices = prices.Where(x => x.IngredientPricelistId == priceListCalculationData.PriceListId && x.IngredientId == ingredientId).ToList();

            if (!possiblePrices.Any())
            {
                return null;
            }

            // First choice: a price held for exactly this site and customer.
            var finalPrice = possiblePrices.FirstOrDefault(x => x.IngredientPriceSiteId == priceListCalculationData.SiteId && x.IngredientPriceCustomerId == priceListCalculationData.CustomerId);
            if (finalPrice != null)
            {
                return new CollectionPriceData(finalPrice)
                {
                    CustomerId = priceListCalculationData.CustomerId,
                    SiteId = priceListCalculationData.SiteId,
                };
            }

            // Second choice: any customer-specific ingredient or price list entry, regardless of
            // site.
            finalPrice = possiblePrices.FirstOrDefault(x => x.IsCustomerIngredient || x.IsCustomerIngredientPricelist);
            if (finalPrice != null)
            {
                return new CollectionPriceData(finalPrice)
                {
                    CustomerId = priceListCalculationData.CustomerId,
                    SiteId = priceListCalculationData.SiteId,
                };
            }

            // Third choice, only for a real customer: a price for that customer on any site.
            if (priceListCalculationData.CustomerId != -1)
            {
                finalPrice = possiblePrices.FirstOrDefault(x => x.IngredientPriceCustomerId == priceListCalculationData.CustomerId);
                if (finalPrice != null)
                {
                    return new CollectionPriceData(finalPrice)
                    {
                        CustomerId = priceListCalculationData.CustomerId,
                        SiteId = priceListCalculationData.SiteId,
                    };
                }
            }

            // Last choice, skipped when fixed costs are used: a customer-free price on a child
            // site whose ingredient price comes from a parent site. Parents are tried in the order
            // GetParents returns, so with parents [12, 3] a site 12 price beats a site 3 price.
            if (!_businessServices.ApplicationSettings.UseFixedCosts)
            {
                var possiblePrices2 = possiblePrices.Where(x => x.CustomerId == -1 && childSiteIds.Contains(x.SiteId) && parentSiteIds.Contains(x.IngredientPriceSiteId)).ToList();

                if (possiblePrices2.Any())
                {
                    foreach (var parentSiteId in parentSiteIds)
                    {
                        finalPrice = possiblePrices2.FirstOrDefault(x => x.IngredientPriceSiteId == parentSiteId);
                        if (finalPrice != null)
                        {
                            return new CollectionPriceData(finalPrice)
                            {
                                CustomerId = priceListCalculationData.CustomerId,
                                SiteId = priceListCalculationData.SiteId,
                            };
                        }
                    }
                }
            }

            // A null result leaves the ingredient id in IngredientIds.
            return null;
        }
    }
}
