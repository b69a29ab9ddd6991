/*
 * Keeps a formula's "on top" price figures in step with its current prices and manages a
 * revertible snapshot of its ingredient price lists. Per-reference-nutrient prices are copied into
 * their on-top holders, optionally with a signed difference against the value they replace. The
 * stored reference prices are copied into each on-top holder's reference value. SetPricesToRevert
 * must run before RevertPrices: it deep-copies Prices and RemovedPrices, and RevertPrices restores
 * those copies and then clears them through ResetPricesToRevert. Other members refresh the price
 * lines of one ingredient from the list cache and flag lines without a price as accepted.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Bestmix.Domain.Dtos.ProductMasters;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Trackers.Formula;

namespace Bestmix.Business.Helpers.Formulas
{
    public partial class FormulaCalculatePricesHelper
    {
        /// <summary>
        /// Key for a price-list lookup by price list, site and customer. IngredientIds is carried
        /// along but plays no part in equality, so two keys with different ingredient sets compare
        /// equal.
        /// </summary>
        private class PriceListToGet : IEqualityComparer<PriceListToGet>
        {
            public int? IngredientPriceListId { get; set; }
            public int SiteId { get; set; }
            public int CustomerId { get; set; }
            public HashSet<int> IngredientIds { get; set; }

            /// <summary>
            /// Compares only the three identifying fields. Two null IngredientPriceListId values
            /// count as equal, so keys without a price list match when site and customer agree.
            /// </summary>
            public bool Equals(PriceListToGet? x, PriceListToGet? y)
            {
                return x.IngredientPriceListId == y.IngredientPriceListId && x.SiteId == y.SiteId && x.CustomerId == y.CustomerId;
            }

            /// <summary>
            /// Every instance hashes to 0, so a hashed collection using this comparer puts all keys
            /// in one bucket and decides equality by Equals alone.
            /// </summary>
            public int GetHashCode(PriceListToGet obj)
            {
                return 0;
            }
        }

        /// <summary>
        /// With excludePriceDiffs, the four per-reference-nutrient values are copied as they are
        /// and their difference fields are left untouched; otherwise each holder's previous value
        /// is compared with the new one. The total holder takes the figure relative to total
        /// weight, not a plain total.
        /// </summary>
        private static void SetVisualPricePerReferenceNutrientOnTop(Formula formula, bool excludePriceDiffs)
        {
            if (excludePriceDiffs)
            {
                formula.VisualPricePerReferenceNutrientOnTop.VisualValue = formula.VisualPricePerReferenceNutrient;
                formula.VisualBasisPricePerReferenceNutrientOnTop.VisualValue = formula.VisualBasisPricePerReferenceNutrient;
                formula.VisualConcentratePricePerReferenceNutrientOnTop.VisualValue = formula.VisualConcentratePricePerReferenceNutrient;
                formula.VisualTotalPricePerReferenceNutrientOnTop.VisualValue = formula.VisualTotalPricePerRefNutrRelativeToTotalWeight;
                return;
            }

            // Calculate differences for each value                
            var priceDifferenceName = formula.FormulaRelatedData?.Template?.PriceDifferenceName;

            // The old value has to be read before it is overwritten, since the difference is
            // previous versus current. For example, previous 10.00 and current 12.50 go in as that
            // pair, with the holder's NumberOfDecimals and the template's PriceDifferenceName,
            // which is null when FormulaRelatedData or Template is null. The same read, overwrite,
            // compare order repeats for basis, concentrate and total below.
            var previousPrice = (double?)formula.VisualPricePerReferenceNutrientOnTop.VisualValue;
            formula.VisualPricePerReferenceNutrientOnTop.VisualValue = formula.VisualPricePerReferenceNutrient;
            var currentPrice = (double?)formula.VisualPricePerReferenceNutrientOnTop.VisualValue;
            (formula.VisualPricePerReferenceNutrientOnTop.ValueDifference, formula.VisualPricePerReferenceNutrientOnTop.ValueDifferenceNumeric) =
                ValueComparisonHelper.CalculateSignedAndNumericDifference(previousPrice, currentPrice, priceDifferenceName, formula.VisualPricePerReferenceNutrientOnTop.NumberOfDecimals);

            var previousBasisPrice = (double?)formula.VisualBasisPricePerReferenceNutrientOnTop.VisualValue;
            formula.VisualBasisPricePerReferenceNutrientOnTop.VisualValue = formula.VisualBasisPricePerReferenceNutrient;
            var currentBasisPrice = (double?)formula.VisualBasisPricePerReferenceNutrientOnTop.VisualValue;
            (formula.VisualBasisPricePerReferenceNutrientOnTop.ValueDifference, formula.VisualBasisPricePerReferenceNutrientOnTop.ValueDifferenceNumeric) =
                ValueComparisonHelper.CalculateSignedAndNumericDifference(previousBasisPrice, currentBasisPrice, priceDifferenceName, formula.VisualBasisPricePerReferenceNutrientOnTop.NumberOfDecimals);

            var previousConcentratePrice = (double?)formula.VisualConcentratePricePerReferenceNutrientOnTop.VisualValue;
            formula.VisualConcentratePricePerReferenceNutrientOnTop.VisualValue = formula.VisualConcentratePricePerReferenceNutrient;
            var currentConcentratePrice = (double?)formula.VisualConcentratePricePerReferenceNutrientOnTop.VisualValue;
            (formula.VisualConcentratePricePerReferenceNutrientOnTop.ValueDifference, formula.VisualConcentratePricePerReferenceNutrientOnTop.ValueDifferenceNumeric) =
                ValueComparisonHelper.CalculateSignedAndNumericDifference(previousConcentratePrice, currentConcentratePrice, priceDifferenceName, formula.VisualConcentratePricePerReferenceNutrientOnTop.NumberOfDecimals);

            var previousTotalPrice = (double?)formula.VisualTotalPricePerReferenceNutrientOnTop.VisualValue;
            formula.VisualTotalPricePerReferenceNutrientOnTop.VisualValue = formula.VisualTotalPricePerRefNutrRelativeToTotalWeight;
            var currentTotalPrice = (double?)formula.VisualTotalPricePerReferenceNutrientOnTop.VisualValue;
            (formula.VisualTotalPricePerReferenceNutrientOnTop.ValueDifference, formula.VisualTotalPricePerReferenceNutrientOnTop.ValueDifferenceNumeric) =
                ValueComparisonHelper.CalculateSignedAndNumericDifference(previousTotalPrice, currentTotalPrice, priceDifferenceName, formula.VisualTotalPricePerReferenceNutrientOnTop.NumberOfDecimals);
        }

        /// <summary>
        /// Requires ReferenceNutrientId to have a value, since .Value throws
        /// InvalidOperationException otherwise. When the analysis has no entry for that nutrient,
        /// the null-conditional access yields null and GetValueOrDefault turns it into 0, so the
        /// result is 0 rather than null.
        /// </summary>
        private static double? ReferenceNutrientValue(Formula formula, AnalysisValueCollection analysis)
        {
            return (analysis.GetByNutrientId(formula.ReferenceNutrientId.Value)?.ValueOnProduct).GetValueOrDefault();
        }

        /// <summary>
        /// Refreshes every price line of the formula that belongs to the given ingredient. Each
        /// line receives the customer and site overlay maps, the formula's customer and site, the
        /// customer's overlay site and the site hierarchy, so it can resolve its overlay values.
        /// </summary>
        public async Task UpdatePriceForIngredient(Formula mainFormula, int ingredientId)
        {
            // Awaits an already completed task, so the method runs synchronously to the end.
            await Task.FromResult(true);

            // The ingredient is read from the shared list-object cache by id, and its Id then
            // selects the matching price lines.
            var ingredient = ((IBestmixSharedBusinessServices)_businessServices).ListObjectCache.Get<ListIngredient>(ingredientId);

            mainFormula.Prices
                .Where(x => x.IngredientId == ingredient.Id)
                .ForEach(x =>
                {
                    x.UpdateIngredient(
                        ingredient,
                        mainFormula.FormulaRelatedData.FormulaCache.CustomerOverlayByCustomerId,
                        mainFormula.FormulaRelatedData.FormulaCache.SiteOverlayBySiteId,
                        mainFormula.CustomerId,
                        mainFormula.SiteId,
                        mainFormula.Customer?.SiteIdForOverlayValues,
                        mainFormula.FormulaRelatedData.FormulaCache.SiteHierarchyHelper);
                });
        }

        /// <summary>
        /// Completes synchronously, like UpdatePriceForIngredient, and only copies the stored
        /// reference prices onto the formula.
        /// </summary>
        public async Task SetReferencePricesOnTop(Formula formula)
        {
            await Task.FromResult(0);

            SetReferenceVisualPriceOnTop(formula);
        }

        /// <summary>
        /// Fills the ReferenceVisualValue of each on-top holder from the matching
        /// ReferencePricesOnTop field. This covers totals, prices on product,
        /// per-reference-nutrient prices, overlay, production cost, margin, added costs and active
        /// product prices; the current visual values are not touched.
        /// </summary>
        private static void SetReferenceVisualPriceOnTop(Formula formula)
        {
            formula.VisualTotalPriceOnTop.ReferenceVisualValue = formula.ReferencePricesOnTop.ReferenceVisualTotalPrice;
            formula.VisualBasisPriceOnTop.ReferenceVisualValue = formula.ReferencePricesOnTop.ReferenceVisualBasisPrice;
            formula.VisualConcentratePriceOnTop.ReferenceVisualValue = formula.ReferencePricesOnTop.ReferenceVisualConcentratePrice;

            formula.VisualTotalPriceOnProductOnTop.ReferenceVisualValue = formula.ReferencePricesOnTop.ReferenceVisualTotalPriceOnProduct;
            formula.VisualBasisPriceOnProductOnTop.ReferenceVisualValue = formula.ReferencePricesOnTop.ReferenceVisualBasisPriceOnProduct;
            formula.VisualConcentratePriceOnProductOnTop.ReferenceVisualValue = formula.ReferencePricesOnTop.ReferenceVisualConcentratePriceOnProduct;

            formula.VisualPricePerReferenceNutrientOnTop.ReferenceVisualValue = formula.ReferencePricesOnTop.ReferenceVisualPricePerReferenceNutrient;
            formula.VisualTotalPricePerReferenceNutrientOnTop.ReferenceVisualValue = formula.ReferencePricesOnTop.ReferenceVisualTotalPricePerReferenceNutrient;
            formula.VisualBasisPricePerReferenceNutrientOnTop.ReferenceVisualValue = formula.ReferencePricesOnTop.ReferenceVisualBasisPricePerReferenceNutrient;
            formula.VisualConcentratePricePerReferenceNutrientOnTop.ReferenceVisualValue = formula.ReferencePricesOnTop.ReferenceVisualConcentratePricePerReferenceNutrient;

            formula.VisualOverlayPriceOnTop.ReferenceVisualValue = formula.ReferencePricesOnTop.ReferenceVisualOverlayPrice;

            formula.VisualProductionCostOnTop.ReferenceVisualValue = formula.ReferencePricesOnTop.ReferenceVisualProductionCost;
            formula.VisualMarginOnTop.ReferenceVisualValue = formula.ReferencePricesOnTop.ReferenceVisualMargin;
            formula.VisualAddedCostOnTop.ReferenceVisualValue = formula.ReferencePricesOnTop.ReferenceVisualAddedCost;
            formula.VisualAddedCostConcentrateOnTop.ReferenceVisualValue = formula.ReferencePricesOnTop.ReferenceVisualAddedCostConcentrate;

            formula.VisualProductPriceOnTop.ReferenceVisualValue = formula.ReferencePricesOnTop.ReferenceVisualActiveProductPrice;
            formula.VisualConcentrateProductPriceOnTop.ReferenceVisualValue = formula.ReferencePricesOnTop.ReferenceVisualConcentrateActiveProductPrice;
        }

        /// <summary>
        /// The copies are deep so that later edits to price lines in Prices or RemovedPrices leave
        /// the snapshot as it was when this ran.
        /// </summary>
        public void SetPricesToRevert(Formula formula)
        {
            //Perform a deep copy of the Ingredient-Price data
            formula.PricesToRevert = NorrorelCloner.Clone(formula.Prices);
            formula.RemovedPricesToRevert = NorrorelCloner.Clone(formula.RemovedPrices);
        }

        public void RevertPrices(Formula formula)
        {
            // Does nothing unless both snapshots exist, that is, unless SetPricesToRevert ran and
            // no revert or reset has cleared them since.
            if (formula.PricesToRevert == null || formula.RemovedPricesToRevert == null) return;

            // The snapshot lists become the live lists themselves rather than copies of them.
            formula.Prices = formula.PricesToRevert;
            formula.RemovedPrices = formula.RemovedPricesToRevert;

            //In the method we set the prices back to the state they were at the moment of the start so we are pretending they haven't been changed
            if (formula.Prices.Any(x => x.HasChanges) || formula.RemovedPrices.Any())
            {
                formula.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Prices); //We do need to make the formula dirty, otherwise the changes won't show up
            }

            // Clearing the snapshot after use leaves the restored lists referenced only from
            // Prices and RemovedPrices. A second RevertPrices call then returns at the guard until
            // SetPricesToRevert runs again.
            ResetPricesToRevert(formula);
        }

        /// <summary>
        /// Drops both snapshots, which also makes RevertPrices a no-op until the next
        /// SetPricesToRevert.
        /// </summary>
        public void ResetPricesToRevert(Formula formula)
        {
            formula.PricesToRevert = null;
            formula.RemovedPricesToRevert = null;
        }

        /// <summary>
        /// Lines that already have a price keep their HasAcceptedMissingPrice as it is; only lines
        /// without a price are set to true, and nothing is set back to false here.
        /// </summary>
        public void AcceptMissingPrices(Formula formula)
        {
            //Set all of the ingredients that have no price to HasAcceptedMissingPrice
            formula.Prices.Where(x => !x.HasPrice).ForEach(x => x.HasAcceptedMissingPrice = true);
        }
    }
}
