/*
 * Prices formulas whose composition is fixed, and solves the others one by one as single blends,
 * turning each outcome into an extra cost that is summed and returned to the caller.
 * HandleFixedFormulas recomputes each fixed formula's price from its composition and compares it
 * with the formula's visible multiblend price. OptimizeSingleblendFormulas builds converters, cost
 * helpers and an Optimizer, then hands OptimizeFormulasSingleblend a callback that stores the
 * solved price, extracts the solution and adds to the extra cost. Each extra cost is scaled by the
 * price factor and the formula's forecast before it is added. The callback also feeds two static
 * helpers that fill shared concurrent dictionaries: one sums forecast-weighted material amounts
 * per site, the other narrows objective price ranges per ingredient.
 */
using System.Collections.Concurrent;

using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.Solver;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Exceptions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Optimization.Solvers;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class MultiblendOptimizer
{
    /// <summary>
    /// handles fixed formulas
    /// </summary>
    private double HandleFixedFormulas(double priceFactor,
                                       bool handleInParallel,
                                       List<MultiblendFormula> fixedFormulas,
                                       IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
                                       ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>> pricesCacheBySiteAndPriceListId,
                                       int? ingredientPricelistId,
                                       ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> fixedAmountsMaterials,
                                       ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> fixedConsolidatedAmountsMaterials,
                                       CostsHelper costsHelper)
    {
        // Guards totalExtraCost in the parallel branch. Adding to a double is a read-modify-write,
        // so without the lock two threads could both read the old total and one of the additions
        // would be lost.
        var totalExtraCostLock = new object();
        var totalExtraCost = 0.0;

        // Flattens each fixed formula into a tuple, so the parallel and sequential branches
        // iterate exactly the same list.
        List<(double Forecast, int SiteId, FormulaData FormulaData)> rowsToHandle = [];

        foreach (var fixedFormula in fixedFormulas)
        {
            rowsToHandle.Add((fixedFormula.Forecast, fixedFormula.FormulaData.SiteId, fixedFormula.FormulaData));
        }

        // Both branches produce the same sum. Only the order of the additions differs, and that
        // can change the last bits of the floating-point total.
        if (handleInParallel)
        {
            // Uses default ParallelOptions, so the degree of parallelism is left to the runtime.
            // HandleFixedFormula is static and touches only the arguments it is given, including
            // the concurrent fixed-amount dictionaries.
            Parallel.ForEach(rowsToHandle, new ParallelOptions(), formula =>
            {
                var extraCost = HandleFixedFormula(priceFactor, formula.Forecast, formula.FormulaData, formulasByTypedId, pricesCacheBySiteAndPriceListId, ingredientPricelistId, fixedAmountsMaterials, fixedConsolidatedAmountsMaterials, costsHelper);

                // A zero difference adds nothing, so skipping it also avoids taking the lock for
                // formulas whose price already matches.
                if (extraCost != 0)
                {
                    lock (totalExtraCostLock)
                    {
                        // Scales the per-unit difference to the formula's volume. For example,
                        // extraCost 2, priceFactor 1 and forecast 50 add 100 to the total.
                        totalExtraCost = totalExtraCost + (extraCost * priceFactor * formula.Forecast);
                    }
                }
            });
        }
        else
        {
            // Single-threaded path. The same accumulation runs without a lock because only this
            // thread writes totalExtraCost.
            foreach (var formula in rowsToHandle)
            {
                var extraCost = HandleFixedFormula(priceFactor, formula.Forecast, formula.FormulaData, formulasByTypedId, pricesCacheBySiteAndPriceListId, ingredientPricelistId, fixedAmountsMaterials, fixedConsolidatedAmountsMaterials, costsHelper);

                if (extraCost != 0)
                {
                    totalExtraCost = totalExtraCost + (extraCost * priceFactor * formula.Forecast);
                }
            }
        }

        // Returns 0 when fixedFormulas is empty or when every recomputed price equals its visible
        // price.
        return totalExtraCost;
    }

    /// <summary>
    /// Recomputes one fixed formula's price from its composition and returns the visible multiblend
    /// price minus that result. For example, visible 12 and recomputed 10 give 2. A null
    /// VisualMultiblendPrice counts as 0, so the result is then the negative recomputed price. The
    /// caller multiplies the returned value by priceFactor and the forecast.
    /// </summary>
    private static double HandleFixedFormula(double priceFactor,
                                             double forecast,
                                             FormulaData formula,
                                             IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
                                             ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>> pricesCacheBySiteAndPriceListId,
                                             int? ingredientPricelistId,
                                             ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> fixedAmountsMaterials,
                                             ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> fixedConsolidatedAmountsMaterials,
                                             CostsHelper costsHelper)
    {
        // Every piece of shared state the pricing helper needs arrives as an argument: the prices
        // cache, the pricelist id, the cost helper and both fixed-amount dictionaries. That is why
        // this method can be static and be called from parallel threads.
        var multiblendPrice = RecipeMultiblendDataHelper.CalculatePricesFromFormulaComposition(priceFactor, forecast, formula, formulasByTypedId, pricesCacheBySiteAndPriceListId, ingredientPricelistId, costsHelper, fixedAmountsMaterials, fixedConsolidatedAmountsMaterials);

        // calculate an extra cost
        return formula.VisualMultiblendPrice.GetValueOrDefault() - multiblendPrice;
    }

    /// <summary>
    /// Solves each formula in optimizeFormulas as its own single blend and returns the summed extra
    /// cost together with the materials marked as not available. Setup runs first: unit converters,
    /// cost and price helpers, the Optimizer, constraints, the price factor and the not-available
    /// materials. After that a single call to OptimizeFormulasSingleblend passes a callback that
    /// runs once per solved formula. Gurobi optimization failures propagate to the caller. Any
    /// other NorrorelException is recorded as the global result, and the total gathered up to that
    /// point is returned.
    /// </summary>
    private async Task<(double, Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, NotAvailableMaterial>)> OptimizeSingleblendFormulas(
                                                                                                                         int? mappedDimensionId,
                                                                                                                         Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, NotAvailableMaterial> notAvailableMaterialsMultiDimension,
                                                                                                                         RecipeMultiblendDimensionData dimensionData,
                                                                                                                         Func<FormulaData, (ISolver Solver, string WorkingDirectory)> createSingleblendSolver,
                                                                                                                         bool optimizeInParallel,
                                                                                                                         bool calculateSensitivity,
                                                                                                                         BlendOptimizationMethod blendOptimizationMethod,
                                                                                                                         int blendOptimizationScaleFactor,
                                                                                                                         int fixedCompositionScaleFactor,
                                                                                                                         List<MultiblendFormula> optimizeFormulas,
                                                                                                                         HashSet<NorrorelTypedId> singleblendIngredients,
                                                                                                                         ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>? fixedAmountsMaterials,
                                                                                                                         ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>? fixedConsolidatedAmountsMaterials,
                                                                                                                         ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>? fixedObjectiveLowerValues,
                                                                                                                         ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>? fixedObjectiveUpperValues,
                                                                                                                         RecipeMultiblendOptimizationResult result,
                                                                                                                         bool applyMaterialMinMaxRestrictions = true,
                                                                                                                         int? excludedLimitTypeId = null)
    {
        // Protects totalExtraCost, which the per-formula callback updates. The lock keeps the sum
        // consistent if callbacks overlap.
        var totalExtraCostLock = new object();
        var totalExtraCost = 0.0;

        // Stays null if an exception is caught before DetermineNotToUseMaterials assigns it. The
        // return then yields null as the second item, because the ! at the end only silences the
        // nullable warning.
        Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, NotAvailableMaterial>? notAvailableMaterials = null;

        // The using block spans the whole run, so the timer covers every stage marked by the
        // IntermediateResult calls below.
        using (var sw = new StopWatchTimer("MultiblendOptimizer.OptimizeSingleblendFormulas END", NorrorelTrackCategory.SolverPerformance))
        {
            sw.IntermediateResult("MultiblendOptimizer.OptimizeSingleblendFormulas START");

            try
            {
                // Both converters are built asynchronously from the business services. The price
                // converter is shared by the cost helper and the Optimizer, so they all work in
                // the same price unit system.
                var unitConverter = await UnitConverterFactory.BuildUnitConverter(_businessServices);
                var unitConverterPrice = await UnitConverterFactory.BuildUnitPriceConverter(_businessServices);
                var costsHelper = new CostsHelper(_businessServices, unitConverterPrice, null, null);
                // The material prices helper is created for this dimension and is later passed
                // into PricesSubModel for every solved formula.
                var recipeMultiblendMaterialPricesHelper = RecipeMultiblendMaterialPricesHelper.CreateInstance(_businessServices, mappedDimensionId, dimensionData, _recipeMultiblend, costsHelper);

                var optimizer = new Optimizer(_businessServices,
                                              unitConverter,
                                              unitConverterPrice,
                                              _sharedState.ExternalConstraintsById,
                                              _sharedState.NutrientsById,
                                              _optimizationType,
                                              useLocalLowerUpperLimits: _recipeMultiblend.UseLocalLowerUpperLimits);

                (var materialMarketConstraints, var materialConstraints, _, _, _) = GetConstraints(mappedDimensionId, true);

                // Takes the base value of one unit in the current price unit system. If the
                // converter returned 0.001, a visible price of 250 would become a base price of
                // 0.25. The .Value call assumes the conversion result is not null.
                var priceFactor = unitConverterPrice.ConvertValueFromUnitSystemToBase(1, null, 0)!.Value;

                // Determined before any formula is solved, because the result is passed into
                // OptimizeFormulasSingleblend as the set of materials to keep out of the
                // solutions.
                notAvailableMaterials = DetermineNotToUseMaterials(costsHelper, recipeMultiblendMaterialPricesHelper, materialConstraints, materialMarketConstraints, optimizeFormulas, dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId, dimensionData.IngredientPricelistId, mappedDimensionId, notAvailableMaterialsMultiDimension);

                var visualValuesHelper = new FormulaDataVisualValuesHelper(_businessServices);

                var formulaDataCalculateCompositionAmountsHelper = new FormulaDataCalculateCompositionAmountsHelper(_businessServices, visualValuesHelper);

                // The composition and nutrient converters come from the same visual-values helper,
                // so the solution extraction below uses its unit settings.
                var unitConverterComposition = await visualValuesHelper.GetUnitConverterComposition();
                var unitConverterNutrient = await visualValuesHelper.GetUnitConverterNutrient();

                sw.IntermediateResult("MultiblendOptimizer.OptimizeSingleblendFormulas GetOptimizableRecipesThatHaveMultipleOccurrences START");

                // Both stay null unless the feature check below enables them, and SolutionSubModel
                // receives them in that state.
                HashSet<NorrorelTypedId>? optimizableRecipesThatOccurMultipleTimes = null;
                ConcurrentDictionary<NorrorelTypedId, double>? optimizableRecipesThatOccurMultipleTimesTotalAmount = null;

                bool hasFeatureIntegerOptimization = _businessServices.Context.Permissions.HasFeature(BestmixFeature.IntegerOptimization, false);

                // The non-short-circuit & evaluates both flags. Both are plain bools, so the
                // outcome is the same as with &&.
                if (_hasFeatureMultiblendGold || (_recipeMultiblend.IsBatchProject & hasFeatureIntegerOptimization))
                {
                    // Limits the multiple-occurrence search to the recipes actually being
                    // optimised in this call.
                    var formulaIds = optimizeFormulas.Select(x => x.FormulaProjectFormula.EntityId).ToHashSet();

                    optimizableRecipesThatOccurMultipleTimes = RecipeMultiblendDataHelper.GetOptimizableRecipeTypedIdsThatHaveMultipleOccurrences(dimensionData.DimensionFormulaRelatedData, formulaIds);
                    // Starts empty and is passed to SolutionSubModel for every formula, where it
                    // is filled while solutions are extracted.
                    optimizableRecipesThatOccurMultipleTimesTotalAmount = [];
                }

                sw.IntermediateResult("MultiblendOptimizer.OptimizeSingleblendFormulas GetOptimizableRecipesThatHaveMultipleOccurrences END");
                // The label reads "not in parallel" when optimizeInParallel is false, so timing
                // logs distinguish the two modes.
                sw.IntermediateResult("MultiblendOptimizer.OptimizeSingleblendFormulas Optimizing formulas one by one singleblend" + (optimizeInParallel ? "" : " not") + " in parallel");

                (var formulaErrors, var formulaWarnings) = OptimizeFormulasSingleblend(createSingleblendSolver,
                                                                                    optimizer,
                                                                                    mappedDimensionId,
                                                                                    dimensionData.IngredientPricelistId,
                                                                                    notAvailableMaterials,
                                                                                    optimizeInParallel,
                                                                                    optimizeFormulas,
                                                                                    dimensionData.DimensionFormulaRelatedData,
                                                                                    _recipeMultiblend.UseLocalIntegerRestrictions,
                                                                                    applyMaterialMinMaxRestrictions,
                                                                                    excludedLimitTypeId,
                                                                                    blendOptimizationMethod,
                                                                                    blendOptimizationScaleFactor,
                                                                                    fixedCompositionScaleFactor,
                                                                                    PricesCacheByCustomerSiteAndPriceListId(_recipeMultiblend, dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId),
                                                                                    optimizableRecipesThatOccurMultipleTimes,
                                                                                    (model, solverSolution, mainFormula, formulaErrors) =>
                                                                                    {
                                                                                       // status
                                                                                       if (solverSolution.Status == SolverStatus.Infeasible)
                                                                                       {
                                                                                           // An infeasible formula overwrites the global result
                                                                                           // message and marks the whole project as infeasible.
                                                                                           // Processing still continues, so its price is still
                                                                                           // stored and its solution still extracted.
                                                                                           result.GlobalResult = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeSingleblendInfeasible2);
                                                                                           _sharedState.ProjectOptimizationStatus = BestmixFormulaOptimizationStatus.Infeasible;
                                                                                       }

                                                                                       // Read before the pricing step so the same forecast
                                                                                       // weights both the extra cost and the global
                                                                                       // composition.
                                                                                       var forecast = mainFormula.Forecast;

                                                                                       // bereken de nieuwe prijs en geef extra kosten mee aan volgende methode
                                                                                       var extraCost = PricesSubModel(model, true, solverSolution, mappedDimensionId, null, dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId, dimensionData.IngredientPricelistId, 1, costsHelper, recipeMultiblendMaterialPricesHelper, mainFormula, ((multiblendFormula, price) =>
                                                                                       {
                                                                                           // The setter writes the same solved price into both
                                                                                           // the singleblend and the multiblend visible fields,
                                                                                           // because a formula solved alone has one price for
                                                                                           // both.
                                                                                           multiblendFormula.FormulaData.VisualSingleblendPrice = multiblendFormula.FormulaData.VisualMultiblendPrice = price;
                                                                                           // Base prices are the visible price times
                                                                                           // priceFactor. A null price stays null, because
                                                                                           // multiplying a nullable double by a double gives
                                                                                           // null.
                                                                                           multiblendFormula.FormulaData.SingleblendPrice = multiblendFormula.FormulaData.MultiblendPrice = price * priceFactor;
                                                                                           // A null price marks the formula infeasible and any
                                                                                           // other value marks it optimal, whatever solver
                                                                                           // status the formula reported.
                                                                                           multiblendFormula.FormulaProjectFormula.OptimizationStatusName = price is null ? BestmixFormulaOptimizationStatus.Infeasible.Name : BestmixFormulaOptimizationStatus.Optimal.Name;
                                                                                       }));

                                                                                       // PricesSubModel is called with 1 as a factor, so
                                                                                       // the scaling by priceFactor and forecast happens
                                                                                       // here, in the same way as for fixed formulas.
                                                                                       if (extraCost != 0.0)
                                                                                       {
                                                                                           // multiply for fractions of forecast
                                                                                           lock (totalExtraCostLock)
                                                                                           {
                                                                                               // Uses the lock even when the callbacks run one at a
                                                                                               // time. For example, extraCost 0.5, priceFactor 1
                                                                                               // and forecast 20 add 10.
                                                                                               totalExtraCost += extraCost * priceFactor * forecast;
                                                                                           }
                                                                                       }

                                                                                        // replace instance of FormulaData and MultiblendFormula by extracting solution
                                                                                        SolutionSubModel(optimizer,
                                                                                                         model,
                                                                                                         true,
                                                                                                         mappedDimensionId,
                                                                                                         mainFormula,
                                                                                                         dimensionData.DimensionFormulaRelatedData,
                                                                                                         dimensionData.Formulas,
                                                                                                         true,
                                                                                                         solverSolution,
                                                                                                         formulaDataCalculateCompositionAmountsHelper,
                                                                                                         unitConverterComposition,
                                                                                                         unitConverterNutrient,
                                                                                                         _sharedState.ExternalConstraintsById,
                                                                                                         optimizableRecipesThatOccurMultipleTimes,
                                                                                                         optimizableRecipesThatOccurMultipleTimesTotalAmount,
                                                                                                         calculateAmounts: true,
                                                                                                         subOptimal: false,
                                                                                                         calculateSensitivity: calculateSensitivity,
                                                                                                         calculateObjectiveRanges: calculateSensitivity,
                                                                                                         formulaErrors: formulaErrors);

                                                                                        // The global composition is only updated when the
                                                                                        // caller supplied at least one target dictionary.
                                                                                        if (fixedAmountsMaterials is not null || fixedConsolidatedAmountsMaterials is not null)
                                                                                        {
                                                                                            // The solver status decides which dictionary
                                                                                            // receives the amounts. Optimal solutions go to the
                                                                                            // fixed amounts and all other outcomes go to the
                                                                                            // consolidated amounts, so the dictionary matching
                                                                                            // the status must not be null.
                                                                                            UpdateGlobalComposition(mainFormula, forecast, solverSolution.Status, fixedAmountsMaterials, fixedConsolidatedAmountsMaterials, singleblendIngredients);
                                                                                        }

                                                                                        // The lower and upper dictionaries must be supplied
                                                                                        // whenever calculateSensitivity is true, because
                                                                                        // UpdateGlobalSensitivity writes to them without a
                                                                                        // null check.
                                                                                        if (calculateSensitivity)
                                                                                        {
                                                                                            // Runs after SolutionSubModel, which was told to
                                                                                            // calculate objective ranges, so the formula's
                                                                                            // material constraints already carry the price
                                                                                            // ranges read here.
                                                                                            UpdateGlobalSensitivity(mainFormula, fixedObjectiveLowerValues, fixedObjectiveUpperValues);
                                                                                        }
                                                                                   });

                // Errors and warnings from every formula are appended once, after all the solves
                // have finished.
                result.FormulaErrors.AddRange(formulaErrors);
                result.FormulaWarnings.AddRange(formulaWarnings);

                sw.IntermediateResult("MultiblendOptimizer.OptimizeSingleblendFormulas Optimizing formulas one by one singleblend done");
            }
            catch (NorrorelException ex) when (ex.Code == NorrorelExceptionCode.GurobiOptimization)
            {
                // Gurobi failures are passed on to the caller. Any other NorrorelException only
                // sets the global result message, and the method then returns the extra cost
                // gathered so far.
                throw;
            }
            catch (NorrorelException ex)
            {
                // Replaces any earlier global message, including the infeasible message set inside
                // the callback.
                result.GlobalResult = new TokenWithParameters(ex.Message);
            }
        }

        // Returns the extra cost as it stood when the run ended or an exception was caught.
        return (totalExtraCost, notAvailableMaterials!);
    }

    /// <summary>
    /// Adds each composition amount, weighted by the forecast, into a site-level total per
    /// material. The status picks the target dictionary: Optimal goes to globalComposition and any
    /// other status to globalConsolidatedComposition. When usedIngredients is given, only those
    /// materials are added.
    /// </summary>
    private static void UpdateGlobalComposition(MultiblendFormula mainFormula,
                                                double forecast,
                                                SolverStatus solverStatus,
                                                ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>? globalComposition,
                                                ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>? globalConsolidatedComposition,
                                                HashSet<NorrorelTypedId>? usedIngredients = null)
    {
        var siteId = mainFormula.FormulaData.SiteId;
        // Shared by both targets so the filtering, key building and summing stay identical
        // whichever dictionary is chosen.
        var calculateGlobalComposition = (ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> globalComposition, CompositionValue materialCalculation) =>
        {
            if (usedIngredients is not null && !usedIngredients.Contains(materialCalculation.MaterialTypedId))
            {//global composition is just used for display purposes, to skip calculations for from a perspective of multiple formula compositions unused ingredients.
                return;
            }

            // The key combines material and site, with null as its third part, so totals from
            // formulas at the same site add together, while different sites stay separate.
            var key = new MultiblendOptimizerGlobalUsedMaterial(materialCalculation.MaterialTypedId,
                                                                siteId,
                                                                null);

            // A missing base amount counts as 0. For example, 0.25 per unit with a forecast of 200
            // gives 50.
            var value = (materialCalculation.AmountOnBase ?? 0.0) * forecast;

            // Adds to an existing total or starts a new one. If 30 is already stored, adding 50
            // leaves 80. ConcurrentDictionary makes the update atomic per key, although the update
            // delegate may be retried under contention.
            globalComposition.AddOrUpdate(key, key => { return value; }, (key, oldvalue) => { return value + oldvalue; });
        };

        mainFormula.FormulaData.Composition.ForEach(materialCalculation =>
        {
            // The status is the same for every material of this formula, so all of its amounts
            // land in one dictionary.
            if (solverStatus == SolverStatus.Optimal)
            {
                calculateGlobalComposition(globalComposition!, materialCalculation);
            }
            else
            {
                calculateGlobalComposition(globalConsolidatedComposition!, materialCalculation);
            }
        });
    }

    /// <summary>
    /// Combines the objective price ranges of every formula per ingredient and site. The lower
    /// bound keeps the highest value and the upper bound keeps the lowest, so the stored range is
    /// where all formulas' ranges overlap. Lowers of 3 and 5 keep 5, and uppers of 9 and 7 keep 7.
    /// </summary>
    private static void UpdateGlobalSensitivity(MultiblendFormula mainFormula,
                                                ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>? globalObjectiveLowerValues,
                                                ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>? globalObjectiveUpperValues)
    {
        var siteId = mainFormula.FormulaData.SiteId;

        // Only constraints on ingredients are collected. The other material constraints are
        // ignored.
        mainFormula.FormulaData.MaterialConstraints.Where(x => x.MaterialTypedId.IsIngredient()).ForEach(x =>
        {
            // Uses the same key shape as the global composition, so ranges and amounts for one
            // material and site can be looked up together.
            var key = new MultiblendOptimizerGlobalUsedMaterial(x.MaterialTypedId, siteId, null);

            if (x.LowerPrice is not null)
            {
                // Bounds that are null are skipped, so an ingredient with no lower price does not
                // loosen a range another formula has already set.
                globalObjectiveLowerValues!.AddOrUpdate(key, key => x.LowerPrice!.Value, (key, oldvalue) => Math.Max(oldvalue, x.LowerPrice!.Value));
            }

            if (x.UpperPrice is not null)
            {
                // The target dictionary must be non-null whenever any ingredient constraint has an
                // upper price.
                globalObjectiveUpperValues!.AddOrUpdate(key, key => x.UpperPrice!.Value, (key, oldvalue) => Math.Min(oldvalue, x.UpperPrice!.Value));
            }
        });
    }
}
