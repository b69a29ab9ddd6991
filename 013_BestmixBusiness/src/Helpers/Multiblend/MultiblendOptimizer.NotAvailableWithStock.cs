/*
 * Finds materials that are flagged as not available on the market yet have stock marked for use.
 * It matches them to the multiblend formulas at the same site that use them as ingredients and
 * turns each such formula into one message row. It also builds the solver sub-models for all
 * multiblend formulas. The three not-available steps chain by type: the pair list from
 * DetermineNotAvailableMaterialsButWithStock feeds
 * DetermineFormulasWithNotAvailableMaterialsButWithStock, whose bag feeds
 * ValidateConstraintsForNotAvailableMaterialsButWithStock. BuildSubModels first narrows the
 * contract lists per site, then calls BuildSubModel once per formula, sequentially or in parallel,
 * handing every call the same concurrent collections that make up its result.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Solver;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Deviations;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Optimization.Solvers;

namespace Bestmix.Business.Helpers.Multiblend
{
    public partial class MultiblendOptimizer
    {


        #region Methods

        #region Determining constraints for 'not available in WH, but with stock from Supplier'

        /// <summary>
        /// Determines the global used materials that are marked as not available in the market, but for which stock is in use.
        /// </summary>
        /// <param name="stockDataByMaterialTypedIdAndSiteIdAndDimensionId">Stock data by global used material.</param>
        /// <param name="notAvailableMaterials">Which Global Materials are not available - not sorted by site.</param>
        /// <returns></returns>
        private static List<(MultiblendOptimizerDimensionGlobalUsedMaterial MultiblendOptimizerDimensionGlobalUsedMaterial, NotAvailableMaterial NotAvailableMaterial)> DetermineNotAvailableMaterialsButWithStock(Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, StockData> stockDataByMaterialTypedIdAndSiteIdAndDimensionId, Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, NotAvailableMaterial> notAvailableMaterials)
        {
            // Both sides are dictionaries, so each key occurs at most once per side and the join
            // yields at most one pair per key. A key appears only if it is in both inputs, with
            // Use set on the stock side and NotAvailableMarket set on the other; keys are matched
            // with the key type's default equality.
            return stockDataByMaterialTypedIdAndSiteIdAndDimensionId
                .Where(x => x.Value.Use)
                .Join(notAvailableMaterials.Where(x => x.Value.NotAvailableMarket), x => x.Key, y => y.Key, (x, y) => (x.Key, y.Value)).ToList();
        }

        /// <summary>
        /// Determines, per multiblend formula, which of its ingredients are not available but have stock at the formula's site.
        /// </summary>
        /// <param name="multiblendFormulas">Projectformula-Data -              (aka formula-'tabs'/multiblend target)</param>
        /// <param name="notAvailableMaterialsButWithStock">Not available materials but with stock.</param>
        /// <returns>The formula data combined with the not available materials with stock it uses as ingredient.</returns>
        private static ConcurrentBag<(FormulaData formulaData, List<(NorrorelTypedId MaterialTypedId, NotAvailableMaterial notAvailableMaterial)> notAvailableMaterialsButWithStock)> DetermineFormulasWithNotAvailableMaterialsButWithStock(List<MultiblendFormula> multiblendFormulas, List<(MultiblendOptimizerDimensionGlobalUsedMaterial MultiblendOptimizerDimensionGlobalUsedMaterial, NotAvailableMaterial NotAvailableMaterial)> notAvailableMaterialsButWithStock)
        {
            // A concurrent bag because site groups are filled in parallel below; its enumeration
            // order is not guaranteed, so consumers must not rely on formula order.
            var formulasWithNotAvailableMaterialsButWithStock = new ConcurrentBag<(FormulaData formulaData, List<(NorrorelTypedId MaterialTypedId, NotAvailableMaterial notAvailableMaterial)> notAvailableMaterialsButWithStock)>();
            var notAvailableMaterialsButWithStockBySiteId = notAvailableMaterialsButWithStock.GroupBy(x => x.MultiblendOptimizerDimensionGlobalUsedMaterial.SiteId);
            // Formulas are grouped by site so each site's not-available list is looked up once and
            // shared by all formulas of that site; each site group runs on its own parallel branch
            // and writes only into the bag.
            Parallel.ForEach(multiblendFormulas.GroupBy(x => x.FormulaData.SiteId), mbfs =>
            {
                // A site with no not-available material gets an empty list, so the join below
                // yields nothing and none of that site's formulas are added.
                var notAvailableMaterialsButWithStockForSite =
                    notAvailableMaterialsButWithStockBySiteId.FirstOrDefault(y => y.Key == mbfs.Key)?.Select(y =>(y.MultiblendOptimizerDimensionGlobalUsedMaterial.MaterialTypedId, y.NotAvailableMaterial)) ?? new List<(NorrorelTypedId MaterialTypedId, NotAvailableMaterial NotAvailableMaterial)> { };

                // When a formula uses an ingredient that is not available but has stock at its site, the formula is registered with those materials.
                mbfs.ForEach(mbf =>
                {
                    // Only ingredient constraints count, and the join is on MaterialTypedId alone:
                    // if the site list holds the same material under two different keys of that
                    // site, the ingredient yields two tuples, one per entry.
                    List<(NorrorelTypedId MaterialTypedId, NotAvailableMaterial notAvailableMaterial)> materialsInUseAndNotAvailable = mbf.FormulaData.MaterialConstraints.Where(y => y.IsIngredient).Join(notAvailableMaterialsButWithStockForSite, x => x.MaterialTypedId, x => x.MaterialTypedId, (_, y) => y).ToList();
               
                    // Formulas without a matching ingredient are left out, so every bag entry
                    // carries a non-empty material list.
                    if (materialsInUseAndNotAvailable.Any()) formulasWithNotAvailableMaterialsButWithStock.Add((mbf.FormulaData, materialsInUseAndNotAvailable));
                });
            });
            return formulasWithNotAvailableMaterialsButWithStock;
        }


        /// <summary>
        /// Validates constraints for not available materials but with stock.
        /// </summary>
        /// <param name="formulasWithNotAvailableMaterialsButWithStock">The formula data combined with the not available materials with stock it uses as ingredient.</param>
        /// <param name="swingDeviationsByRecipeId">The swing deviations by recipe id.</param>
        /// <returns>A collection of formula error messages.</returns>
        private ConcurrentQueue<FormulaMessageRow> ValidateConstraintsForNotAvailableMaterialsButWithStock(ConcurrentBag<(FormulaData formulaData, List<(NorrorelTypedId MaterialTypedId, NotAvailableMaterial notAvailableMaterial)> notAvailableMaterialsButWithStock)> formulasWithNotAvailableMaterialsButWithStock, ConcurrentDictionary<int, SwingDeviations> swingDeviationsByRecipeId)
        {
            var formulaErrors = new ConcurrentQueue<FormulaMessageRow>();

            // Each formula in the bag yields exactly one enqueued row, whatever its material list
            // holds; the loop is parallel, so the queue's order follows completion order rather
            // than bag order.
            Parallel.ForEach(formulasWithNotAvailableMaterialsButWithStock, x =>
            {
                // The value 1 is handed to GetPercentageMinimizer as the required minimizer; its
                // out value is discarded and only the returned minimizer is used, together with
                // the swing deviations, to build the row.
                var requiredPercentageMinimizer = 1D;
                var percentageMinimizer = GetPercentageMinimizer(x.formulaData, requiredPercentageMinimizer, out _);
                formulaErrors.Enqueue(GetFormulaMessageRows(x.formulaData, percentageMinimizer, swingDeviationsByRecipeId));
            });
            return formulaErrors;
        }

        #endregion

             /// <summary>
        /// Builds the models needed to optimize multiple projectformulas combined.
        /// </summary>
        /// <remarks> When determining the costprice and determining the recipes to be solved: 
        /// If a dimension is used, then we do not use the costprice and recipe calculation which is normally based on the main formula's site,
        /// but we do those calculations for each multiblend formula seperately, based on the respective formula's site.
        /// In this way we account for the differences in sites between the various site in the various multiblend formulas</remarks>
        /// <returns></returns>
        private MultiblendSubModelsResult BuildSubModels(SolverModel model, Optimizer optimizer, int? mappedDimensionId, int? ingredientPricelistId, double priceFactor, int fixedCompositionScaleFactor, double percentageAboveFixProductionMinima, double percentageBelowFixProductionMinima, Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, NotAvailableMaterial> notAvailableMaterials, bool inParallel, List<MultiblendFormula> multiblendFormulas, RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData, bool applyIntegerConstraintsDuringOptimization, bool applyMaterialMinMaxRestrictions, int? excludedLimitTypeId, List<MultiblendFormulaIngredientData> formulaIngredientDatas, ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>>> pricesCacheByCustomerSiteAndPriceListId, HashSet<MultiblendOptimizerGlobalUsedMaterial> globalUsedIngredients, Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, StockData> stockDataByMaterialTypedIdAndSiteIdAndDimensionId, Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, StockData> contractStockDataByMaterialTypedIdAndSiteIdAndDimensionId, Dictionary<int, List<Contract>> contractsByIngredientId, FormulaProjectContractMaterialConstraintCollection contractMaterialConstraints, HashSet<NorrorelTypedId> optimizableRecipesThatOccurMultipleTimes, ConcurrentDictionary<RestartLocalMaterialKey, RestartLocalMaterialData> restartLocalMaterialDatas, ConcurrentDictionary<RestartLocalMaterialKey, RestartLocalSwingData> restartLocalMaterialSwingDatas, ConcurrentDictionary<RestartLocalConsolidatedMaterialKey, RestartLocalConsolidatedMaterialData> restartLocalConsolidatedMaterialDatas, ConcurrentDictionary<RestartLocalNutrientKey, RestartLocalNutrientData> restartLocalNutrientDatas, ConcurrentDictionary<RestartLocalNutrientKey, RestartLocalSwingData> restartLocalNutrientSwingDatas)
        {
            // These four collections are shared by every BuildSubModel call below, in both the
            // parallel and the sequential path, and are returned as the result; their concurrent
            // types let parallel calls write into them at the same time.
            var formulaErrors = new ConcurrentQueue<FormulaMessageRow>();
            var formulaWarnings = new ConcurrentQueue<FormulaMessageRow>();
            var allSolverColumnsForIncludedRecipesThatOccurMultipleTimes =new ConcurrentBag<SolverColumnsForFormula>();
            var overlayPrices = new ConcurrentDictionary<SolverVariable, (int? FormulaId, int SelectedMaterialId, int PricelistId, double Price, double Forecast)>();
            // The largest forecast is the base for the forecast ratio passed to each sub-model,
            // e.g. forecasts 200 and 50 give ratios 1.0 and 0.25. DefaultIfEmpty keeps Max from
            // throwing on an empty formula list; then no sub-model is built, so that default is
            // never divided by.
            var maxForecast = multiblendFormulas.Select(x => x.Forecast).DefaultIfEmpty().Max();

            // Without contracts the per-site map stays null and is passed on as null; otherwise it
            // gets one entry per distinct formula site.
            var contractsBySiteIdAndyIngredientId = contractsByIngredientId == null ? null : new Dictionary<int, Dictionary<int, List<Contract>>>();
            multiblendFormulas.Select(x => x.FormulaData.SiteId).Distinct().ForEach(siteId =>
            {
                // Starts as a reference to the shared input dictionary and is copied only once a
                // contract must be dropped for this site, so sites whose contracts are all in use
                // share the input dictionary.
                var contractsForSite = contractsByIngredientId;

                // A null or empty contract map skips filtering and is stored for the site as it
                // is.
                if (contractsForSite.IsNotNullOrEmpty())
                {
                    foreach (KeyValuePair<int, List<Contract>> contractsOfIngredient in contractsByIngredientId) // ingredientId
                    {
                        foreach (Contract contract in contractsOfIngredient.Value)
                        {
                            // The contract constraint is built from the contract, site and
                            // dimension only to obtain its domain key, then replaced by the stored
                            // constraint with that key, or null if none is stored.
                            var contractConstraint = CreateContractConstraint(contract.GetTypedId(), siteId, mappedDimensionId);
                            contractConstraint = contractMaterialConstraints.GetByDomainKey(contractConstraint.DomainKey);

                            // Contracts with no stored constraint, or whose constraint is not
                            // marked in use, are removed for this site.
                            if (contractConstraint?.Use != true)
                            {
                                // Copy on first removal: the copy gets new lists per ingredient,
                                // so removals change neither the shared input nor other sites'
                                // maps, and the loops, which enumerate the input dictionary and
                                // its lists, are not modified while they run.
                                if (contractsForSite == contractsByIngredientId)
                                {
                                    contractsForSite = contractsByIngredientId
                                        .ToDictionary(x => x.Key, x => new List<Contract>(x.Value));
                                }

                                // Removes from this site's copied list; the ingredient key exists
                                // because the copy has the same keys as the input dictionary.
                                contractsForSite[contractsOfIngredient.Key].Remove(contract); //ingredientId
                            }
                        }
                    }
                }

                // Add would throw on a duplicate key, which cannot occur since the site ids come
                // from Distinct.
                contractsBySiteIdAndyIngredientId?.Add(siteId, contractsForSite);

                
            });

            // Both branches make the same BuildSubModel call per formula; they differ only in
            // whether formulas are processed concurrently.
            if (inParallel)
            {
                Parallel.ForEach(multiblendFormulas, new ParallelOptions(), mainFormula =>
                {
                    // Each formula gets the price factor scaled by its own forecast and its
                    // forecast ratio to the largest one, e.g. forecast 50, priceFactor 0.01 and
                    // maxForecast 200 give 0.5 and 0.25; contracts are passed as the per-site map
                    // built above.
                    BuildSubModel(model, optimizer, mappedDimensionId, ingredientPricelistId, false, mainFormula.Forecast * priceFactor, (double)mainFormula.Forecast / maxForecast, 
                        percentageAboveFixProductionMinima, percentageBelowFixProductionMinima, fixedCompositionScaleFactor, notAvailableMaterials, dimensionFormulaRelatedData, 
                        mainFormula, 
                        applyIntegerConstraintsDuringOptimization, applyMaterialMinMaxRestrictions, excludedLimitTypeId, formulaIngredientDatas, 
                        pricesCacheByCustomerSiteAndPriceListId, globalUsedIngredients, stockDataByMaterialTypedIdAndSiteIdAndDimensionId, 
                        contractStockDataByMaterialTypedIdAndSiteIdAndDimensionId, contractsBySiteIdAndyIngredientId, optimizableRecipesThatOccurMultipleTimes, 
                        allSolverColumnsForIncludedRecipesThatOccurMultipleTimes, overlayPrices, formulaErrors, restartLocalMaterialDatas, restartLocalMaterialSwingDatas, restartLocalConsolidatedMaterialDatas, restartLocalNutrientDatas, restartLocalNutrientSwingDatas, formulaWarnings);
                });


            }
            else
            {
                // Sequential path with the same arguments, handling formulas in list order.
                foreach (MultiblendFormula mainFormula in multiblendFormulas)
                {
                    BuildSubModel(model, optimizer, mappedDimensionId, ingredientPricelistId, false, mainFormula.Forecast * priceFactor, (double)mainFormula.Forecast / maxForecast, 
                        percentageAboveFixProductionMinima, percentageBelowFixProductionMinima, fixedCompositionScaleFactor, notAvailableMaterials, dimensionFormulaRelatedData, 
                        mainFormula, 
                        applyIntegerConstraintsDuringOptimization, applyMaterialMinMaxRestrictions, excludedLimitTypeId, formulaIngredientDatas, 
                        pricesCacheByCustomerSiteAndPriceListId, globalUsedIngredients, stockDataByMaterialTypedIdAndSiteIdAndDimensionId, 
                        contractStockDataByMaterialTypedIdAndSiteIdAndDimensionId, contractsBySiteIdAndyIngredientId, optimizableRecipesThatOccurMultipleTimes, 
                        allSolverColumnsForIncludedRecipesThatOccurMultipleTimes, overlayPrices, formulaErrors, restartLocalMaterialDatas, restartLocalMaterialSwingDatas, restartLocalConsolidatedMaterialDatas, restartLocalNutrientDatas, restartLocalNutrientSwingDatas, formulaWarnings);
                }

            }
            // The result exposes the shared collections themselves, holding whatever the sub-model
            // builds added to them.
            return new MultiblendSubModelsResult
            {
                SolverColumns = allSolverColumnsForIncludedRecipesThatOccurMultipleTimes,
                OverlayPrices = overlayPrices,
                FormulaErrors = formulaErrors,
                FormulaWarnings = formulaWarnings
            };
        }

        #endregion     
    }
}
