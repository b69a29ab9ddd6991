/*
 * Prices fixed products and included recipes into a nested cache keyed by site, price list and
 * material typed id, and reads the results of a solved multiblend model back into formulas and the
 * optimization result. GetSolution drives the result path. It calls SolutionSubModels for recipe
 * sub-models and evaporation corrections, then GlobalSolution, then, when recipes are updated,
 * average prices and per-formula prices, then local sensitivity and an overlay correction.
 * GetSolutionPrice sets MultiblendPrice outright, so the overlay correction that GetSolution adds
 * survives only if GetSolutionPrice ran first.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Bestmix.Business.Solver;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Optimization.Solvers;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class MultiblendOptimizer
{
    /// <summary>
    /// Runs in two stages. First it computes a price in parallel for each product constraint, and
    /// for each recipe constraint whose recipe appears in a single-blend formula, skipping
    /// constraints with site -1. Then it writes each collected price into the price cache on one
    /// thread.
    /// </summary>
    private static void CalculateFirstLevelIncludedFixedFormulaPrices<T>(
        double pricefactor,
        List<MultiblendFormula> singleblendFormulas,
        BlobValueCollection<T> materialConstraints,
        ConcurrentDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
        ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>> 
            pricesCacheBySiteAndPriceListId,
        int? ingredientPricelistId,
        int customerId,
        CostsHelper costsHelper
    )
        where T :
        BlobValue,
        IHasMaterialTypedId,
        //INOTE: Itt IHasSiteId miatt van szükség
        IHasSite,
        new()
    {
        // Gathers the recipe typed ids that single-blend formulas use as ingredients; the set
        // removes duplicates and gives fast lookups for the recipe filter below.
        var includedRecipeTypedIds = singleblendFormulas
                .SelectMany(
                    x => x.FormulaData.MaterialConstraints
                        .Where(a => a.IsRecipe)
                        .Select(c => c.MaterialTypedId))
                .ToHashSet();

        // Pairs a site with a formula, so one formula can hold one price per site; TryAdd keeps
        // the first value stored for a repeated pair.
        var formulaPrices = new ConcurrentDictionary<(int siteId, FormulaData formula), double>();

        //INOTE: Mivel nem minden fixed anyaghoz tartozik minden recepthez ingredienslist,
        //ezert kell kulon szamolni a recepteknek
        Parallel.ForEach(
            materialConstraints.Where(
                x =>
                    x.SiteId != -1 &&
                    (x.MaterialTypedId.IsProduct() ||
                     x.MaterialTypedId.IsRecipe() &&
                     includedRecipeTypedIds.Contains(x.MaterialTypedId))),
            materialConstraint =>
            {
                // The indexer throws if the constraint's typed id is not in formulasByTypedId, so
                // every product or included recipe that passes the filter must have formula data.
                var formula = formulasByTypedId[materialConstraint.MaterialTypedId];

                // The constraint's site is not an argument here, so a formula gets the same
                // computed price whichever site its constraint carries.
                var formulaPriceForecastWithEvaporation =
                    RecipeMultiblendDataHelper.CalculatePricesFromFormulaComposition(
                        pricefactor,
                        1d,
                        false,
                        formula,
                        formulasByTypedId,
                        pricesCacheBySiteAndPriceListId,
                        ingredientPricelistId,
                        costsHelper);

                // TryAdd on the concurrent dictionary lets parallel iterations add entries without
                // a lock.
                formulaPrices.TryAdd((materialConstraint.SiteId, formula), formulaPriceForecastWithEvaporation);

                // Also stores the price under the formula's own site, so both the constraint's
                // site and the formula's site end up with a cache entry.
                if (materialConstraint.SiteId != formula.SiteId)
                {
                    formulaPrices.TryAdd((formula.SiteId, formula), formulaPriceForecastWithEvaporation);
                }
            });

        // Runs after Parallel.ForEach has returned, so every cache update below happens on one
        // thread.
        foreach (var formulaPrice in formulaPrices)
        {
            var siteId = formulaPrice.Key.siteId;
            var formula = formulaPrice.Key.formula;
            var formulaTypedId = formula.GetTypedId();

            // A formula with a non-null VisualOverlayPrice is passed as an overlay, which
            // attributes the cached price to the customer or the site.
            UpdateFormulaPriceBasedOnMBPriceList(
                pricesCacheBySiteAndPriceListId,
                ingredientPricelistId,
                siteId,
                customerId,
                formulaPrice.Value,
                formulaTypedId,
                formula.VisualOverlayPrice != null);
        }
    }

    /// <summary>
    /// Finds or creates the site level and then the price-list level of the cache, then the
    /// PriceData for the formula, and sets its visual price. ingredientPricelistId must have a
    /// value, because reading .Value on a null throws.
    /// </summary>
    private static void UpdateFormulaPriceBasedOnMBPriceList(
        ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>>
            pricesCacheBySiteAndPriceListId,
        int? ingredientPricelistId,
        int siteId,
        int customerId,
        double formulaPrice,
        NorrorelTypedId formulaTypedId,
        bool isOverlayPrice)
    {

        // A missing site gets a new empty dictionary, which is registered in the cache so later
        // calls for that site reuse it.
        var pricesByPriceListId = pricesCacheBySiteAndPriceListId.GetValueForKey(siteId);

        if (pricesByPriceListId == null)
        {
            pricesByPriceListId = [];
            pricesCacheBySiteAndPriceListId.TryAdd(siteId, pricesByPriceListId);
        }

        //INOTE: Graden vannak *Includes. Azert van, hogy ne zavarjak egymast. Ez a cache viszont egy 
        //masik, ami a FormulaProjectMaterial constraint konyveinel hasznalatos
        var pricesByMaterialTypedId = pricesByPriceListId.GetValueForKey(ingredientPricelistId!.Value);

        if (pricesByMaterialTypedId == null)
        {
            pricesByMaterialTypedId = [];
            pricesByPriceListId.TryAdd(ingredientPricelistId ?? 0, pricesByMaterialTypedId);
        }

        // An existing PriceData is kept and only its visual price is replaced, so its other fields
        // stay as they were.
        var priceData = pricesByMaterialTypedId.GetOrAdd(formulaTypedId, _ => new());
        priceData.VisualPrice = formulaPrice;

        // A positive customer id takes precedence. For an overlay with customerId 7, the customer
        // id is set; with customerId 0, the site id is set instead. A price that is not an overlay
        // changes neither field.
        if (isOverlayPrice && customerId > 0)
        {
            priceData.IngredientPriceCustomerId = customerId;
        }
        else if (isOverlayPrice)
        {
            priceData.IngredientPriceSiteId = siteId;
        }
    }

    /// <summary>
    /// Does nothing for an Undefined status. Otherwise it starts from the objective value and
    /// subtracts maxCost times the value of each relaxation variable in use. For example, objective
    /// 1200, maxCost 1000 and one relaxation at 0.05 give 1150, and the result is flagged
    /// suboptimal.
    /// </summary>
    private void GetSolutionPrice(
        SolverSolution solverSolution,
        double maxCost,
        List<SolverVariable> relaxVariables,
        RecipeMultiblendOptimizationResult result)
    {
        if (solverSolution.Status != SolverStatus.Undefined)
        {
            result.MultiblendObjectiveValue = solverSolution.ObjectiveValue();
            foreach (var variable in relaxVariables)
            {
                var variableValue = solverSolution.VariableValue(variable);
                // Values at or below the tolerance count as zero, so tiny solver residues neither
                // lower the price nor flag the result suboptimal.
                if (variableValue > _minimumForecastTol)
                {
                    result.MultiblendObjectiveValue = result.MultiblendObjectiveValue - maxCost * variableValue;
                    // Any one active relaxation variable sets the suboptimal message; more of them
                    // only lower the price further.
                    result.GlobalResult = new TokenWithParameters(
                        BestmixToken.ErrMsg_OptimizeSubOptimal);
                }
            }

            result.MultiblendPrice = result.MultiblendObjectiveValue;
        }
    }

    /// <summary>
    /// Reads the solved model in a fixed order: recipe sub-models, global constraints, prices when
    /// updateRecipes is set, local sensitivity, then the overlay correction. Prices come after the
    /// sub-model and global reads, and the overlay is added last on top of the price already in the
    /// result.
    /// </summary>
    private async Task GetSolution(
        StopWatchTimer sw,
        SolverModel model,
        Optimizer optimizer,
        SolverSolution solverSolution,
        FormulaProjectConsolidatedMaterialConstraintCollection consolidatedMaterialConstraints,
        FormulaProjectExternalMaterialConstraintCollection externalMaterialConstraints,
        List<SolverVariable> relaxVariables,
        Dictionary<SolverVariable, SolverConstraint> globalConstraintsAsConstraint,
        double priceFactor,
        CostsHelper costsHelper,
        RecipeMultiblendMaterialPricesHelper recipeMultiblendMaterialPricesHelper,
        bool inParallel,
        List<MultiblendFormula> optimizeFormulas,
        List<MultiblendFormula> multiblendFormulas,
        List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas,
        int? mappedDimensionId,
        RecipeMultiblendDimensionData dimensionData,
        bool subOptimal,
        bool calculateSensitivity,
        bool calculateLocalSensitivity,
        bool updateRecipes,
        RecipeMultiblendOptimizationResult result)
    {
        //INOTE: Recipe formulak solution subModeljei
        var formulaErrors = await
            SolutionSubModels(
                sw,
                optimizer,
                model,
                mappedDimensionId,
                multiblendFormulas,
                dimensionData,
                solverSolution,
                inParallel,
                subOptimal,
                calculateSensitivity,
                updateRecipes);

        // Errors the sub-models report are appended to the result, not returned separately.
        result.FormulaErrors.AddRange(formulaErrors);

        // Fetches the constraint groups for the mapped dimension once, so the global read and the
        // average-price step work on the same collections.
        var constraints = GetConstraints(mappedDimensionId, false);
        var materialMarketConstraints = constraints.MaterialMarketConsumptionConstraints;
        var materialGlobalConstraints = constraints.MaterialConsumptionConstraints;
        var materialStockImportConstraints = constraints.MaterialStockConstraints;
        var materialStockExportConstraints = constraints.MaterialContractStockConstraints;
        var materialContractConstraints = constraints.ContractMaterialConsumptionConstraints;

        //INOTE: Global best constraints + material transzfer constrainok van, ketteot 1-be van megoldva
        sw.IntermediateResult("MultiblendOptimizer.Result retrieving global solution");
        // Reads the global consumption, market, stock and contract constraints together with the
        // consolidated and external constraints, applying the dimension's fixed amounts and fixed
        // objective bounds.
        GlobalSolution(
            optimizer,
            model,
            mappedDimensionId,
            materialGlobalConstraints,
            materialMarketConstraints,
            materialStockImportConstraints,
            materialStockExportConstraints,
            materialContractConstraints,
            consolidatedMaterialConstraints,
            externalMaterialConstraints,
            globalConsumptionMaterialDatas,
            dimensionData.RecipeMultiblendDimensionOptimizationData.FormulaIngredientDatasIncludes,
            globalConstraintsAsConstraint,
            solverSolution,
            true,
            calculateSensitivity,
            dimensionData.RecipeMultiblendDimensionOptimizationData.FixedAmountsMaterials,
            dimensionData.RecipeMultiblendDimensionOptimizationData.FixedConsolidatedAmountsMaterials,
            dimensionData.RecipeMultiblendDimensionOptimizationData.FixedObjectiveLowerValues,
            dimensionData.RecipeMultiblendDimensionOptimizationData.FixedObjectiveUpperValues);
        sw.IntermediateResult("MultiblendOptimizer.Result retrieving global solution done");

        //INOTE: Value-k kiszedese
        if (updateRecipes)
        {
            // Average prices are only needed to price formulas, so this whole block is skipped
            // when recipes are not updated.
            var averagePricesData = CalculateAveragePrices(
                mappedDimensionId,
                materialMarketConstraints,
                materialStockImportConstraints,
                materialStockExportConstraints,
                materialContractConstraints,
                _recipeMultiblend.MaterialMarketTransferConstraints,
                _recipeMultiblend.MaterialStockTransferConstraints,
                dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId,
                _sharedState.GlobalFormulaRelatedData.MultiblendContractsById,
                recipeMultiblendMaterialPricesHelper,
                dimensionData.IngredientPricelistId,
                dimensionData.StockPricelistId,
                dimensionData.ContractStockPricelistId,
                dimensionData.RecipeMultiblendDimensionOptimizationData.FixedAmountsMaterials);

            //INOTE: Formulak optimalizacios eredmenyeinek tarolasa
            sw.IntermediateResult("MultiblendOptimizer.Result retrieving prices");
            // Prices each formula from the solution and the averages; the callback below stores
            // the outcome on the formula.
            PricesSubModels(
                model,
                mappedDimensionId,
                multiblendFormulas,
                solverSolution,
                averagePricesData,
                dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId,
                dimensionData.IngredientPricelistId,
                priceFactor,
                costsHelper,
                recipeMultiblendMaterialPricesHelper,
                inParallel,
                (multiblendFormula, price) =>
                {
                    multiblendFormula.FormulaData.VisualMultiblendPrice = price;
                    // The visual price is stored unscaled and the multiblend price is scaled: a
                    // price of 250 with priceFactor 1.2 stores 250 and 300.
                    multiblendFormula.FormulaData.MultiblendPrice = price * priceFactor;
                    // Any status other than Optimal, including a suboptimal one, is named
                    // Infeasible on the formula.
                    multiblendFormula.FormulaProjectFormula.OptimizationStatusName =
                        solverSolution.Status == SolverStatus.Optimal
                            ? BestmixFormulaOptimizationStatus.Optimal.Name
                            : BestmixFormulaOptimizationStatus.Infeasible.Name;
                });
            sw.IntermediateResult("MultiblendOptimizer.Result retrieving prices done");
        }

        // Local sensitivity needs a defined solution, the calculateLocalSensitivity flag and
        // updated recipes, since it works on the recipe values written above.
        if (solverSolution.Status != SolverStatus.Undefined &&
            calculateLocalSensitivity &&
            updateRecipes)
        {
            await CalculateLocalSensitivityVisualValues(dimensionData, optimizeFormulas);
        }

        if (solverSolution.Status != SolverStatus.Undefined)
        {
            // Adds the optimizer's overlay correction to whatever MultiblendPrice already holds.
            result.MultiblendPrice = result.MultiblendPrice +
                 optimizer.GetOverlayCorrection(
                    mappedDimensionId,
                    dimensionData.IngredientPricelistId,
                    model,
                    solverSolution,
                    dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId);
        }
    }

    /// <summary>
    /// Reads the solved recipe sub-models and then corrects ForecastWithEvaporation on included
    /// ingredients below the main level that have an evaporation limit. Errors go into the returned
    /// queue.
    /// </summary>
    private async Task<ConcurrentQueue<FormulaMessageRow>> SolutionSubModels(
        StopWatchTimer sw,
        Optimizer optimizer,
        SolverModel model,
        int? mappedDimensionId,
        List<MultiblendFormula> multiblendFormulas,
        RecipeMultiblendDimensionData dimensionData,
        SolverSolution solverSolution,
        bool inParallel,
        bool subOptimal,
        bool calculateSensitivity,
        bool updateRecipes)
    {
        ConcurrentQueue<FormulaMessageRow> formulaErrors = [];
        // Only non-main-level includes with an evaporation limit need the later correction, so
        // they are picked out once and reused for both the formula selection and the correction.
        var formulaIngredientDatasIncludesWithEvaporationTill = dimensionData
            .RecipeMultiblendDimensionOptimizationData
            .FormulaIngredientDatasIncludes
            .Where(x => !x.MainLevelIngredient && x.HasEvaporationTill)
            .ToList();

        var formulas = dimensionData.Formulas;

        // Without recipe updates, only the main formulas that contain such includes are read,
        // because the correction below still needs their solutions.
        if (!updateRecipes)
        {
            // Grouping by main formula yields distinct keys, which the dictionary constructor
            // requires; the indexer throws if a main formula is missing from the dimension's
            // formulas.
            formulas = new ConcurrentDictionary<NorrorelTypedId, FormulaData>(
                formulaIngredientDatasIncludesWithEvaporationTill
                    .GroupBy(x => x.MainFormulaTypedId)
                    .Select(
                        x =>
                            new KeyValuePair<NorrorelTypedId, FormulaData>(
                                x.Key,
                                dimensionData.Formulas[x.Key]
                            )
                    )
            );
        }
        // With no formulas, neither the sub-model read nor the correction runs, and the returned
        // queue is empty.
        if (formulas.Any())
        {
            sw.IntermediateResult("MultiblendOptimizer.Result retrieving solution sub models");
            await SolutionSubModels(
                optimizer,
                model,
                mappedDimensionId,
                multiblendFormulas,
                dimensionData.DimensionFormulaRelatedData,
                formulas,
                solverSolution,
                inParallel,
                _sharedState.ExternalConstraintsById,
                dimensionData.RecipeMultiblendDimensionOptimizationData.OptimizableRecipesThatOccurMultipleTimes,
                true,
                subOptimal,
                calculateSensitivity,
                dimensionData.RecipeMultiblendDimensionOptimizationData.FixedAmountsMaterials,
                formulaErrors);
            sw.IntermediateResult("MultiblendOptimizer.Result retrieving solution sub models done");

            //INOTE: Evaporating value korrekciok
            formulaIngredientDatasIncludesWithEvaporationTill
                .GroupBy(x => x.FormulaTypedId)
                .ForEach(
                    x =>
                    {
                        // Each group holds the includes of one formula; that formula's evaporation
                        // factor gives the first division.
                        var formula = dimensionData.Formulas[x.Key];
                        // Read once per group, so reassigning formula in the inner loop does not
                        // change the first division for later items in the group.
                        var evaporationFactor = formula.EvaporationFactor;
                        x
                              .ForEach(
                                  y =>
                                  {
                                      // Forecast 90 with an own factor of 0.9 gives 100. An
                                      // enclosing formula in the tree with factor 0.8 then makes
                                      // it 125.
                                      y.ForecastWithEvaporation = y.Forecast / evaporationFactor;
                                      // Entries naming the group's own formula are skipped so its
                                      // factor is not applied twice; every other formula in the
                                      // tree divides the value once.
                                      y.EntityIdTree
                                          .Where(z => z.Item2 != x.Key)
                                          .ForEach(
                                              z =>
                                              {
                                                  formula = dimensionData.Formulas[z.Item2];
                                                  y.ForecastWithEvaporation /=
                                                      formula.EvaporationFactor;
                                              });
                                  });
                    }); //foreach
        }

        // Returns the queue filled by the overload.
        return formulaErrors;
    }
} //class
