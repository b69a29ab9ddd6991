/*
 * Optimizes each multiblend formula on its own, giving every formula a separate solver model, and
 * also holds helpers that mark material availability and create consumption constraints.
 * OptimizeFormulasSingleblend runs OptimizeFormulaSingleblend for each formula, either in parallel
 * or in sequence, and all runs share the same error and warning queues. Each run builds its model
 * with BuildSubModel. If that returns null, the run adds equal-composition constraints when
 * needed, sets the objective, solves, and passes the result to the caller's callback.
 * SetDoNotUseMaterials resets the UserAvailable flags and then recomputes them through
 * UseMaterial. CreateConsumptionVariables calls CreateConsumptionConstraints once per
 * ingredient-site group and once per leftover fixed-amount material.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Extensions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Business.Solver;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Enums;
using Jaldatia.EquationKeywordParser.KeywordParser;
using Bestmix.Optimization.Solvers;
using Bestmix.Reporting.Reports;
using System.Collections.Concurrent;
using Bestmix.Domain.Dtos.Multiblend;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class MultiblendOptimizer
{
    /// <summary>
    /// Optimize multi blend
    /// </summary>
    /// <param name="createSolver"></param>
    /// <param name="optimizer"></param>
    /// <param name="mappedDimensionId"></param>
    /// <param name="ingredientPricelistId"></param>
    /// <param name="notAvailableMaterials"></param>
    /// <param name="optimizeInParallel"></param>
    /// <param name="formulas"></param>
    /// <param name="dimensionFormulaRelatedData"></param>
    /// <param name="applyIntegerConstraintsDuringOptimization"></param>
    /// <param name="applyMaterialMinMaxRestrictions"></param>
    /// <param name="excludedLimitTypeId"></param>
    /// <param name="blendOptimizationMethod"></param>
    /// <param name="blendOptimizationScaleFactor"></param>
    /// <param name="fixedCompositionScaleFactor"></param>
    /// <param name="pricesCacheByCustomerSiteAndPriceListId"></param>
    /// <param name="optimizableRecipesThatOccurMultipleTimes"></param>
    /// <param name="actionAfterOptimize"></param>
    private (ConcurrentQueue<FormulaMessageRow> FormulaErrors, ConcurrentQueue<FormulaMessageRow> formulaWarnings) OptimizeFormulasSingleblend(
        Func<FormulaData, (ISolver Solver, string key)> createSolver,
        Optimizer optimizer,
        int? mappedDimensionId,
        int? ingredientPricelistId,
        Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, NotAvailableMaterial> notAvailableMaterials,
        bool optimizeInParallel,
        List<MultiblendFormula> formulas,
        RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData,
        bool applyIntegerConstraintsDuringOptimization,
        bool applyMaterialMinMaxRestrictions,
        int? excludedLimitTypeId,
        BlendOptimizationMethod blendOptimizationMethod,
        int blendOptimizationScaleFactor,
        int fixedCompositionScaleFactor,
        ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>>> pricesCacheByCustomerSiteAndPriceListId,
        HashSet<NorrorelTypedId> optimizableRecipesThatOccurMultipleTimes,
        Action<SolverModel, SolverSolution, MultiblendFormula, ConcurrentQueue<FormulaMessageRow>> actionAfterOptimize)
    {
        // Create error/message collections - these can be called in concurrent way
        ConcurrentQueue<FormulaMessageRow> formulaErrors = new();
        // Warnings go into their own queue, so the caller can tell them apart from errors; both
        // queues are appended to from every per-formula run.
        ConcurrentQueue<FormulaMessageRow> formulaWarnings = new();

        // The two branches differ only in scheduling and the logModel argument: models are logged
        // in the sequential path and never in the parallel path.
        if (optimizeInParallel)
        {
            // Each iteration gets its own solver from createSolver, while the
            // notAvailableMaterials dictionary, the price cache, the recipe set and both message
            // queues are shared by all iterations; the ParallelOptions are left at their defaults.
            Parallel.ForEach(formulas, new ParallelOptions(), (mainFormula) => OptimizeFormulaSingleblend(
                createSolver,
                optimizer,
                mappedDimensionId,
                false,
                ingredientPricelistId,
                notAvailableMaterials,
                dimensionFormulaRelatedData,
                mainFormula,
                applyIntegerConstraintsDuringOptimization,
                applyMaterialMinMaxRestrictions,
                excludedLimitTypeId,
                blendOptimizationMethod,
                blendOptimizationScaleFactor,
                fixedCompositionScaleFactor,
                pricesCacheByCustomerSiteAndPriceListId,
                optimizableRecipesThatOccurMultipleTimes,
                formulaErrors,
                actionAfterOptimize,
                formulaWarnings));
        }
        else
        {
            // Formulas are handled in list order here, so messages are queued in the same order as
            // the formulas.
            foreach (MultiblendFormula mainFormula in formulas)
            {
                // Passing true for logModel makes each model get logged just before it is solved.
                OptimizeFormulaSingleblend(
                createSolver,
                optimizer,
                mappedDimensionId,
                true,
                ingredientPricelistId,
                notAvailableMaterials,
                dimensionFormulaRelatedData,
                mainFormula,
                applyIntegerConstraintsDuringOptimization,
                applyMaterialMinMaxRestrictions,
                excludedLimitTypeId,
                blendOptimizationMethod,
                blendOptimizationScaleFactor,
                fixedCompositionScaleFactor,
                pricesCacheByCustomerSiteAndPriceListId,
                optimizableRecipesThatOccurMultipleTimes,
                formulaErrors,
                actionAfterOptimize,
                formulaWarnings);
            }
        }

        // Both queues are returned even when empty; an empty error queue means no run reported an
        // error.
        return (FormulaErrors: formulaErrors, FormulaWarnings: formulaWarnings);
    }

    /// <summary>
    /// Builds, solves and hands on one formula's model, and clears the solver at the end whether or
    /// not the build succeeded.
    /// </summary>
    private void OptimizeFormulaSingleblend(
        Func<FormulaData, (ISolver Solver, string key)> createSolver,
        Optimizer optimizer,
        int? mappedDimensionId,
        bool logModel,
        int? ingredientPricelistId,
        Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, NotAvailableMaterial> notAvailableMaterials,
        RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData,
        MultiblendFormula mainFormula,
        bool applyIntegerConstraintsDuringOptimization,
        bool applyMaterialMinMaxRestrictions,
        int? excludedLimitTypeId,
        BlendOptimizationMethod blendOptimizationMethod,
        int blendOptimizationScaleFactor,
        int fixedCompositionScaleFactor,
        ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>>> pricesCacheByCustomerSiteAndPriceListId,
        HashSet<NorrorelTypedId> optimizableRecipesThatOccurMultipleTimes,
        ConcurrentQueue<FormulaMessageRow> formulaErrors,
        Action<SolverModel, SolverSolution, MultiblendFormula, ConcurrentQueue<FormulaMessageRow>> actionAfterOptimize,
        ConcurrentQueue<FormulaMessageRow> formulaWarnings)
    {
        // BuildSubModel fills this bag with columns for recipes that occur more than once; the bag
        // is local to this formula, so equal-composition constraints only link columns within one
        // model.
        ConcurrentBag<SolverColumnsForFormula> allSolverColumnsForFormulaData = new();

        // The key returned with the solver is passed into CreateSolverModel together with the
        // solver.
        var (solver, key) = createSolver(mainFormula.FormulaData);

        using SolverModel model = SolverHelper.CreateSolverModel(solver, SubOptimal.Normal, false, _businessServices.ApplicationSettings, key);
        // A null return from BuildSubModel is the only case that leads to solving; any other
        // result skips the objective, the solve and the callback, leaving only ClearModel to run.
        if (BuildSubModel(
                model,
                optimizer,
                mappedDimensionId,
                ingredientPricelistId,
                true,
                1,
                0,
                1,
                0,
                fixedCompositionScaleFactor,
                notAvailableMaterials,
                dimensionFormulaRelatedData,
                mainFormula,
                applyIntegerConstraintsDuringOptimization,
                applyMaterialMinMaxRestrictions,
                excludedLimitTypeId,
                pricesCacheByCustomerSiteAndPriceListId: pricesCacheByCustomerSiteAndPriceListId,
                optimizableRecipesThatOccurMultipleTimes: optimizableRecipesThatOccurMultipleTimes,
                allSolverColumnsForIncludedRecipesThatOccurMultipleTimes: allSolverColumnsForFormulaData,
                formulaErrors: formulaErrors,
                formulaWarnings: formulaWarnings) == null)
        {
            // Equal-composition constraints are added only when repeated recipes actually added
            // columns, which avoids calling the optimizer with an empty set.
            if (allSolverColumnsForFormulaData.Any())
            {
                // Create equal compositions constraints
                optimizer.CreateEqualCompositionsConstraints(
                    model,
                    allSolverColumnsForFormulaData,
                    false,
                    blendOptimizationMethod,
                    blendOptimizationScaleFactor);
            }

            // Set objective
            optimizer.SetObjective(model);

            // The model is logged after its constraints and objective are set, so the log shows
            // the complete model that is about to be solved.
            if (logModel)
            {
                LogModel(model);
            }

            // The model must be fully built with its objective set before this call, because the
            // solve works on the solver and the model has no further step.
            SolverSolution solverSolution = SolveModel(solver, true);
            // The callback gets the error queue but not the warning queue, so anything it reports
            // is recorded as an error.
            actionAfterOptimize(model, solverSolution, mainFormula, formulaErrors);
        }
        // ClearModel runs before the using declaration disposes the model at the end of the
        // method, and it runs on both the success and the failure path.
        solver.ClearModel();
    }

    /// <summary>
    /// Sets each material constraint's UserAvailable to the result of UseMaterial, or leaves every
    /// flag null when no not-available materials, used stock entries or contracts exist.
    /// </summary>
    private static void SetDoNotUseMaterials(
    int? mappedDimensionId,
    FormulaData formulaData,
    Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, NotAvailableMaterial> notAvailableMaterials,
    Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, StockData>? stockDataByMaterialTypedIdAndSiteIdAndDimensionId,
    Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, StockData>? contractStockDataByMaterialTypedIdAndSiteIdAndDimensionId,
    Dictionary<int, List<Contract>>? contractsByIngredientId)
    {
        // Clear user availability
        ClearUserAvailable(formulaData);

        // Set as not available those materials marked as not available
        if (!notAvailableMaterials.Any() &&
            (stockDataByMaterialTypedIdAndSiteIdAndDimensionId == null || !stockDataByMaterialTypedIdAndSiteIdAndDimensionId.Any(x => x.Value.Use)) &&
            (contractStockDataByMaterialTypedIdAndSiteIdAndDimensionId == null || !contractStockDataByMaterialTypedIdAndSiteIdAndDimensionId.Any(x => x.Value.Use)) &&
            (contractsByIngredientId == null || !contractsByIngredientId.Any(x => x.Value.Any())))
        {
            // Everything can be used - no need to set UserAvailable to null for all constraints
            return;
        }

        // Every constraint is checked against the formula's own site, not against a site stored on
        // the constraint.
        int siteId = formulaData.SiteId;

        // Calculate if material can be used or as to be cleared
        formulaData.MaterialConstraints
            .Select(x => (materialConstraint: x, canBeUsed: UseMaterial(x.MaterialTypedId, mappedDimensionId, siteId, notAvailableMaterials, true, stockDataByMaterialTypedIdAndSiteIdAndDimensionId, contractStockDataByMaterialTypedIdAndSiteIdAndDimensionId, contractsByIngredientId)))
            .ForEach(x => x.materialConstraint.UserAvailable = x.canBeUsed);
    }


    /// <summary>
    /// Resetting to null first means flags from an earlier call never carry over, including when
    /// SetDoNotUseMaterials returns early.
    /// </summary>
    private static void ClearUserAvailable(FormulaData formulaData)
    {
        formulaData.MaterialConstraints.ForEach(x => x.UserAvailable = null);
    }

    /// <summary>
    /// Adds consumption constraints for a formula's main-level ingredients and for fixed-amount
    /// materials the formula does not use, and returns the material data that
    /// CreateConsumptionConstraints collects.
    /// </summary>
    private static List<MultiblendOptimizerGlobalConsumptionMaterialData> CreateConsumptionVariables(
        SolverModel model,
        SolverSubModel subModel,
        int? mappedDimensionId,
        double priceFactor,
        List<MultiblendFormulaIngredientData> formulaIngredientDatas,
        ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> fixedAmountsMaterials,
        Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, NotAvailableMaterial> notAvailableMaterials,
        Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, StockData>? stockDataByMaterialTypedIdAndSiteIdAndDimensionId,
        Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, StockData>? contractStockDataByMaterialTypedIdAndSiteIdAndDimensionId,
        Dictionary<int, List<Contract>>? contractsByIngredientId,
        FormulaProjectContractMaterialConstraintCollection? contractMaterialConstraints,
        FormulaProjectMaterialMarketTransferConstraintCollection? materialMarketTransferConstraints,
        FormulaProjectMaterialStockTransferConstraintCollection? materialStockTransferConstraints)
    {
        // The prefix comes from the mapped dimension and is passed to every
        // CreateConsumptionConstraints call below.
        string dimensionPrefix = DimensionPrefix(mappedDimensionId);
        List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas = new();

        // Consumption of formula ingredients
        var formulaIngredientDatasAsList = formulaIngredientDatas.Where(x => x.MainLevelIngredient).ToList();

        // Only main-level ingredients are grouped, keyed by material and site with a null
        // dimension; for example, two rows of the same ingredient at site 3 form one group and
        // lead to one call; ordering by site makes constraints appear in site order.
        foreach (var groupedIngredients in formulaIngredientDatasAsList.OrderBy(x => x.SiteId).GroupBy(x => new MultiblendOptimizerGlobalUsedMaterial(x.IngredientTypedId, x.SiteId, null)))
        {

            int materialSiteId = groupedIngredients.Key.SiteId;

            // The fixed amount is looked up with the group key, so it is matched by material and
            // site only, without the dimension.
            double fixedAmount = fixedAmountsMaterials.GetValueForKey(groupedIngredients.Key);
            // This key adds the mapped dimension to material and site; despite its name it is used
            // for the stock and contract-stock lookups.
            var notAvailableMaterial = new MultiblendOptimizerDimensionGlobalUsedMaterial(
                groupedIngredients.Key.MaterialTypedId,
                mappedDimensionId,
                materialSiteId);
            // A missing stock entry becomes a StockData whose Use is false, so the stock price
            // passed below is 0.
            StockData stockData = stockDataByMaterialTypedIdAndSiteIdAndDimensionId.GetValueForKey(notAvailableMaterial)
                ?? new StockData(0, 0, false);

            // The contract-stock entry gets the same fallback, so an absent entry also gives a
            // contract-stock price of 0.
            StockData contractStockData = contractStockDataByMaterialTypedIdAndSiteIdAndDimensionId.GetValueForKey(notAvailableMaterial)
                ?? new StockData(0, 0, false);

            // Contracts are found by the ingredient's id alone, so the same contract list applies
            // at every site.
            var contracts = contractsByIngredientId.GetValueForKey(groupedIngredients.Key.MaterialTypedId.Id);
            // A stock price is passed only when that stock entry is marked Use; otherwise 0 is
            // sent in its place.
            CreateConsumptionConstraints(
                model,
                subModel,
                mappedDimensionId,
                dimensionPrefix,
                globalConsumptionMaterialDatas,
                groupedIngredients,
                groupedIngredients.Key.MaterialTypedId,
                materialSiteId,
                notAvailableMaterials,
                fixedAmount,
                priceFactor,
                stockData.Use ? stockData.StockPrice : 0,
                contractStockData.Use ? contractStockData.StockPrice : 0,
                contracts,
                contractMaterialConstraints,
                materialMarketTransferConstraints,
                materialStockTransferConstraints);
        }

        // Used ingredients for recipe results - first level
        HashSet<MultiblendOptimizerGlobalUsedMaterial> usedIngredients = formulaIngredientDatasAsList
            .Select(x => new MultiblendOptimizerGlobalUsedMaterial(x.IngredientTypedId, x.MainFormulaSiteId, null)).Union(
                formulaIngredientDatas
                    .Where(x => !x.MainLevelIngredient)
                    .Select(x => new MultiblendOptimizerGlobalUsedMaterial(x.FirstLevelFormulaTypedId, x.MainFormulaSiteId, null)))
            .ToHashSet();

        // Consumption for fixed amount ingredients
        fixedAmountsMaterials
            .Where(x => x.Key.SiteId != -1 && !usedIngredients.Contains(x.Key))
            .OrderBy(x => (x.Key.SiteId, x.Key.MaterialTypedId.DomainTypeName, x.Key.MaterialTypedId.Id))
            .ForEach(x =>
            {
                // This covers fixed-amount materials with a site other than -1 that the formula
                // does not use; main-level ingredients count as used at the main formula's site,
                // and deeper ingredients count through their first-level formula. Sorting by site,
                // type name and id keeps the order stable. There are no ingredient rows, both
                // stock prices are 0, and only market-transfer constraints are passed.
                CreateConsumptionConstraints(
                    model,
                    subModel,
                    mappedDimensionId,
                    dimensionPrefix,
                    globalConsumptionMaterialDatas,
                    new List<MultiblendFormulaIngredientData>(),
                    x.Key.MaterialTypedId,
                    x.Key.SiteId,
                    notAvailableMaterials,
                    x.Value,
                    priceFactor,
                    0,
                    0,
                    null,
                    null,
                    materialMarketTransferConstraints,
                    null);
            });

        // The list holds whatever CreateConsumptionConstraints added across both loops, in the
        // order those calls were made.
        return globalConsumptionMaterialDatas;
    }

}
