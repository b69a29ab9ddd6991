/*
 * Builds and prices parts of a multiblend linear model. Global external "Sum" constraints are
 * turned into bounded solver constraints over per-material consumption variables, and each one is
 * registered back into the shared consumption list as an "absolute" entry. The solver helpers tie
 * an explicit Objective variable to the objective expression, solve with default options and log
 * the model. After a solve, each formula's price is rebuilt from its non-zero solution columns,
 * material prices, margins and extra costs, and passed to a caller-supplied setter.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Solver;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Optimization.Solvers;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class MultiblendOptimizer
{
    #region CALCULATIONS

    #region GLOBAL DIMENSION CONSTRAINT METHODS

    /// <summary>
    /// Adds one solver constraint per readable external Sum constraint for the given mapped
    /// dimension and filtered sites. It mutates globalConsumptionMaterialDatas by appending an
    /// ExternalConstraintSumAbsolute entry per constraint, so later callers can reference these
    /// sums by the external constraint's typed id.
    /// </summary>
    private async Task CreateGlobalExternalMaterialSumConstraints(SolverModel model,
        SolverSubModel subModel,
        int dimensionId,
        int? mappedDimensionId,
        FormulaProjectConsolidatedMaterialConstraintCollection consolidatedMaterialConstraints,
        FormulaProjectExternalMaterialConstraintCollection externalMaterialConstraints,
        List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas,
        List<MultiblendFormulaIngredientData> formulaIngredientDatas,
        Func<int, bool> siteFilter,
        Func<int, int> site,
        Func<ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>> getFixedConsolidatedAmountsMaterials,
        IDictionary<int, ExternalConstraint> externalConstraintsById,
        bool subOptimal,
        Optimizer optimizer,
        double maxCost,
        List<SolverVariable>? relaxVariables,
        Dictionary<SolverVariable, SolverConstraint>? globalConstraintsAsConstraint)
    {
        var dimensionPrefix = DimensionPrefix(mappedDimensionId);

        // Only constraints with a min/max restriction count; a constraint with no bounds produces
        // nothing here.
        var sums = externalMaterialConstraints.Where(x =>
            siteFilter(x.SiteId) && x.DimensionId == mappedDimensionId &&
            _hasMinMaxLowerUpperLimit.HasRestriction(x, true)).ToList();
        // One unreadable constraint aborts the whole dimension: the error token is set on the
        // sub-model and no sum constraints are created, not even the readable ones.
        if (sums.Any(x => !x.ExternalConstraint.HasReadPermission))
        {
            subModel.Error =
                new TokenWithParameters(BestmixToken.ErrMsg_OptimizeExternalConstraintsInsufficientPermissions);
            return;
        }

        // Pairs each filtered constraint with its full definition, looked up by id, and keeps only
        // Sum subtypes. The bounds come from the filtered item, and the numerator terms come from
        // the definition.
        var relevantConstraints = sums.Select(x => (ExternalConstraint: x, ExternalConstraintOriginal: externalConstraintsById[x.Id])).Where(x => x.ExternalConstraintOriginal.DomainSubTypeName == BestmixExternalMaterialConstraintType.Sum.Name).ToList();

        foreach (var externalIngredientSumConstraint in relevantConstraints)
        {
            // Terms with a zero factor would add nothing to the sum, so they are dropped before
            // any consolidated constraints are created or joined.
            var numeratorConstraints = externalIngredientSumConstraint.ExternalConstraintOriginal.Constraints
                .NumeratorConstraints
                .Where(x => x.Factor != 0).ToList();
            var siteId = externalIngredientSumConstraint.ExternalConstraint.SiteId;

            foreach (var constraint in numeratorConstraints)
            {
                // The callback runs only for a consolidated constraint with neither bound. That
                // constraint is given Minimum 0 for the duration of the call, and its previous
                // Minimum (null) is put back afterwards, so the constraint is left unbounded as it
                // was.
                FormulaProjectConsolidatedMaterialConstraint? fpcmc = null;
                double? minimum = null;
                await CreateGlobalConsolidatedMaterialConstraintIfNeeded(subModel, consolidatedMaterialConstraints,
                    globalConsumptionMaterialDatas, constraint.MaterialTypedId, siteId, dimensionId, mappedDimensionId,
                    exitIfNullConstraint: false, subOptimal, optimizer, maxCost, relaxVariables,
                    globalConstraintsAsConstraint, x =>
                    {
                        if (!x.Minimum.HasValue && !x.Maximum.HasValue)
                        {
                            minimum = x.Minimum;
                            fpcmc = x;
                            fpcmc.Minimum = 0;
                        }
                    }, formulaIngredientDatas, getFixedConsolidatedAmountsMaterials);
                // fpcmc stays null when the callback never ran or found a bounded constraint, and
                // then nothing is restored.
                if (fpcmc != null)
                {
                    fpcmc.Minimum = minimum;
                }
            }

            // Each numerator term is matched to the consumption variable of the same material,
            // mapped dimension and site(siteId) of type ExternalConstraintSum, carrying the term's
            // factor. A term with no match adds nothing to the sum. The join is deferred and only
            // runs in the ToList inside the CreateConstraint call, before the new entry below is
            // added.
            var consumption = numeratorConstraints.Join(globalConsumptionMaterialDatas,
                x => (x.MaterialTypedId, mappedDimensionId, site(siteId), MultiblendOptimizerGlobalConsumptionMaterialDataType.ExternalConstraintSum),
                x => (x.MaterialTypedId, x.MappedToDimensionId, x.SiteId, x.MultiblendOptimizerGlobalConsumptionMaterialDataType),
                (extraConstraintValue, multiblendOptimizerGlobalConsumptionMaterialData) => (extraConstraintValue.Factor, multiblendOptimizerGlobalConsumptionMaterialData));
            // For example, id 42 with siteId -1 yields "ExternalSumAbsolute_42_" + prefix +
            // "Global", and siteId 7 yields "..._Site_7".
            var name =
                $"ExternalSumAbsolute_{externalIngredientSumConstraint.ExternalConstraintOriginal.Id}_{dimensionPrefix}{(siteId == -1 ? "Global" : $"Site_{siteId}")}";
            // The single total variable carries the constraint's Minimum and Maximum as its
            // bounds, and the factor-weighted consumption variables make up its sum. Only the
            // first variable returned is kept.
            SolverVariable solverVariable = CreateConstraint(
                    model,
                    subModel,
                    name,
                    new List<CreateConstraintTotalVariable>
                    {
                        new(name, externalIngredientSumConstraint.ExternalConstraint.Minimum,
                            externalIngredientSumConstraint.ExternalConstraint.Maximum, 0)
                    },
                    consumption.Select(x => new CreateConstraintVariable(x.multiblendOptimizerGlobalConsumptionMaterialData.SolverVariable,
                        x.Factor)).ToList(), 0, subOptimal, optimizer, maxCost, relaxVariables,
                    globalConstraintsAsConstraint)
                .First();
            // The entry stores the unmapped siteId, whereas the join above matched on
            // site(siteId).
            globalConsumptionMaterialDatas.Add(new MultiblendOptimizerGlobalConsumptionMaterialData(
                NorrorelTypedId.Create(BestmixDomainType.ExternalConstraint, externalIngredientSumConstraint.ExternalConstraintOriginal.Id),
                mappedDimensionId, siteId, MultiblendOptimizerGlobalConsumptionMaterialDataType.ExternalConstraintSumAbsolute,
                solverVariable));
        }
    }

    #endregion

    #region SOLVER

    /// <summary>
    /// Adds a free "Objective" variable and the constraint 0 &lt;= Objective expression - variable
    /// &lt;= 0, which forces the variable to equal the model's objective value.
    /// </summary>
    private static void CreateObjectiveConstraint(SolverModel model, ISolverMatrix solverMatrix)
    {
        var name = "Objective";
        var objective = new SolverVariable(name);
        solverMatrix.AddVariable(objective);
        solverMatrix.AddConstraint(name, 0 <= model.Objective - objective <= 0);
    }

    /// <summary>
    /// The solution values are loaded only when the status is Optimal and the caller asks for them.
    /// Otherwise the status is returned without loaded values.
    /// </summary>
    private static SolverSolution SolveModel(ISolver solver, bool loadSolution)
    {
        var solution = solver.Solve(new SolverOptions
        {
        });
        if (solution.Status == SolverStatus.Optimal && loadSolution)
        {
            solution.LoadSolution();
        }

        return solution;
    }

    /// <summary>
    /// Writes the current model through the solver's own logging, in both MPS and LP form.
    /// </summary>
    private static void LogModel(SolverModel model)
    {
        model.Solver.LogMPS();
        model.Solver.Loglp();
    }

    /// <summary>
    /// Prices every formula against one solution, scaling priceFactor by each formula's Forecast.
    /// The per-formula sourcePrice result is discarded here.
    /// </summary>
    private static void PricesSubModels(SolverModel model,
        int? mappedDimensionId,
        List<MultiblendFormula> formulas,
        SolverSolution solverSolution,
        Dictionary<MultiblendOptimizerGlobalUsedMaterial, AveragePriceData>? averagePrices,
        ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>>
            pricesCacheBySiteAndPriceListId,
        int? ingredientPricelistId,
        double priceFactor,
        CostsHelper costsHelper,
        RecipeMultiblendMaterialPricesHelper recipeMultiblendMaterialPricesHelper,
        bool inParallel,
        Action<MultiblendFormula, double?> setPrice)
    {
        if (inParallel)
        {
            // In parallel mode setPrice is called from several threads at once, so it must
            // tolerate concurrent calls. The price caches passed along are concurrent
            // dictionaries.
            Parallel.ForEach(formulas, new ParallelOptions(), mainFormula =>
            {
                PricesSubModel(model, true, solverSolution, mappedDimensionId, averagePrices,
                    pricesCacheBySiteAndPriceListId, ingredientPricelistId,
                    mainFormula.Forecast * priceFactor, costsHelper, recipeMultiblendMaterialPricesHelper,
                    mainFormula, setPrice);
            });
        }
        else
        {
            foreach (var mainFormula in formulas)
            {
                PricesSubModel(model, true, solverSolution, mappedDimensionId, averagePrices,
                    pricesCacheBySiteAndPriceListId, ingredientPricelistId,
                    mainFormula.Forecast * priceFactor, costsHelper, recipeMultiblendMaterialPricesHelper,
                    mainFormula, setPrice);
            }
        }
    }

    /// <summary>
    /// Sums price × amount over the main formula's non-slack solution columns and adds the
    /// formula's own VisualMargin. It passes that total to setPrice and returns only the margin and
    /// extra-cost part, scaled by priceFactor.
    /// </summary>
    private static double PricesSubModel(SolverModel model,
        bool useSolution,
        SolverSolution solverSolution,
        int? mappedDimensionId,
        Dictionary<MultiblendOptimizerGlobalUsedMaterial, AveragePriceData>? averagePrices,
        ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>>
            pricesCacheBySiteAndPriceListId,
        int? ingredientPricelistId,
        double priceFactor,
        CostsHelper costsHelper,
        RecipeMultiblendMaterialPricesHelper recipeMultiblendMaterialPricesHelper,
        MultiblendFormula mainFormula,
        Action<MultiblendFormula, double?> setPrice)
    {
        double? rawPrice;
        var sourcePrice = 0d;
        // With no usable solution rawPrice stays null. Adding the margin later keeps it null, so
        // setPrice receives null rather than 0.
        if (!useSolution || solverSolution.Status == SolverStatus.Infeasible)
        {
            rawPrice = null;
        }
        else
        {
            rawPrice = 0;
            var mainFormulaId = mainFormula.FormulaProjectFormula.FormulaTypedId;
            ConcurrentDictionary<NorrorelTypedId, PriceData>? priceCache = null;
            // These fields cache per-entity and per-site state between consecutive columns. They
            // are recomputed only when the entity or site changes, so results depend on columns of
            // one entity sharing the same settings.
            NorrorelTypedId? lastEntityTypedId = null;
            var lastSiteId = -1;
            var siteId = lastSiteId;
            double? intermediatePrice = null;
            double? intermediateMargin = null;
            var evaporation = 1d;
            foreach (var column in model.ColumnsForMainEntity(mappedDimensionId, mainFormulaId)
                         .Where(x => !x.IsSlack))
            {
                var amount = solverSolution.VariableValue(column.SolverVariable);
                // Columns at zero contribute nothing and also do not trigger the entity-change
                // recomputation below.
                if (amount != 0)
                {
                    if (column.EntityTypedId != lastEntityTypedId)
                    {
                        // Main-formula columns use the formula's own site with no evaporation,
                        // intermediate price or intermediate margin.
                        if (column.EntityTypedId.Equals(mainFormulaId))
                        {
                            evaporation = 1;
                            siteId = mainFormula.FormulaData.SiteId;
                            intermediatePrice = null;
                            intermediateMargin = null;
                        }
                        else
                        {
                            var selfOrInclude = mainFormula.FormulaData.GetSelfOrInclude(column.EntityTypedId);
                            // The evaporation factor applies only if the include has evaporation
                            // and is fixed, in state Product, Manual or Fixed, or allows manual
                            // analysis. Otherwise amounts are taken 1:1.
                            if (selfOrInclude.HasEvaporationTill && (selfOrInclude.HasFixedComposition ||
                                                                     selfOrInclude.CompositionStateIncName ==
                                                                     BestmixFormulaCompositionState.Product.Name ||
                                                                     selfOrInclude.CompositionStateIncName ==
                                                                     BestmixFormulaCompositionState.Manual.Name ||
                                                                     selfOrInclude.CompositionStateIncName ==
                                                                     BestmixFormulaCompositionState.Fixed.Name ||
                                                                     selfOrInclude.AllowManualAnalysis))
                            {
                                evaporation = selfOrInclude.EvaporationFactor;
                            }
                            else
                            {
                                evaporation = 1;
                            }

                            siteId = selfOrInclude.SiteId;
                            intermediatePrice = null;
                            // Walks the column's entity tree and takes the price of the first
                            // include, other than the main formula, that is a product with a price
                            // override or price. The override wins over the price.
                            foreach (var entityTypedId in column.EntityIdTree.Select(x => x.Item2))
                            {
                                if (!entityTypedId.Equals(mainFormulaId) && entityTypedId.IsInclude())
                                {
                                    var includedFormula = mainFormula.FormulaData.GetSelfOrInclude(entityTypedId);
                                    if (includedFormula.IsProduct)
                                    {
                                        intermediatePrice = includedFormula.VisualOverlayPriceOverride ??
                                                            includedFormula.VisualOverlayPrice;
                                        if (intermediatePrice != null)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }

                            // An include margin is only used when no intermediate product price
                            // was found, so a priced intermediate is never charged a margin on
                            // top.
                            intermediateMargin = intermediatePrice != null ? null : selfOrInclude.VisualMargin;
                        }

                        lastEntityTypedId = column.EntityTypedId;
                    }

                    // For example, an amount of 10 with an evaporation factor of 0.9 is priced as
                    // 9.
                    amount *= evaporation;
                    double? price;

                    if (intermediatePrice != null)
                    {
                        price = intermediatePrice;
                    }
                    else if (averagePrices != null && column.EntityTypedId.Equals(mainFormulaId))
                    {
                        // Average prices apply only to the main formula's own columns and are
                        // looked up by material and the formula's site.
                        price = averagePrices
                            .GetValueForKey(new MultiblendOptimizerGlobalUsedMaterial(
                                column.MaterialConstraint.MaterialTypedId,
                                mainFormula.FormulaData.SiteId, null))?.VisualPrice;
                    }
                    else
                    {
                        if (siteId != lastSiteId)
                        {
                            // The price list cache is fetched again only when the site changes. A
                            // missing site or price list gives an empty cache, and a null price
                            // list id is looked up as 0.
                            priceCache =
                                pricesCacheBySiteAndPriceListId.GetValueForKey(siteId)
                                    ?.GetValueForKey(ingredientPricelistId.GetValueOrDefault()) ??
                                new ConcurrentDictionary<NorrorelTypedId, PriceData>();
                            lastSiteId = siteId;
                        }

                        price = recipeMultiblendMaterialPricesHelper.GetMaterialPrice(
                            ingredientPricelistId, column.MaterialConstraint.MaterialTypedId,
                            priceCache);
                    }

                    // ExtraCosts are divided by priceFactor to put them on the same scale as
                    // prices. For example, price 2, margin 0.5, ExtraCosts 10, priceFactor 100 and
                    // amount 3 give (2 + 0.5 + 0.1) × 3 = 7.8. A missing price counts as 0.
                    var sourcePriceExtra = ((price ?? 0) + (intermediateMargin ?? 0) + column.ExtraCosts / priceFactor) * amount;
                    rawPrice += sourcePriceExtra;
                    // With the same numbers, sourcePrice grows by (0.5 × 100 + 10) × 3 = 180.
                    // Material prices are excluded from this figure.
                    sourcePrice += ((intermediateMargin ?? 0) * priceFactor + column.ExtraCosts) * amount;
                }
            }
        }
        // The formula's own margin is added once per formula, not per amount.
        rawPrice += mainFormula.FormulaData.VisualMargin ?? 0;
        setPrice(mainFormula, rawPrice);

        // The returned value stays 0 when the solution was not used or is infeasible.
        return sourcePrice;
    }

    #endregion

    #endregion
}
