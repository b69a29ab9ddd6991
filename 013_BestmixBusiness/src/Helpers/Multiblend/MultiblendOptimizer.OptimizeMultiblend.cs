/*
 * Runs one complete multiblend optimization and returns its result object, in which errors are
 * recorded rather than thrown. It first reads the solver options and builds one shared solver
 * model and optimizer. It then prepares every dimension from last to first: formulas, fixed and
 * singleblend results, transfer, stock and contract constraints, and per-formula sub models. Next,
 * in forward order, it adds consumption variables and the global objective, optionally solves once
 * without global constraints to price formulas, then adds the consumption, dimension and bin
 * constraints in one global sub model and solves. Finally each dimension reads its solution back,
 * and the project status and shared state are updated; every stage after an error checks
 * result.GlobalResult and FormulaErrors and skips model building.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Business.Solver;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Exceptions;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Trackers;
using Bestmix.Domain.Trackers.Multiblend;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Optimization.Solvers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Business.Helpers.Multiblend;

// ReSharper disable BitwiseOperatorOnEnumWithoutFlags
public partial class MultiblendOptimizer
{
    /// <summary>
    /// The three ignore/subOptimal flags overwrite instance fields, and this method never restores
    /// them, so they also hold for later calls. The nullable sensitivity flags fall back to the
    /// recipe setting or to CalculateSensitivity(), and the remaining options pass straight through
    /// to the solving and solution steps.
    /// </summary>
    public async Task<RecipeMultiblendOptimizationResult> OptimizeMultiblend(
        SolverKind solverKindSingleblend,
        SolverKind solverKindMultiblend,
        bool inParallel,
        bool subOptimal,
        bool ignoreBinAllocation,
        bool ignorePriorityRule,
        string optimizationSolverOptions,
        bool removeRedundantFixedQuadraticConstraints,
        bool freeSolverAfterOptimization,
        bool updateRecipes = true,
        bool? calculateSensitivity = null,
        bool? calculateLocalSensitivity = null,
        bool applyMaterialMinMaxRestrictions = true,
        int? excludedLimitTypeId = null
    )
    {
        // Created before the try so that a caught NorrorelException can still be returned as a
        // GlobalResult on this same object.
        var result = new RecipeMultiblendOptimizationResult();

        // Only NorrorelException is handled below; any other exception type leaves the method and
        // skips the final sensitivity flag update.
        try
        {
            // Alternative solutions depend on bin variables, so they are turned off together with
            // bin allocation.
            if (ignoreBinAllocation)
            {
                _calculateWithBinAllocation = _showAlternativeSolutions = false;
            }

            // The priority rule is only switched off here, never on, so a value set elsewhere
            // stays in place when the flag is false.
            if (ignorePriorityRule)
            {
                _usePriorityRule = false;
            }

            // A sub-optimal run yields a single solution and never enumerates alternatives.
            if (subOptimal)
            {
                _showAlternativeSolutions = false;
            }

            // For the three multiblend solver kinds listed, parallel work is forced off, and that
            // false value is what the later singleblend, sub-model, pricing and solution calls
            // receive.
            if (inParallel)
            {
                if (solverKindMultiblend is SolverKind.CPLEX or SolverKind.ORTools or SolverKind.HiGHS)
                {
                    inParallel = false;
                }
            }

            // The timer reports the END mark on dispose; each IntermediateResult call below logs
            // the stage it precedes or follows.
            using (var timer = new StopWatchTimer("MultiblendOptimizer.OptimizeMultiblend END", NorrorelTrackCategory.Temp))
            {

                timer.IntermediateResult("MultiblendOptimizer.OptimizeMultiblend START");
                // CleanUp runs before the shared data sync, and it runs again at the end of
                // sub-optimal runs that show no alternatives.
                CleanUp();
                await _sharedState.SyncDataForOptimization();

                // Each option helper takes this local copy by ref, so any change it makes stays
                // out of optimizationSolverOptions, which is the string later handed to Solve.
                var solverOptions = optimizationSolverOptions;
                // A missing option falls back to 2, cast to the enum as is.
                var blendOptimizationMethod = (BlendOptimizationMethod)(SolverHelper.GetIntSolverOption("BlendOptimizationMethod", ref solverOptions) ?? 2);
                var blendOptimizationScaleFactor = SolverHelper.GetIntSolverOption("BlendOptimizationScaleFactor", ref solverOptions) ?? SolverHelper.BlendOptimizationScaleFactorDefault;
                var fixedCompositionScaleFactor = SolverHelper.GetIntSolverOption("FixedCompositionScaleFactor", ref solverOptions) ?? SolverHelper.FixedCompositionScaleFactorDefault;
                // Any non-zero integer means true: a value of 1 adds the objective as a
                // constraint, while a missing option gives 0 and false.
                var addObjectiveAsConstraint = (SolverHelper.GetIntSolverOption("AddObjectiveAsConstraint", ref solverOptions) ?? 0) != 0;
                var productionMinimumMethod = SolverHelper.GetIntSolverOption("ProductionMinimumMethod", ref solverOptions) ?? 1;
                // These defaults reach BuildSubModels unchanged unless the production minimum
                // method is 4.
                var productionMinimumPercentageAboveFixProductionMinima = 0d;
                var productionMinimumPercentageBelowFixProductionMinima = 1.01;
                if (productionMinimumMethod == 4)
                {
                    // Parsing uses the invariant culture, so "0.05" reads as 0.05 on every
                    // machine; a missing or unparsable value makes TryParse write 0 into the out
                    // variable.
                    if (!double.TryParse(SolverHelper.GetStringSolverOption("ProductionMinimumPercentageAboveFixProductionMinima", ref solverOptions), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out productionMinimumPercentageAboveFixProductionMinima))
                    {
                        productionMinimumPercentageAboveFixProductionMinima = 0;
                    }

                    // The reset matters here because a failed TryParse leaves 0 in the variable,
                    // not the 1.01 default; for the value above, the reset is the same 0 that
                    // TryParse already wrote.
                    if (!double.TryParse(SolverHelper.GetStringSolverOption("ProductionMinimumPercentageBelowFixProductionMinima", ref solverOptions), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out productionMinimumPercentageBelowFixProductionMinima))
                    {
                        productionMinimumPercentageBelowFixProductionMinima = 1.01;
                    }
                }

                // This is the multiblend solver; singleblend formulas get theirs per formula
                // through GetSolver with solverKindSingleblend.
                var solver = SolverHelper.GetSolver(solverKindMultiblend);

                timer.IntermediateResult("MultiblendOptimizer.OptimizeMultiblend Create solver model");
                // The model is stored in shared state, so helper methods reach the same instance,
                // and the options string is passed by ref once more.
                var solverModel = _sharedState.SetSolverModel(SolverHelper.CreateSolverModel(solver, SubOptimal.No, false, _businessServices.ApplicationSettings, ref solverOptions), _optimizationType);
                if (productionMinimumMethod == 4)
                {
                    // Only method 4 gets an empty list, into which production minimum variables
                    // can be collected.
                    solverModel.ProductionMinimaBinaries = new List<SolverVariable>();
                }

                var unitConverter = await UnitConverterFactory.BuildUnitConverter(_businessServices);
                var unitPriceConverter = await UnitConverterFactory.BuildUnitPriceConverter(_businessServices);
                // priceFactor is the base value of one unit-system price unit, and results are
                // divided by it for display: with a factor of 0.5, a solved price of 10 is shown
                // as 20.
                var priceFactor = unitPriceConverter.ConvertValueFromUnitSystemToBase(1).Value;

                // This cost helper wraps the price converter and is passed wherever prices are
                // read or converted below.
                var unitUnitPriceConverter = new CostsHelper(_businessServices, unitPriceConverter);

                // A single optimizer serves every dimension and later writes the objective and
                // equal-composition constraints into the one shared model.
                var optimizer = new Optimizer(_businessServices, unitConverter, unitPriceConverter, _sharedState.ExternalConstraintsById, _sharedState.NutrientsById, _optimizationType, useLocalLowerUpperLimits: _recipeMultiblend.UseLocalLowerUpperLimits);

                // formulas holds one entry per dimension in selection order, and
                // formulasDimensionIndexes maps each dimension id to its 1-based position.
                var formulas = new List<MultiblendOptimizer.ModelDimensionData>();
                var formulasDimensionIndexes = new Dictionary<int, int>();
                var index = 0;
                // ReSharper disable PossibleMultipleEnumeration
                if (_recipeMultiblend.IsMultiDimension)
                {
                    // allDimensions is gathered only to check that all selected dimensions share
                    // the same use flags.
                    var allDimensions = new List<int>();
                    foreach (var dimensionId in _recipeMultiblend.DimensionSelections.Select(x => x.EntityId))
                    {
                        formulas.Add(new MultiblendOptimizer.ModelDimensionData(dimensionId));
                        allDimensions.Add(dimensionId);
                        // The pre-increment makes positions start at 1: selections 7 then 3 give
                        // {7: 1, 3: 2}. Dictionary.Add throws on a repeated id, so dimension ids
                        // must be distinct.
                        formulasDimensionIndexes.Add(dimensionId, ++index);
                    }

                    // A mismatch only records the error; preparation continues, and the later
                    // stages skip model building because GlobalResult is set.
                    if (!RecipeMultiblendDataHelper.ValidateAllDimensionsHaveSameUseFlags(_businessServices, allDimensions))
                    {
                        result.GlobalResult = new TokenWithParameters(BestmixToken.ErrMsg_MultiblendOptimizeDimensionsHaveDifferentUseFlags);
                    }
                }
                else
                {
                    // A single-dimension recipe works on the current dimension only and leaves
                    // formulasDimensionIndexes empty.
                    formulas.Add(new MultiblendOptimizer.ModelDimensionData(_sharedState.CurrentDimensionId));
                }

                // Preparation walks the dimensions last to first on this copy, while formulas
                // keeps the selection order for model building, the forecast sums and the
                // read-back.
                var reversedFormulas = new List<MultiblendOptimizer.ModelDimensionData>(formulas);
                reversedFormulas.Reverse();

                // Collects the cost of fully fixed formulas and singleblend results across all
                // dimensions; it enters the objective once, through a variable fixed at 1.
                var totalExtraCost = 0d;

                // Maps each dimension id to the dimension id whose constraints apply to it, and
                // the result is stored on each entry for the later loops.
                var templateDimensionHelper = new RecipeMultiblendDimensionHelper(_recipeMultiblend);

                // ReSharper restore PossibleMultipleEnumeration
                var hasFeatureIntegerOptimization = _businessServices.Context.Permissions.HasFeature(BestmixFeature.IntegerOptimization);

                ClearPreviousGlobalData();

                // Computed once and shared by every dimension's singleblend run, by the not-to-use
                // materials step and by the dimension constraints.
                var notToUseMaterialsMultiDimension = DetermineNotToUseMaterialsMultiDimension();

                // A fresh list each run, filled with the overlay prices returned by every
                // dimension's sub-model build.
                solverModel.OverlayPrices = new();
                if (_calculateWithBinAllocation)
                {
                    // A null minimum counts as 0, so bin allocation without a positive minimum
                    // amount records an error.
                    if ((_recipeMultiblend.MinimumAmountForBinAllocation ?? 0) <= 0)
                    {
                        result.GlobalResult = new TokenWithParameters(BestmixToken.ErrMsg_MultiblendOptimizeMinimumAmountForBinAllocation);
                    }
                }

                // Tuple deconstruction fills the market and consumption availability tables, both
                // with and without overrules; DetermineMaterialAvailabilities adds each
                // dimension's entries later.
                var availabilityResult = new AvailabilityData();
                (
                    availabilityResult.AvailabilityMarketByMaterialTypedIdBySiteIdByDimensionId,
                    availabilityResult.AvailabilityMarketGlobalDimensionByMaterialTypedIdBySiteId,
                    availabilityResult.AvailabilityWithoutOverrulesMarketByMaterialTypedIdBySiteIdByDimensionId,
                    availabilityResult.AvailabilityWithoutOverrulesMarketGlobalDimensionByMaterialTypedIdBySiteId
                ) = InitMaterialAvailabilities(MultiblendAvailabilities.Market);

                (
                    availabilityResult.AvailabilityConsumptionByMaterialTypedIdBySiteIdByDimensionId,
                    availabilityResult.AvailabilityConsumptionGlobalDimensionByMaterialTypedIdBySiteId,
                    availabilityResult.AvailabilityWithoutOverrulesConsumptionByMaterialTypedIdBySiteIdByDimensionId,
                    availabilityResult.AvailabilityWithoutOverrulesConsumptionGlobalDimensionByMaterialTypedIdBySiteId
                ) = InitMaterialAvailabilities(MultiblendAvailabilities.Consumption);

                // For includes only the per-dimension consumption table is kept, and it is filled
                // after solving by DetermineIncludedMaterialAvailabilities.
                var availabilityIncludes = new AvailabilityData();
                (
                    availabilityIncludes.AvailabilityConsumptionByMaterialTypedIdBySiteIdByDimensionId,
                    _,
                    _,
                    _
                ) = InitMaterialAvailabilities(MultiblendAvailabilities.ConsumptionIncludes);
                // These three dictionaries exist only when transfer is on: the market transfer
                // call fills the Min one, the stock call the Max one and the contract stock call
                // the Equal one.
                Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, double?> formulaResultDataMaterialDicMin = _recipeMultiblend.CalculateWithTransfer ? new() : null;
                Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, double?> formulaResultDataMaterialDicMax = _recipeMultiblend.CalculateWithTransfer ? new() : null;
                Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, double?> formulaResultDataMaterialDicEqual = _recipeMultiblend.CalculateWithTransfer ? new() : null;
                // The id is 0 both when transfer is off and when no transfer pricelist is set.
                var transferPricelistId = (_recipeMultiblend.CalculateWithTransfer ? _recipeMultiblend.TransferPricelistId : null) ?? 0;
                if (_recipeMultiblend.CalculateWithTransfer)
                {
                    // Transfer without a pricelist records an error, and transferPricingIncludes
                    // then stays null, so DetermineTransfer is skipped in every dimension.
                    if (transferPricelistId == 0)
                    {
                        result.GlobalResult = new TokenWithParameters(BestmixToken.ErrMsg_MultiblendOptimizeTransferNoPricelist);
                    }
                }

                ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>> transferPricingIncludes = null;
                if (transferPricelistId != 0)
                {
                    // The first dimension's price cache serves as the transfer pricing source for
                    // all dimensions.
                    var templateDimension = await GetDimensionData(_sharedState.FirstDimensionId);
                    transferPricingIncludes = templateDimension.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId;
                }
                // Per-dimension preparation runs in reverse selection order and stores everything
                // the later loops need on modelDimensionData.
                foreach (var modelDimensionData in reversedFormulas)
                {
                    // The mapped id is kept on the entry because the variable, constraint and
                    // solution loops all filter by it.
                    modelDimensionData.MappedDimensionId = templateDimensionHelper.GetMappedDimensionId(modelDimensionData.DimensionId);
                    var mappedDimensionId = modelDimensionData.MappedDimensionId;
                    var dimensionData = await GetDimensionData(modelDimensionData.DimensionId);
                    // Optimization data and earlier results of this dimension are cleared before
                    // rebuilding, so values from a previous run do not leak in.
                    dimensionData.RecipeMultiblendDimensionOptimizationData.Reset();
                    ClearPreviousDimensionData(mappedDimensionId, dimensionData, false, true);

                    // Project formulas are kept on the entry, and later loops rebuild their
                    // formula lists from them through GetFormulas.
                    modelDimensionData.ProjectFormulas = GetProjectFormulas(mappedDimensionId, dimensionData);
                    var formulasDimension = GetFormulas(modelDimensionData.ProjectFormulas, modelDimensionData.DimensionId);

                    PrepareFormulasForOptimization(formulasDimension, dimensionData);
                    // Validation appends to result; errors found here later stop the sub models
                    // from being built.
                    ValidateFormulas(_hasFeatureMultiblendGold, hasFeatureIntegerOptimization, dimensionData, mappedDimensionId, formulasDimension, result);

                    timer.IntermediateResult("MultiblendOptimizer.OptimizeMultiblend Initialize");
                    var optimizedMaterials = new HashSet<MultiblendOptimizerGlobalUsedMaterial>();
                    // The first part gets formulas that are not of production type and are neither
                    // fixed nor manual; every other formula, production, fixed or manual, goes to
                    // the fully fixed part.
                    var (formulasToBeOptimized, formulasFullyFixed) = formulasDimension.Partition(x => (x.FormulaProjectFormula.OptimizationTypeName != BestmixMultiblendOptimizationType.Production.Name) && !x.FormulaData.IsFixed && !x.FormulaData.IsManual);

                    //Get all not fixed/not production optimized materials, we need this for the calculation of consolidated consumptions
                    optimizedMaterials.AddRange(
                        formulasToBeOptimized
                            .Select(x => x.FormulaData)
                            .SelectMany(x => x.MaterialConstraints,
                                (x, y) => new MultiblendOptimizerGlobalUsedMaterial(y.MaterialTypedId, x.SiteId))
                            .Concat(
                                formulasFullyFixed
                                    .Select(x => x.FormulaData)
                                    .SelectMany(x => x.Composition.Where(y => y.AmountOnBase != 0), (x, y) => new MultiblendOptimizerGlobalUsedMaterial(y.MaterialTypedId, x.SiteId))));

                    //Make copy with siteId = -1
                    optimizedMaterials.AddRange(optimizedMaterials.Select(x => new MultiblendOptimizerGlobalUsedMaterial(x.MaterialTypedId, -1)).ToList());

                    // The set now holds every used material at its own site and again at site -1:
                    // material M at site 5 gives (M, 5) and (M, -1).
                    UpdateMaterials(_recipeMultiblend.MaterialConstraints, optimizedMaterials, CreateConsumptionConstraint, mappedDimensionId);

                    var optimizableFormulas = GetOptimizableFormulas(formulasDimension);

                    // Runs before material determination, and its inputs combine recipe-wide,
                    // global and dimension formula data.
                    await InitializeFormulasForOptimization(_recipeMultiblend, optimizableFormulas, dimensionData.Formulas, _sharedState.GlobalFormulaRelatedData, dimensionData.DimensionFormulaRelatedData);

                    timer.IntermediateResult("MultiblendOptimizer.OptimizeMultiblend Determine materials and analysis");
                    // Parallel work here follows inParallel, which is already false for the three
                    // solver kinds checked at the top.
                    DetermineMaterialsAndAnalysis(inParallel, optimizableFormulas, dimensionData.DimensionFormulaRelatedData, dimensionData.Formulas, _sharedState.INutrientsById);
                    timer.IntermediateResult("MultiblendOptimizer.OptimizeMultiblend Determine materials and analysis done");

                    // Cleared on each dimension; the dictionary is rebuilt only when the global
                    // constraints are created.
                    _sharedState.GlobalConstraintsAsConstraint = null;

                    // These pricelist ids and fixed-amount tables are copied so that the later
                    // loops over formulas do not need to load dimensionData again.
                    modelDimensionData.IngredientPricelistId = dimensionData.IngredientPricelistId;
                    modelDimensionData.StockPricelistId = dimensionData.StockPricelistId;
                    modelDimensionData.ContractStockPricelistId = dimensionData.ContractStockPricelistId;
                    modelDimensionData.FixedAmountsMaterials = dimensionData.RecipeMultiblendDimensionOptimizationData.FixedAmountsMaterials;
                    modelDimensionData.FixedConsolidatedAmountsMaterials = dimensionData.RecipeMultiblendDimensionOptimizationData.FixedConsolidatedAmountsMaterials;

                    // The chained assignment stores the cache on the entry and keeps a local alias
                    // for the calls that follow.
                    var pricesCacheBySiteAndPriceListId = modelDimensionData.PricesCacheBySiteAndPriceListId = dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId;


                    if (formulasFullyFixed.Any())
                    {
                        // HandleFixedFormulas returns their cost, and the true argument together
                        // with the two fixed-amount tables lets it record the amounts these
                        // formulas fix.
                        totalExtraCost += HandleFixedFormulas(priceFactor, true, formulasFullyFixed, dimensionData.Formulas, pricesCacheBySiteAndPriceListId, dimensionData.IngredientPricelistId, dimensionData.RecipeMultiblendDimensionOptimizationData.FixedAmountsMaterials, dimensionData.RecipeMultiblendDimensionOptimizationData.FixedConsolidatedAmountsMaterials, unitUnitPriceConverter);
                    }

                    var formulasSingleBlend = GetSingleblendFormulas(optimizableFormulas);
                    if (formulasSingleBlend.Any())
                    {
                        // Each singleblend formula gets its own solver through the lambda, local
                        // sensitivity falls back to the recipe flag, and the call returns an extra
                        // cost plus the materials it found not available.
                        var (singleblendExtraCost, notAvailableMaterials) = await OptimizeSingleblendFormulas(mappedDimensionId, notToUseMaterialsMultiDimension, dimensionData, formulaData => GetSolver(formulaData, solverKindSingleblend, dimensionData), inParallel, calculateLocalSensitivity ?? _recipeMultiblend.CalculateSensitivity, blendOptimizationMethod, blendOptimizationScaleFactor, fixedCompositionScaleFactor, formulasSingleBlend, dimensionData.RecipeMultiblendDimensionOptimizationData.SingleblendIngredients, dimensionData.RecipeMultiblendDimensionOptimizationData.FixedAmountsMaterials, dimensionData.RecipeMultiblendDimensionOptimizationData.FixedConsolidatedAmountsMaterials, dimensionData.RecipeMultiblendDimensionOptimizationData.FixedObjectiveLowerValues, dimensionData.RecipeMultiblendDimensionOptimizationData.FixedObjectiveUpperValues, result, applyMaterialMinMaxRestrictions, excludedLimitTypeId);
                        // Stored here because DetermineNotToUseMaterials below replaces this
                        // value, and these entries are merged back in afterwards.
                        modelDimensionData.NotAvailableMaterials = notAvailableMaterials;
                        totalExtraCost += singleblendExtraCost;
                    }

                    CalculateSiteGlobalFixedAmounts(dimensionData, inParallel);
                    // The stock and contract-stock collections can be null; the transfer,
                    // stock-data and removal steps below check for that.
                    var (contentConstraintsMarket, contentConstraints, contentConstraintsStock, contentConstraintsStockContract, contractConstraintsMaterial) = GetConstraints(mappedDimensionId, true);

                    // Both conditions are needed because transfer with no pricelist leaves the
                    // pricing cache null.
                    if (_recipeMultiblend.CalculateWithTransfer && transferPricingIncludes != null)
                    {
                        // Only the market call receives optimizedMaterials, and all three transfer
                        // calls write into the consumption constraints passed first.
                        DetermineTransfer(contentConstraints,
                                          mappedDimensionId.Value,
                                          _recipeMultiblend.MaterialMarketTransferConstraints,
                                          CreateMarketTransferConstraint,
                                          modelDimensionData.IngredientPricelistId,
                                          unitUnitPriceConverter,
                                          pricesCacheBySiteAndPriceListId,
                                          transferPricelistId,
                                          priceFactor,
                                          transferPricingIncludes,
                                          formulasDimensionIndexes,
                                          formulaResultDataMaterialDicMin,
                                          optimizedMaterials,
                                          null);
                        // Stock transfer uses only constraints of the Stock subtype and writes
                        // into the Max dictionary.
                        if (contentConstraintsStock != null)
                        {
                            DetermineTransfer(contentConstraints,
                                              mappedDimensionId.Value,
                                              _recipeMultiblend.MaterialStockTransferConstraints,
                                              CreateStockTransferConstraint,
                                              modelDimensionData.StockPricelistId,
                                              unitUnitPriceConverter,
                                              pricesCacheBySiteAndPriceListId,
                                              transferPricelistId,
                                              priceFactor,
                                              transferPricingIncludes,
                                              formulasDimensionIndexes,
                                              formulaResultDataMaterialDicMax,
                                              null,
                                              filter: (x => x.DomainSubTypeName == BestmixStockSubType.Stock.Name)
                            );
                        }

                        // Contract stock transfer uses the Contract subtype of the same constraint
                        // list and writes into the Equal dictionary.
                        if (contentConstraintsStockContract != null)
                        {
                            DetermineTransfer(contentConstraints,
                                              mappedDimensionId.Value,
                                              _recipeMultiblend.MaterialStockTransferConstraints,
                                              CreateContractStockTransferConstraint,
                                              modelDimensionData.ContractStockPricelistId,
                                              unitUnitPriceConverter,
                                              pricesCacheBySiteAndPriceListId,
                                              transferPricelistId,
                                              priceFactor,
                                              transferPricingIncludes,
                                              formulasDimensionIndexes,
                                              formulaResultDataMaterialDicEqual,
                                              null,
                                              filter: (x => x.DomainSubTypeName == BestmixStockSubType.Contract.Name)
                            );
                        }
                    }

                    //Update Market and Consumption constraints for all optimized materials
                    UpdateMaterials(contentConstraintsMarket, optimizedMaterials, CreateMarketConstraint, mappedDimensionId);

                    // Except skips constraints already in the recipe and also drops repeats: if
                    // the dimension has A and B and the recipe already has A, only B is appended.
                    _recipeMultiblend.MaterialMarketConstraints.AddRange(contentConstraintsMarket.Except(_recipeMultiblend.MaterialMarketConstraints));

                    // The dimension keeps its own constraint collections for variable creation,
                    // constraint building and stock data.
                    modelDimensionData.MaterialMarketConstraints = contentConstraintsMarket;
                    modelDimensionData.MaterialConsumptionConstraints = contentConstraints;
                    modelDimensionData.MaterialStockConstraints = contentConstraintsStock;
                    modelDimensionData.MaterialContractStockConstraints = contentConstraintsStockContract;
                    modelDimensionData.ContractMaterialConstraints = contractConstraintsMaterial;

                    // FilterDimension narrows each recipe-wide collection to the constraints of
                    // the mapped dimension.
                    modelDimensionData.ConsolidatedMaterialConstraints = FilterDimension<FormulaProjectConsolidatedMaterialConstraintCollection, FormulaProjectConsolidatedMaterialConstraint>(_recipeMultiblend.ConsolidatedMaterialConstraints, mappedDimensionId);
                    modelDimensionData.InternalMaterialConstraints = FilterDimension<FormulaProjectInternalMaterialConstraintCollection, FormulaProjectInternalMaterialConstraint>(_recipeMultiblend.InternalMaterialConstraints, mappedDimensionId);
                    modelDimensionData.ExternalMaterialConstraints = FilterDimension<FormulaProjectExternalMaterialConstraintCollection, FormulaProjectExternalMaterialConstraint>(_recipeMultiblend.ExternalMaterialConstraints, mappedDimensionId);

                    var formulasWithComposition = FilterDimension<FormulaProjectMaterialConstraintCollection, FormulaProjectMaterialConstraint>(_recipeMultiblend.MaterialConstraints, mappedDimensionId);

                    // Prices first-level included fixed formulas using the dimension's price
                    // cache, ingredient pricelist and the recipe customer.
                    CalculateFirstLevelIncludedFixedFormulaPrices(priceFactor, formulasSingleBlend, formulasWithComposition, dimensionData.Formulas, dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId, modelDimensionData.IngredientPricelistId, _recipeMultiblend.CustomerId, unitUnitPriceConverter);
                    optimizedMaterials = null;
                    formulasFullyFixed = null;
                    pricesCacheBySiteAndPriceListId = null;
                    formulasSingleBlend = null;
                    // These lists stay null when transfer is off, and RemoveUnusedTransfer
                    // receives them in that state.
                    List<FormulaProjectMaterialMarketConstraint> transferMaterialsConstraintsMarket = null;
                    List<FormulaProjectMaterialStockConstraint> transferMaterialsConstraintsMaterialStock = null;
                    List<FormulaProjectMaterialStockConstraint> transferMaterialsConstraintsMaterialContractStock = null;

                    //Determine if we need to add transfers to Market and Stock Consumption planning
                    if (_recipeMultiblend.CalculateWithTransfer)
                    {
                        // The market call passes true while both stock calls pass false with two
                        // nulls, matching the split in the removal calls further down.
                        transferMaterialsConstraintsMarket = UpdateTransfer(modelDimensionData,
                                                                            mappedDimensionId,
                                                                            _recipeMultiblend.MaterialMarketTransferConstraints,
                                                                            modelDimensionData.MaterialMarketConstraints,
                                                                            CreateMarketConstraint,
                                                                            true);
                        if (modelDimensionData.MaterialStockConstraints != null)
                        {
                            transferMaterialsConstraintsMaterialStock = UpdateTransfer(modelDimensionData,
                                                                                       mappedDimensionId,
                                                                                       _recipeMultiblend.MaterialStockTransferConstraints,
                                                                                       modelDimensionData.MaterialStockConstraints,
                                                                                       CreateStockConstraint,
                                                                                       false,
                                                                                       null,
                                                                                       null,
                                                                                       filter: (x => x.DomainSubTypeName == BestmixStockSubType.Stock.Name)
                            );
                        }

                        if (modelDimensionData.MaterialContractStockConstraints != null)
                        {
                            transferMaterialsConstraintsMaterialContractStock = UpdateTransfer(modelDimensionData,
                                                                                               mappedDimensionId,
                                                                                               _recipeMultiblend.MaterialStockTransferConstraints,
                                                                                               modelDimensionData.MaterialContractStockConstraints,
                                                                                               CreateContractStockConstraint,
                                                                                               false,
                                                                                               null,
                                                                                               null,
                                                                                               filter: (x => x.DomainSubTypeName == BestmixStockSubType.Contract.Name));
                        }
                    }

                    // Only these multiblend formulas go to the integer check, stock validation,
                    // sub models and pricing below.
                    var multiblendFormulas = GetMultiblendFormulas(optimizableFormulas);

                    #region Handle integer optimization: GetRecipesThatOccurMultipleTimes for formulas that have multiple occurrences
                    {
                        timer.IntermediateResult("MultiblendOptimizer.OptimizeMultiblend GetOptimizableRecipeTypedIdsThatHaveMultipleOccurrences START");
                        // Only runs with the multiblend gold feature; an empty result leaves the
                        // value that Reset left, rather than storing an empty set.
                        if (_hasFeatureMultiblendGold)
                        {
                            var optimizableRecipeIds = multiblendFormulas.Select(x => x.FormulaProjectFormula.EntityId).ToHashSet();
                            var result1 = RecipeMultiblendDataHelper.GetOptimizableRecipeTypedIdsThatHaveMultipleOccurrences(dimensionData.DimensionFormulaRelatedData, optimizableRecipeIds);
                            if (result1.Any())
                            {
                                dimensionData.RecipeMultiblendDimensionOptimizationData.OptimizableRecipesThatOccurMultipleTimes = result1;
                            }
                        }

                        timer.IntermediateResult("MultiblendOptimizer.OptimizeMultiblend GetOptimizableRecipeTypedIdsThatHaveMultipleOccurrences END");
                    }
                    #endregion //Handle integer optimization: GetRecipesThatOccurMultipleTimes for formulas that have multiple occurrences

                    // One price helper per dimension, reused for stock data, not-to-use materials,
                    // the objective, pricing and the solution.
                    modelDimensionData.RecipeMultiblendMaterialPricesHelper = RecipeMultiblendMaterialPricesHelper.CreateInstance(_businessServices, mappedDimensionId, dimensionData, _recipeMultiblend, unitUnitPriceConverter);

                    // Stock constraints are passed only for a single-dimension recipe or for the
                    // first dimension; other dimensions get null. The stock cache is global, and
                    // only top-level ingredient transfer constraints are given.
                    modelDimensionData.StockDataByMaterialTypedIdAndSiteIdAndDimensionId = DetermineStockData(
                        BestmixStockSubType.Stock,
                        modelDimensionData.DimensionId,
                        modelDimensionData.MappedDimensionId,
                        modelDimensionData.MaterialConsumptionConstraints,
                        !_recipeMultiblend.IsMultiDimension || modelDimensionData.DimensionId == _sharedState.FirstDimensionId ? modelDimensionData.MaterialStockConstraints : null,
                        dimensionData.StockPricelistId,
                        _sharedState.GlobalFormulaRelatedData.MultiblendStockCache.StocklistSiteValuesBySiteId,
                        dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId,
                        priceFactor,
                        unitUnitPriceConverter,
                        modelDimensionData.RecipeMultiblendMaterialPricesHelper,
                        _recipeMultiblend.MaterialStockTransferConstraints.Where(x => x.ParentRecipeMultiblendFormulaId == 0 && x.ParentMaterialTypedId == null && x.MaterialTypedId.DomainTypeName == BestmixDomainType.Ingredient.Name));

                    // Unlike stock, contract stock is passed its constraints in every dimension
                    // and uses the cache of that dimension.
                    modelDimensionData.ContractStockDataByMaterialTypedIdAndSiteIdAndDimensionId = DetermineStockData(
                        BestmixStockSubType.Contract,
                        modelDimensionData.DimensionId,
                        modelDimensionData.MappedDimensionId,
                        modelDimensionData.MaterialConsumptionConstraints,
                        modelDimensionData.MaterialContractStockConstraints,
                        dimensionData.ContractStockPricelistId,
                        dimensionData.MultiblendContractStockCache.StocklistSiteValuesBySiteId,
                        dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId,
                        priceFactor,
                        unitUnitPriceConverter,
                        modelDimensionData.RecipeMultiblendMaterialPricesHelper,
                        _recipeMultiblend.MaterialStockTransferConstraints.Where(x => x.ParentRecipeMultiblendFormulaId == 0 && x.ParentMaterialTypedId == null && x.MaterialTypedId.DomainTypeName == BestmixDomainType.Ingredient.Name));

                    // Holds the singleblend not-available entries so they can be merged into the
                    // freshly computed set.
                    var availabilitiesLoaded = modelDimensionData.NotAvailableMaterials;
                    modelDimensionData.NotAvailableMaterials = DetermineNotToUseMaterials(unitUnitPriceConverter, modelDimensionData.RecipeMultiblendMaterialPricesHelper, modelDimensionData.MaterialConsumptionConstraints, modelDimensionData.MaterialMarketConstraints, multiblendFormulas, dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId, modelDimensionData.IngredientPricelistId, mappedDimensionId, notToUseMaterialsMultiDimension, _recipeMultiblend.MaterialMarketTransferConstraints.Where(x => x.ParentRecipeMultiblendFormulaId == 0 && x.ParentMaterialTypedId == null && x.MaterialTypedId.DomainTypeName == BestmixDomainType.Ingredient.Name), _recipeMultiblend.MaterialStockTransferConstraints.Where(x => x.ParentRecipeMultiblendFormulaId == 0 && x.ParentMaterialTypedId == null && x.MaterialTypedId.DomainTypeName == BestmixDomainType.Ingredient.Name));
                    // Null when the dimension had no singleblend formulas. TryAdd keeps the new
                    // entry when a key exists in both sets and only adds the keys that are
                    // missing.
                    if (availabilitiesLoaded != null)
                    {
                        foreach (var kvp in availabilitiesLoaded)
                        {
                            modelDimensionData.NotAvailableMaterials.TryAdd(kvp.Key, kvp.Value);
                        }
                    }

                    // The stock check runs only for the first dimension, while the contract stock
                    // check below runs for every dimension.
                    if (_recipeMultiblend.CalculateWithStock && _recipeMultiblend.ExecuteSingleBlendOptimization && modelDimensionData.DimensionId == _sharedState.FirstDimensionId)
                    {
                        // Materials that are not available but have stock point to the formulas
                        // using them, and validating their constraints adds formula errors that
                        // block building the model.
                        var materials = DetermineNotAvailableMaterialsButWithStock(modelDimensionData.StockDataByMaterialTypedIdAndSiteIdAndDimensionId, modelDimensionData.NotAvailableMaterials);
                        if (materials.Any())
                        {
                            var optimizableFormulasForNotAvailableMaterialButWithStock = DetermineFormulasWithNotAvailableMaterialsButWithStock(multiblendFormulas, materials);
                            var res = ValidateConstraintsForNotAvailableMaterialsButWithStock(optimizableFormulasForNotAvailableMaterialButWithStock, dimensionData.DimensionFormulaRelatedData.SwingDeviationsByRecipeId);
                            result.FormulaErrors.AddRange(res);
                        }
                    }

                    if (_recipeMultiblend.CalculateWithContractStock && _recipeMultiblend.ExecuteSingleBlendOptimization)
                    {
                        var materials = DetermineNotAvailableMaterialsButWithStock(modelDimensionData.ContractStockDataByMaterialTypedIdAndSiteIdAndDimensionId, modelDimensionData.NotAvailableMaterials);
                        if (materials.Any())
                        {
                            var optimizableFormulasForNotAvailableMaterialButWithStock = DetermineFormulasWithNotAvailableMaterialsButWithStock(multiblendFormulas, materials);
                            var res = ValidateConstraintsForNotAvailableMaterialsButWithStock(optimizableFormulasForNotAvailableMaterialButWithStock, dimensionData.DimensionFormulaRelatedData.SwingDeviationsByRecipeId);
                            result.FormulaErrors.AddRange(res);
                        }
                    }

                    #region Contract

                    if (_calculateWithContract)
                    {
                        // Only global (site -1) contract constraints with Use set become
                        // contracts; conversions that return null are dropped, and the rest are
                        // grouped per ingredient id.
                        var contractsPerIngredientIdFromConstraints = modelDimensionData.ContractMaterialConstraints.Where(x => x.SiteId == -1 && x.Use).Select(ConvertToContract);
                        modelDimensionData.ContractsByIngredientId = contractsPerIngredientIdFromConstraints.Where(x => x != null).GroupBy(x => x.IngredientId).ToDictionary(x => x.Key, x => x.ToList());
                        if (modelDimensionData.ContractsByIngredientId.Any())
                        {
                            // Collects the distinct real sites that have consumption constraints
                            // in this dimension.
                            var sites = modelDimensionData.MaterialConsumptionConstraints.Where(x => x.SiteId != -1).Select(x => x.SiteId).Distinct();

                            var contractMaterialConstraintsGlobal = modelDimensionData.ContractMaterialConstraints.Where(x => x.SiteId == -1);

                            // Joining on the constant key true makes a cross product: two global
                            // contract constraints and sites {4, 9} add four site constraints that
                            // copy use, maximum, minimum and consumption. ToList builds the pairs
                            // first, so the collection is not changed while the query still reads
                            // it.
                            contractMaterialConstraintsGlobal.Join(sites, formulaProjectContractMaterialConstraint => true, _ => true, (formulaProjectContractMaterialConstraint, siteId) => (formulaProjectContractMaterialConstraint, siteId)
                            ).ToList().ForEach(x => modelDimensionData.ContractMaterialConstraints.Add(CreateContractMaterialConstraint(x.Item1.MaterialTypedId, x.Item1.DimensionId, x.siteId, x.Item1.Use, x.Item1.Maximum, x.Item1.Minimum, x.Item1.Consumption)));
                        }
                    }
                    else
                    {
                        // Without contracts the constraints are emptied and the dictionary is
                        // replaced, so the later calls get empty contract data instead of stale
                        // data.
                        if(modelDimensionData.ContractMaterialConstraints.IsNotNullOrEmpty())
                            modelDimensionData.ContractMaterialConstraints.RemoveAll();
                        modelDimensionData.ContractsByIngredientId = new();
                    }

                    if (_calculateWithContract && _recipeMultiblend.ExecuteSingleBlendOptimization)
                    {
                        //Verify the Contract constraints if there will be infeasible (Not Availables)
                        var contractsPerIngredientIdFromConstraints = modelDimensionData.ContractMaterialConstraints.Where(x => x.SiteId == -1 && x.Use).Select(ConvertToContract);
                        // The join keeps the contract ingredients whose material is an ingredient
                        // marked not available on the market; their formulas are then validated
                        // the same way as for stock.
                        var optimizableFormulasForContractNotAvailable =
                            contractsPerIngredientIdFromConstraints
                                .Where(x => x != null)
                                .Join(modelDimensionData.NotAvailableMaterials.Where(x => x.Key.MaterialTypedId.DomainTypeName == BestmixDomainType.Ingredient.Name && x.Value.NotAvailableMarket), x => x.IngredientId, x => x.Key.MaterialTypedId.Id, (contract, material) => (material.Key, material.Value))
                                .ToList();
                        if (optimizableFormulasForContractNotAvailable.Any())
                        {
                            var optimizableFormulasForNotAvailableMaterialButWithStock = DetermineFormulasWithNotAvailableMaterialsButWithStock(multiblendFormulas, optimizableFormulasForContractNotAvailable);
                            var res = ValidateConstraintsForNotAvailableMaterialsButWithStock(optimizableFormulasForNotAvailableMaterialButWithStock, dimensionData.DimensionFormulaRelatedData.SwingDeviationsByRecipeId);
                            result.FormulaErrors.AddRange(res);
                        }
                    }

                    #endregion //Contract

                    // The market removal passes true and no stock data; the stock and
                    // contract-stock removals each pass their own stock data in a separate slot.
                    RemoveUnusedTransfer(modelDimensionData, mappedDimensionId, transferMaterialsConstraintsMarket, _recipeMultiblend.MaterialMarketTransferConstraints, modelDimensionData.MaterialMarketConstraints, CreateMarketConstraint, true);
                    RemoveUnusedTransfer(modelDimensionData, mappedDimensionId, transferMaterialsConstraintsMaterialStock, _recipeMultiblend.MaterialStockTransferConstraints, modelDimensionData.MaterialStockConstraints, CreateStockConstraint, false, modelDimensionData.StockDataByMaterialTypedIdAndSiteIdAndDimensionId, null, filter: (x => x.DomainSubTypeName == BestmixStockSubType.Stock.Name));
                    RemoveUnusedTransfer(modelDimensionData, mappedDimensionId, transferMaterialsConstraintsMaterialContractStock, _recipeMultiblend.MaterialStockTransferConstraints, modelDimensionData.MaterialContractStockConstraints, CreateContractStockConstraint, false, null, modelDimensionData.ContractStockDataByMaterialTypedIdAndSiteIdAndDimensionId, filter: (x => x.DomainSubTypeName == BestmixStockSubType.Contract.Name));

                    // Once any error is recorded, later dimensions are still prepared, but no more
                    // sub models are built.
                    if (result.GlobalResult == null && !result.FormulaErrors.Any())
                    {
                        var materialTypedIdsWithBins = new HashSet<MultiblendOptimizerGlobalUsedMaterial>();
                        timer.IntermediateResult($"MultiblendOptimizer.OptimizeMultiblend Building sub models{(inParallel ? "" : " not")} in parallel");
                        modelDimensionData.FormulaIngredientDatas = new List<MultiblendFormulaIngredientData>();
                        // BuildSubModels adds the formula sub models to the shared model and fills
                        // FormulaIngredientDatas, which the consumption variables and the includes
                        // data use later.
                        var subModelsResult = BuildSubModels(solverModel, optimizer, mappedDimensionId, dimensionData.IngredientPricelistId, priceFactor, fixedCompositionScaleFactor, productionMinimumPercentageAboveFixProductionMinima, productionMinimumPercentageBelowFixProductionMinima, modelDimensionData.NotAvailableMaterials, inParallel, multiblendFormulas, dimensionData.DimensionFormulaRelatedData, _recipeMultiblend.UseLocalIntegerRestrictions, applyMaterialMinMaxRestrictions, excludedLimitTypeId, modelDimensionData.FormulaIngredientDatas, PricesCacheByCustomerSiteAndPriceListId(_recipeMultiblend, dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId), materialTypedIdsWithBins, modelDimensionData.StockDataByMaterialTypedIdAndSiteIdAndDimensionId, modelDimensionData.ContractStockDataByMaterialTypedIdAndSiteIdAndDimensionId, modelDimensionData.ContractsByIngredientId, modelDimensionData.ContractMaterialConstraints, dimensionData.RecipeMultiblendDimensionOptimizationData.OptimizableRecipesThatOccurMultipleTimes, dimensionData.RecipeMultiblendDimensionOptimizationData.RestartLocalMaterialDatas, dimensionData.RecipeMultiblendDimensionOptimizationData.RestartLocalMaterialSwingDatas, dimensionData.RecipeMultiblendDimensionOptimizationData.RestartLocalConsolidatedMaterialDatas, dimensionData.RecipeMultiblendDimensionOptimizationData.RestartLocalNutrientDatas, dimensionData.RecipeMultiblendDimensionOptimizationData.RestartLocalNutrientSwingDatas);
                        var solverColumns = subModelsResult.SolverColumns;
                        solverModel.OverlayPrices.AddRange(subModelsResult.OverlayPrices);
                        timer.IntermediateResult("MultiblendOptimizer.OptimizeMultiblend Building sub models done");
                        result.FormulaErrors.AddRange(subModelsResult.FormulaErrors);
                        result.FormulaWarnings.AddRange(subModelsResult.FormulaWarnings);
                        // The |= keeps IsBlendOptimization true once any dimension produced solver
                        // columns.
                        var isBlendOptimization = solverColumns.Any();
                        result.IsBlendOptimization |= isBlendOptimization;
                        if (result.GlobalResult == null && !result.FormulaErrors.Any() && isBlendOptimization)
                        {
                            // Equal-composition constraints are added only when solver columns
                            // exist and no error came back from building the sub models.
                            optimizer.CreateEqualCompositionsConstraints(solverModel, solverColumns, removeRedundantFixedQuadraticConstraints, blendOptimizationMethod, blendOptimizationScaleFactor);
                        }

                        // Margins are divided in place, and only where they are set: a margin of
                        // 12 with a price factor of 0.5 becomes 24.
                        optimizableFormulas.Where(x => x.FormulaData.VisualMargin.HasValue).ForEach(x => x.FormulaData.VisualMargin /= priceFactor);
                        result.OptimizedFormulas.AddRange(optimizableFormulas.Select(x => x.FormulaData));
                    }

                    // Runs for every dimension, even after errors, so the availability tables are
                    // complete.
                    DetermineMaterialAvailabilities(modelDimensionData.DimensionId, modelDimensionData.MappedDimensionId, modelDimensionData.NotAvailableMaterials, modelDimensionData.StockDataByMaterialTypedIdAndSiteIdAndDimensionId, modelDimensionData.ContractStockDataByMaterialTypedIdAndSiteIdAndDimensionId, availabilityResult);
                    // The comparison with true treats a null ApplyContractStock as false; the
                    // cache gets a deep clone, so later changes to the recipe materials do not
                    // reach it.
                    if (_sharedState.ProjectTemplate.ApplyContractStock == true)
                    {
                        dimensionData.MultiblendContractStockCache.Materials = NorrorelCloner.Clone(_recipeMultiblend.Materials);
                    }
                }

                // Done once after all dimensions, because the stock cache is global rather than
                // per dimension.
                if (_sharedState.ProjectTemplate.ApplyStock == true)
                {
                    _sharedState.GlobalFormulaRelatedData.MultiblendStockCache.Materials = NorrorelCloner.Clone(_recipeMultiblend.Materials);
                }

                // Transfer constraints without a visual price are dropped; ToList takes the
                // matches first so the removal does not read a live query over the same list.
                _recipeMultiblend.MaterialMarketTransferConstraints.RemoveRange(_recipeMultiblend.MaterialMarketTransferConstraints.Where(x => !x.VisualPrice.HasValue).ToList());
                _recipeMultiblend.MaterialStockTransferConstraints.RemoveRange(_recipeMultiblend.MaterialStockTransferConstraints.Where(x => !x.VisualPrice.HasValue).ToList());

                // These flags stay false unless the global solve succeeds, and they decide the
                // read-back and the final project status.
                var isOptimized = false;
                var isOptimal = false;
                var solverVariablesCurrentSolution = new List<SolverVariable>();
                SolverSolution solverSolution = null;
                var maxCost = 0d;

                // The whole model build and solve is skipped when preparation recorded any error.
                if (result.GlobalResult == null && !result.FormulaErrors.Any())
                {
                    if (_recipeMultiblend.IsMultiDimension)
                    {
                        UpdateMaterialsGlobalDim();
                    }
                    // Cleared here and rebuilt dimension by dimension when the global constraints
                    // are created.
                    _sharedState.GlobalConsumptionMaterialDatas = null;
                    // Variables and objective terms are added in selection order, each dimension
                    // in its own sub model that is committed at once.
                    foreach (var recipeMultiblendFormula in formulas)
                    {
                        var subModel = new SolverSubModel(solverModel, 1);
                        timer.IntermediateResult("MultiblendOptimizer.OptimizeMultiblend creating consumption variables");
                        recipeMultiblendFormula.GlobalConsumptionMaterialDatas = CreateConsumptionVariables(solverModel, subModel, recipeMultiblendFormula.MappedDimensionId, priceFactor, recipeMultiblendFormula.FormulaIngredientDatas, recipeMultiblendFormula.FixedAmountsMaterials, recipeMultiblendFormula.NotAvailableMaterials, recipeMultiblendFormula.StockDataByMaterialTypedIdAndSiteIdAndDimensionId, recipeMultiblendFormula.ContractStockDataByMaterialTypedIdAndSiteIdAndDimensionId, recipeMultiblendFormula.ContractsByIngredientId, recipeMultiblendFormula.ContractMaterialConstraints, _recipeMultiblend.MaterialMarketTransferConstraints, _recipeMultiblend.MaterialStockTransferConstraints);
                        timer.IntermediateResult("MultiblendOptimizer.OptimizeMultiblend creating consumption variables done");
                        // The extra cost is added only once, with the first dimension: a variable
                        // bounded to [1, 1] turns a totalExtraCost of 250 into a constant +250 in
                        // the objective. A total of 0 adds nothing.
                        if (totalExtraCost != 0.0 && recipeMultiblendFormula == formulas[0])
                        {
                            var usedCostVariable = new SolverVariable("TotalExtraCost", 1, 1);
                            subModel.SolverMatrix.AddVariable(usedCostVariable);
                            solverModel.Objective += (totalExtraCost * usedCostVariable);
                        }

                        // The sub model is committed before the global objective terms of this
                        // dimension are built.
                        solverModel.CommitSubModel(subModel);
                        timer.IntermediateResult("MultiblendOptimizer.OptimizeMultiblend creating global objective");
                        CreateGlobalObjectiveFunction(solverModel, optimizer, recipeMultiblendFormula.IngredientPricelistId, priceFactor, unitUnitPriceConverter, recipeMultiblendFormula.RecipeMultiblendMaterialPricesHelper, recipeMultiblendFormula.GlobalConsumptionMaterialDatas, recipeMultiblendFormula.PricesCacheBySiteAndPriceListId);
                        timer.IntermediateResult("MultiblendOptimizer.OptimizeMultiblend creating global objective done");
                    }
                    // Total transfer terms are built across all dimensions for the market, stock
                    // and contract-stock constraints, each paired with its own data types.
                    CreateTotalTransfer(solverModel, formulas, _recipeMultiblend.MaterialMarketTransferConstraints, MultiblendOptimizerGlobalConsumptionMaterialDataType.Composition, MultiblendOptimizerGlobalConsumptionMaterialDataType.Market, "Market");
                    CreateTotalTransfer(solverModel, formulas, _recipeMultiblend.MaterialStockTransferConstraints.Where(x => x.DomainSubTypeName == BestmixStockSubType.Stock.Name), MultiblendOptimizerGlobalConsumptionMaterialDataType.Stock, MultiblendOptimizerGlobalConsumptionMaterialDataType.Consumption, "Stock");
                    CreateTotalTransfer(solverModel, formulas, _recipeMultiblend.MaterialStockTransferConstraints.Where(x => x.DomainSubTypeName == BestmixStockSubType.Contract.Name), MultiblendOptimizerGlobalConsumptionMaterialDataType.ContractStock, MultiblendOptimizerGlobalConsumptionMaterialDataType.Contract, "ContractStock");

                    optimizer.SetObjective(solverModel);


                    // maxCost is reused by the constraint creation and by GetSolutionPrice.
                    maxCost = Optimizer.DetermineMaxCost(solverModel.Objective); //Could be negative!!!!!

                    // Only with singleblend execution is the model solved once before the global
                    // constraints exist; each multiblend formula's price is then set to the solved
                    // value divided by priceFactor.
                    if (_recipeMultiblend.ExecuteSingleBlendOptimization)
                    {
                        timer.IntermediateResult("MultiblendOptimizer.OptimizeMultiblend logging model");
                        LogModel(solverModel);
                        timer.IntermediateResult("MultiblendOptimizer.OptimizeMultiblend logging model done");
                        timer.IntermediateResult("MultiblendOptimizer.OptimizeMultiblend solving model without global constraints");
                        solverSolution = SolveModel(solver, true);
                        timer.IntermediateResult("MultiblendOptimizer.OptimizeMultiblend solving done");
                        foreach (var modelDimensionData in formulas)
                        {
                            // Formula lists are rebuilt from the stored project formulas because
                            // the preparation locals are gone.
                            var formulasMultiblend = GetMultiblendFormulas(GetOptimizableFormulas(GetFormulas(modelDimensionData.ProjectFormulas, modelDimensionData.DimensionId)));
                            PricesSubModels(solverModel, modelDimensionData.MappedDimensionId, formulasMultiblend, solverSolution, null, modelDimensionData.PricesCacheBySiteAndPriceListId, modelDimensionData.IngredientPricelistId, priceFactor, unitUnitPriceConverter, modelDimensionData.RecipeMultiblendMaterialPricesHelper, inParallel, (x, y) => x.FormulaProjectFormula.Price = y / priceFactor);
                        }
                    }

                    // An infeasible first pass records an error, clears all three values and the
                    // singleblend dirty flag, and skips the global constraints; a null solution,
                    // when the pass did not run, goes to the else branch.
                    if (solverSolution != null && solverSolution.Status == SolverStatus.Infeasible)
                    {
                        result.GlobalResult = new TokenWithParameters(BestmixToken.ErrMsg_Multiblend_OptimizeSingleblendInfeasible);
                        result.SingleblendObjectiveValue = result.MultiblendObjectiveValue = result.MultiblendPrice = null;
                        _sharedState.ChangeManagement.SolverStatus.ClearDirty(MultiblendSolverStatus.Singleblend);
                    }
                    else
                    {
                        // Stays null when the first pass did not run.
                        result.SingleblendObjectiveValue = solverSolution?.ObjectiveValue();
                        var globalSolverModel = new SolverSubModel(solverModel, 1);

                        if (addObjectiveAsConstraint)
                        {
                            CreateObjectiveConstraint(solverModel, globalSolverModel.SolverMatrix);
                        }

                        // Shared-state containers start fresh and are filled dimension by
                        // dimension through CreateConsumptionConstraints.
                        _sharedState.GlobalConstraintsAsConstraint = new Dictionary<SolverVariable, SolverConstraint>();
                        _sharedState.GlobalConsumptionMaterialDatas = new List<MultiblendOptimizerGlobalConsumptionMaterialData>();
                        var binVariables = new List<SolverVariable>();
                        // maxDimensionForecast sums the forecasts of all dimensions and bounds the
                        // global bin constraints.
                        var maxDimensionForecast = 0d;
                        var formulaCount = formulas.Count;

                        foreach (var modelDimensionData in formulas)
                        {
                            // With transfer, a dimension's forecast also counts all later
                            // dimensions: forecasts 100, 200 and 300 give 600, 500 and 300, while
                            // maxDimensionForecast reaches 600 either way.
                            var dimensionForecast = modelDimensionData.ProjectFormulas.Sum(x => x.ForecastWithEvaporation);
                            maxDimensionForecast += dimensionForecast;
                            if (_recipeMultiblend.CalculateWithTransfer)
                            {
                                for (var dimIdx = formulas.IndexOf(modelDimensionData) + 1; dimIdx < formulaCount; ++dimIdx)
                                {
                                    dimensionForecast += formulas[dimIdx].ProjectFormulas.Sum(x => x.ForecastWithEvaporation);
                                }
                            }

                            timer.IntermediateResult("MultiblendOptimizer.OptimizeMultiblend creating global constraints");
                            // Returns the bin variables of this dimension; an error it records
                            // ends the loop before its data is added to the global list.
                            binVariables.AddRange(await CreateConsumptionConstraints(solver, optimizer, solverModel, globalSolverModel, _sharedState.ExternalConstraintsById, modelDimensionData.DimensionId, modelDimensionData.MappedDimensionId, modelDimensionData.NotAvailableMaterials, modelDimensionData.FixedAmountsMaterials, modelDimensionData.FixedConsolidatedAmountsMaterials, modelDimensionData.MaterialConsumptionConstraints, modelDimensionData.MaterialMarketConstraints, modelDimensionData.MaterialStockConstraints, modelDimensionData.MaterialContractStockConstraints, modelDimensionData.ContractMaterialConstraints, _recipeMultiblend.MaterialMarketTransferConstraints, _recipeMultiblend.MaterialStockTransferConstraints, modelDimensionData.StockDataByMaterialTypedIdAndSiteIdAndDimensionId, modelDimensionData.ContractStockDataByMaterialTypedIdAndSiteIdAndDimensionId, modelDimensionData.ConsolidatedMaterialConstraints, modelDimensionData.InternalMaterialConstraints, modelDimensionData.ExternalMaterialConstraints, dimensionForecast, modelDimensionData.GlobalConsumptionMaterialDatas, modelDimensionData.FormulaIngredientDatas, subOptimal, maxCost, solverVariablesCurrentSolution, _sharedState.GlobalConstraintsAsConstraint, result));
                            timer.IntermediateResult("MultiblendOptimizer.OptimizeMultiblend creating global constraints done");
                            if (result.GlobalResult != null)
                                break;

                            _sharedState.GlobalConsumptionMaterialDatas.AddRange(modelDimensionData.GlobalConsumptionMaterialDatas);
                        }


                        // Cross-dimension constraints are built only after every dimension
                        // succeeded, using the combined global consumption data.
                        if (result.GlobalResult == null)
                            await CreateConsumptionDimensionConstraints(optimizer, solverModel, globalSolverModel, formulas, _recipeMultiblend.MaterialMarketConstraints, _recipeMultiblend.MaterialConstraints, _recipeMultiblend.MaterialStockConstraints, _recipeMultiblend.ConsolidatedMaterialConstraints, _recipeMultiblend.ExternalMaterialConstraints, _sharedState.GlobalConsumptionMaterialDatas, _sharedState.ExternalConstraintsById, subOptimal, maxCost, solverVariablesCurrentSolution, _sharedState.GlobalConstraintsAsConstraint, notToUseMaterialsMultiDimension, inParallel, result);

                        // Global bins use site -1 for both filter and mapping, so all sites
                        // collapse into one, bounded by the total forecast.
                        if (result.GlobalResult == null)
                            binVariables.AddRange(await CreateBinConstraints(solverModel, globalSolverModel, -1, -1, _recipeMultiblend.MaterialMarketConstraints, _recipeMultiblend.MaterialConstraints, _recipeMultiblend.InternalMaterialConstraints, maxDimensionForecast, _sharedState.GlobalConsumptionMaterialDatas, new List<MultiblendFormulaIngredientData>(), siteId1 => siteId1 == -1, (siteId) => -1, null, optimizer));

                        if (result.GlobalResult == null)
                        {
                            // The global sub model must be committed before solving; a sub-optimal
                            // run then sets the objective again on the committed model.
                            solverModel.CommitSubModel(globalSolverModel);
                            if (subOptimal)
                            {
                                optimizer.SetObjective(solverModel);
                            }

                            result.IsBinOptimization = binVariables.Any();
                            // Alternative solutions stay on only when bin variables exist, and the
                            // solver is told which variables should differ between solutions.
                            _showAlternativeSolutions &= result.IsBinOptimization;
                            if (_showAlternativeSolutions)
                            {
                                solver.SetVariablesDifferentSolutions(binVariables);
                            }

                            if (result.GlobalResult == null)
                            {
                                // Solve gets the original options string; the third argument is
                                // true exactly when no alternative solutions are wanted.
                                solverSolution = Solve(solverModel, optimizationSolverOptions, !_showAlternativeSolutions, timer);
                            }

                            // Set after solving, and even when Solve was skipped, so the objective
                            // is scaled back with the same factor as prices.
                            solverModel.ObjectiveFactor = priceFactor;
                        }

                        if (result.GlobalResult == null)
                        {
                            _sharedState.SolverSolution = solverSolution;
                            // Only a solution that is not infeasible loads sensitivity and marks
                            // the run as optimized.
                            if (solverSolution.Status == SolverStatus.Infeasible)
                            {
                                result.GlobalResult = new TokenWithParameters(BestmixToken.ErrMsg_Multiblend_OptimizeInfeasible);
                                result.MultiblendObjectiveValue = result.MultiblendPrice = null;
                            }
                            else
                            {
                                LoadSensitivity(calculateSensitivity ?? CalculateSensitivity());
                                isOptimized = true;
                            }
                        }

                        globalSolverModel = null;
                        binVariables = null;
                    }

                    // Optimal means no global error, or only the sub-optimal token, and no formula
                    // errors.
                    isOptimal = (result != null) && (result.GlobalResult == null || result.GlobalResult.Token == BestmixToken.ErrMsg_OptimizeSubOptimal.Name) && !result.FormulaErrors.Any();
                }

                // Price read-back needs a single solution; with ignored bin allocation a clean
                // result is marked sub-optimal, which later sets the Suboptimal status.
                if (!_showAlternativeSolutions && isOptimized)
                {
                    GetSolutionPrice(solverSolution, maxCost, solverVariablesCurrentSolution, result);

                    if (ignoreBinAllocation && result.GlobalResult == null)
                    {
                        result.GlobalResult = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeSubOptimal);
                    }
                }

                // Read-back runs in selection order; entries without project formulas, such as
                // those never prepared, are skipped.
                foreach (var modelDimensionData in formulas)
                {
                    if (modelDimensionData.ProjectFormulas == null)
                        continue;

                    var formulaDimensionData = await GetDimensionData(modelDimensionData.DimensionId);

                    var projectFormulas = GetFormulas(modelDimensionData.ProjectFormulas, modelDimensionData.DimensionId);

                    if (isOptimized)
                    {
                        var optimizableFormulas = GetOptimizableFormulas(projectFormulas);
                        var multiblendFormulas = GetMultiblendFormulas(optimizableFormulas);

                        // Stores the ingredient data from model building so that later includes
                        // handling of this dimension can use it.
                        formulaDimensionData.RecipeMultiblendDimensionOptimizationData.FormulaIngredientDatasIncludes = modelDimensionData.FormulaIngredientDatas;

                        if (!_showAlternativeSolutions)
                        {
                            // GetSolution writes the solved values into the formulas; a formula
                            // error clears both flags, which also affects the dimensions that
                            // follow and the final project status.
                            await GetSolution(timer, solverModel, optimizer, solverSolution, modelDimensionData.ConsolidatedMaterialConstraints, modelDimensionData.ExternalMaterialConstraints, solverVariablesCurrentSolution, _sharedState.GlobalConstraintsAsConstraint, priceFactor, unitUnitPriceConverter, modelDimensionData.RecipeMultiblendMaterialPricesHelper, inParallel, optimizableFormulas, multiblendFormulas, modelDimensionData.GlobalConsumptionMaterialDatas, modelDimensionData.MappedDimensionId, formulaDimensionData, subOptimal, calculateSensitivity ?? CalculateSensitivity(), calculateLocalSensitivity ?? CalculateSensitivity(), updateRecipes, result);
                            if (result.FormulaErrors.Any())
                            {
                                // Infeasible
                                isOptimized = isOptimal = false;
                            }

                            // Successful dimensions get their statuses from the solution, while in
                            // any other case every multiblend formula of the dimension is marked
                            // Infeasible.
                            if (isOptimal)
                            {
                                SetFormulasOptimizationStatus(modelDimensionData.MappedDimensionId, formulaDimensionData);
                            }
                            else
                            {
                                // Formula is not optimized --> status: FormulaOptimizationStatus.Infeasible
                                GetMultiblendFormulas(projectFormulas)
                                    .ForEach(x => x.FormulaProjectFormula.OptimizationStatusName = BestmixFormulaOptimizationStatus.Infeasible.Name);
                            }
                        }
                    }

                    // Included availabilities are filled only for error-free runs, into the table
                    // built before the dimension loop.
                    if ((result.GlobalResult == null) && !result.FormulaErrors.Any())
                    {
                        DetermineIncludedMaterialAvailabilities(modelDimensionData.DimensionId, modelDimensionData.MappedDimensionId, modelDimensionData.NotAvailableMaterials, availabilityIncludes, formulaDimensionData.Formulas);
                    }

                    // Cleanup runs for every prepared dimension, whatever the outcome.
                    CleanupFormulaData(projectFormulas);

                    formulaDimensionData = null;
                    projectFormulas = null;
                }

                // The cross-dimension solution is read only after the per-dimension read-back, and
                // only for a single optimized solution.
                if (!_showAlternativeSolutions && isOptimized)
                {
                    GetMultiDimensionGlobalSolution(optimizer, solverModel, solverSolution, calculateSensitivity ?? CalculateSensitivity());
                }

                // External consumption is calculated whether or not the run succeeded.
                RecipeMultiblendCalculateMaterialConsumptionsHelper.CalculateExternalConsumption(_recipeMultiblend, _sharedState.ExternalConstraintsById);

                if (isOptimal)
                {
                    // The sub-optimal token sets a Suboptimal status, anything else an Optimal
                    // one, and either way the multiblend dirty flag is cleared.
                    _sharedState.ProjectOptimizationStatus = result.GlobalResult?.Token == BestmixToken.ErrMsg_OptimizeSubOptimal.Name ? BestmixFormulaOptimizationStatus.Suboptimal : BestmixFormulaOptimizationStatus.Optimal;
                    _sharedState.ChangeManagement.SolverStatus.ClearDirty(MultiblendSolverStatus.Multiblend);
                    // The solver is freed for rebuild only when requested and when no alternative
                    // solutions must stay navigable.
                    if (freeSolverAfterOptimization && !_showAlternativeSolutions)
                    {
                        EnsureSolverStatusRebuild();
                    }
                }
                else
                {
                    // A failed or non-optimal run always forces a solver rebuild.
                    _sharedState.ProjectOptimizationStatus = BestmixFormulaOptimizationStatus.Infeasible;
                    EnsureSolverStatusRebuild();
                }

                // A sub-optimal run with no alternatives clears state at the end, just as at the
                // start.
                if (subOptimal && !_showAlternativeSolutions)
                {
                    CleanUp();
                }
            }
        }
        catch (NorrorelException exp) when (exp.Code == NorrorelExceptionCode.GurobiOptimization)
        {
            // This exception code is rethrown unchanged, so it skips the GlobalResult conversion
            // and the final sensitivity update.
            throw;
        }
        catch (NorrorelException exp)
        {
            // Any other NorrorelException becomes the global result message, and the partly filled
            // result is still returned.
            result.GlobalResult = new TokenWithParameters(exp.Message);
        }

        // Reached after normal completion and after a handled exception, so the flag reflects the
        // setting used for this call.
        _sharedState.SensitivityCalculated = calculateSensitivity ?? CalculateSensitivity();

        return result;
    }
}
