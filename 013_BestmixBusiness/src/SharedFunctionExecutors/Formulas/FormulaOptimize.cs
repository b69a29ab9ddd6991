/*
 * Optimizes one formula, either a recipe or a ration, for the optimize shared function. It reads
 * the argument JSON and rejects formulas that cannot be optimized. Then it either lets an
 * optimization equation do the work or solves the formula itself through OptimizeFormula. For
 * recipes, that solver pass can be followed by a cost-constraint relaxation loop, or by a series
 * of evaluation re-optimizations that each store a price in the formula's parameter values.
 * Evaluation runs back up the solution and restore it afterwards. Normal runs recalculate amounts,
 * weights, analysis and prices, persist the optimization status, and attach an optional snapshot
 * and a JSON result.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Bestmix.Business.Calculation;
using Bestmix.Business.Equations;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Customer;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Equations;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Optimization.Solvers;
using Bestmix.Business.SharedFunctionExecutors.Common;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

/// <summary>
/// The attribute binds this executor to the FormulaOptimize shared function. Every step below reads
/// and changes the same Entity in place, so the order of the steps matters.
/// </summary>
[ExecutesSharedFunction(nameof(SharedFunction.FormulaOptimize))]
public sealed class FormulaOptimize : BestmixSharedFunctionExecutor<Formula>
{
    /// <inheritdoc />
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // Because of the using declaration, the timer is disposed on every exit from Execute,
        // including the two early failure returns.
        using var sw = new StopWatchTimer("FormulaOptimize END");
        sw.IntermediateResult($"FormulaOptimize START");

        // Every switch for this run comes from this deserialized argument, including the
        // optimization type, the snapshot flag, the equation flags and the override units.
        var arg = args.Json.FromJson<FormulaOptimizeArg>();
        var takeSnapshot = arg.TakeSnapShot;
        // A cache handed in by the caller takes priority. Only when none is passed does the
        // formula's own cache from its related data get used.
        var cache = args.PassThroughObject as FormulaCache;
        bool alwaysSetPreviousSolution = arg.AlwaysSetPreviousSolution;
        bool alwaysSavePreviousSolution = arg.AlwaysSavePreviousSolution;
        bool fromEquation = arg.FromEquation;
        if (cache == null) cache = Entity.FormulaRelatedData.FormulaCache;
        var formulaOptimizationHelper = new FormulaOptimizationHelper(BusinessServices);
        // A non-null token means the formula cannot be optimized for the requested type. The
        // entity is marked Infeasible before the failure returns, so its status agrees with the
        // response.
        var errorToken = await formulaOptimizationHelper.IsOptimizable(Entity, arg.OptimizationType);
        if (errorToken != null)
        {
            Entity.OptimizationStatus = BestmixFormulaOptimizationStatus.Infeasible;
            return FunctionResponse.Fail(errorToken);
        }

        sw.IntermediateResult($"FormulaOptimize recipeConstraintsValidator.Validate done");

        // This starts as a plain success. The branches below may replace it, and the result JSON
        // is attached at the end only when it is still a success and a result was built.
        var returnOk = FunctionResponse.Ok();
        // This stays null when no branch builds a result, which includes every
        // evaluation-constraint run, so those runs return without JSON.
        FormulaOptimizeResult? formulaOptimizeResult = null;
        // This is reported back to the caller as RunEvaluationEquation once the run is finished.
        var runEquation = false;

        bool containsPhytase;
        // SelectMany flattens the material constraints of every included sub-formula, so a phytase
        // constraint on the formula itself or on any sub-formula counts.
        if (Entity.MaterialConstraints.Any(x => x.IsPhytase) || Entity.IncludedSubFormulas.SelectMany(x => x.MaterialConstraints, (x, y) => y).Any(x => x.IsPhytase))
        {
            containsPhytase = true;
        }
        else
        {
            containsPhytase = false;
        }
        if (containsPhytase)
        {// for now just clear the cache when phytase is changed
            // Setting IngredientsCache to null makes the ingredient data get built again rather
            // than reused whenever a phytase constraint is present.
            Entity.IngredientsCache = null;
        }
        var formulaHelper = new FormulaHelper(BusinessServices);
        var formulaCalculateCompositionAmountsHelper =
            new FormulaCalculateCompositionAmountsHelper(BusinessServices, formulaHelper);

        // if the previous solution has to be set 
        if (arg.OptimizationType.IsEvaluationConstraints() == false && alwaysSetPreviousSolution &&
            Entity.OptimizationStatusName != BestmixFormulaOptimizationStatus.Infeasible.Name)
        {
            var formulaPreviousSolutionHelper = new FormulaPreviousSolutionHelper(BusinessServices);
            await formulaPreviousSolutionHelper.SetPreviousSolution(Entity, formulaCalculateCompositionAmountsHelper);
            if (alwaysSavePreviousSolution)
            {
                // Included sub-formulas whose composition state is Manual or Fixed are left out.
                // All other included sub-formulas are flagged as changed so that their previous
                // solution is saved with them.
                var subFormulasTypedIds =
                    Entity.IncludedSubFormulas.Where(x => x.CompositionStateIncName != BestmixFormulaCompositionState.Manual.Name && 
                                                          x.CompositionStateIncName != BestmixFormulaCompositionState.Fixed.Name)
                        .Select(x => x.GetTypedId());
                Entity.SetChangedSubFormulas(subFormulasTypedIds, false, $"{nameof(Execute)}");
            }
        }
        
        // When this becomes true, the whole solver block below is skipped and only the final
        // snapshot and result steps run.
        var optimizedByEquation = false;

        // The equation path needs all four conditions: a standard optimization type, an
        // optimization equation id, the UseEquations feature, and Update permission on that
        // equation. If any of them fails, control moves to the evaluation-equation branch or to
        // the solver.
        if (arg.OptimizationType.IsStandard() && Entity.OptimizationEquationId is not null &&
            Permissions.HasFeature(BestmixFeature.UseEquations) &&
            await BusinessServices.SecurityManager.HasEntityPermission(Entity.OptimizationEquationId.Value,
                BestmixDomainType.Equation, EntityPermission.Update))
        {
            var executeFormulaEquationHelper =
                await ExecuteFormulaEquationHelper.BuildExecuteFormulaEquationHelper(BusinessServices);
            // The optimization equation runs in the Optimization context, and it is this equation,
            // not the solver below, that produces the solution.
            var formulaEquationResult =
                await executeFormulaEquationHelper.Execute(Entity,
                    new EquationContextMap().AddEquationIdWithContext(Entity.OptimizationEquationId,
                        BestmixEquationContext.Optimization.Name), false, false, false);

            // A failed equation run ends Execute at once with the equation's failure reason. No
            // recalculation, sequencing or snapshot happens in that case.
            if (formulaEquationResult.IsFailed)
                return FunctionResponse.Fail(formulaEquationResult.FailureReason);

            // The outcome is read back from the status the equation left on the entity. Infeasible
            // and Suboptimal each become a token. In every other case errorToken is still null,
            // because a non-null token from IsOptimizable already returned earlier.
            if (Entity.OptimizationStatusName == BestmixFormulaOptimizationStatus.Infeasible.Name)
            {
                errorToken = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeInfeasible);
            }
            else if (Entity.OptimizationStatusName == BestmixFormulaOptimizationStatus.Suboptimal.Name)
            {
                errorToken = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeSubOptimal);
            }

            // formulaEquationResult cannot be null here, since IsFailed was just read from it, so
            // the null-conditional operators simply pass its lists through.
            formulaOptimizeResult = new FormulaOptimizeResult(errorToken,
                formulaEquationResult?.SubOptimalFormulas, formulaEquationResult?.FormulaInfeasibleConstraintRows);

            returnOk = FunctionResponse.Ok();
            optimizedByEquation = true;
            sw.IntermediateResult(
                $"FormulaOptimize ExecuteEquation FE optimizationEquation with id {Entity?.OptimizationEquationId} done");
        }
        else if (arg.OptimizationType.IsEvaluationConstraints() == false && Entity.EvaluationEquationId is not null
                 && arg.AutomaticRunEvaluationEquation && Entity.ExecuteEvaluationBeforeOptimize &&
                 Permissions.HasFeature(BestmixFeature.UseEquations) &&
                 await BusinessServices.SecurityManager.HasEntityPermission(Entity.EvaluationEquationId.Value,
                     BestmixDomainType.Equation, EntityPermission.Update))
        {
            // Only do this if the formula was not calculated before
            Entity.ExecuteEvaluationBeforeOptimize = false;

            // The evaluation equation runs through the FormulaExecuteEquation shared function in
            // the Evaluation context, with the entity's RecalculateTotalTo100Percent setting.
            // optimizedByEquation stays false, so the solver still runs afterwards.
            var result = await ExecuteSharedFunction(SharedFunction.FormulaExecuteEquation, Entity,
                new FormulaExecuteEquationArg(new EquationContextMap().AddEquationIdWithContext(Entity.EvaluationEquationId,
                        BestmixEquationContext.Evaluation.Name),
                    false, false, Entity.RecalculateTotalTo100Percent));


            // intermediate results of the formula do not need to be reset, because after the created formula is not saved. And the original formula come from the server so that one is correct from the start.
            Entity.IngredientsCache = null;
            sw.IntermediateResult($"FormulaOptimize ExecuteEquation FE EvaluationEquation with id {Entity?.EvaluationEquationId} done");
        }

        if (!optimizedByEquation)
        {
            if (cache == null) cache = Entity.FormulaRelatedData.FormulaCache;

            var formulaOptimizer = new FormulaOptimizer(BusinessServices);

            // The options come from the linear or the non-linear single-blend setting, matching
            // the solver kind picked for this formula. A null setting becomes an empty string.
            string optimizationSolverOptions = "";
            SolverKind solverKind;
            if (SolverHelper.IsNonLinear(BusinessServices, Entity))
            {
                solverKind = SolverHelper.GetNonLinearSolverKind(BusinessServices.ApplicationSettings);

                optimizationSolverOptions = BusinessServices.ApplicationSettings.SingleblendNonLinearOptimizationSolverOptions ?? "";
            }
            else
            {
                solverKind = SolverHelper.GetLinearSolverKind(BusinessServices.ApplicationSettings);

                optimizationSolverOptions = BusinessServices.ApplicationSettings.SingleblendLinearOptimizationSolverOptions ?? "";
            }
            
            // The options string is passed by ref, so this call may change
            // optimizationSolverOptions before it is handed to the optimizer.
            SolverHelper.GetStringSolverOption("solver", ref optimizationSolverOptions);
            var solver = SolverHelper.GetSolver(solverKind);
            // A fresh composition helper is built here. The ingredient analysis is derived from
            // the formula's constraints and the cache chosen above, and every later solve reuses
            // it except the overlay pass.
            formulaCalculateCompositionAmountsHelper =
                new FormulaCalculateCompositionAmountsHelper(BusinessServices, formulaHelper);
            var analysis =
                await formulaCalculateCompositionAmountsHelper.GetIngredientAnalysisFromConstraints(Entity, cache);

            var externalConstraints =
                await BusinessServices.DomainObjectCache.Cache<ExternalConstraint>(true);
            var nutrients = await BusinessServices.DomainObjectCache.Cache<Nutrient>(true);
            MaterialDiscountsCollection? materialDiscounts = default;
            // Discounts are looked up only for a Ration whose CustomerId is not -1. In every other
            // case materialDiscounts stays null, and the optimizer gets none.
            if (Entity is Ration && Entity.CustomerId != -1)
            {
                materialDiscounts = Entity.FormulaRelatedData?.MaterialDiscountsForFormulaCustomer;
            }
            Dictionary<ICanOptimize, FormulaOptimizationHelper.FormulaSolution>? backedUpSolution = null;

            // Evaluation-constraint runs solve the formula several times over. The solution is
            // therefore backed up here and restored after those passes, so the amounts from them
            // are not kept on the entity.
            if (arg.OptimizationType.IsEvaluationConstraints())
            {
                backedUpSolution = formulaOptimizationHelper.BackupSolution(Entity);
            }

            // Only this first pass receives these lists. They are later turned into the
            // infeasible-constraint rows of the result.
            var subOptimalFormulas = new List<NorrorelTypedId>();
            var subOptimalConstraints = new List<SubOptimalConstraint>();
            // The first pass uses the default switches: production parameters and min-max
            // restrictions are applied, no limit type is excluded, and the swing setting comes
            // from the argument.
            errorToken = await OptimizeFormula(formulaOptimizer, solver, arg, externalConstraints, nutrients, analysis,
                optimizationSolverOptions, materialDiscounts, subOptimalFormulas, subOptimalConstraints);

            sw.IntermediateResult($"FormulaOptimize formulaOptimizer.Optimize done");

            // Follow-up passes run only for a Recipe, and only when the first pass returned no
            // token or a token whose Token is null.
            if (Entity is Recipe && errorToken?.Token is null)
            {
                if (arg.OptimizationType.IsCostConstraints())
                {
                    errorToken = await CostConstraintOptimization(sw, formulaOptimizer, solver, arg, externalConstraints,
                        nutrients, analysis, optimizationSolverOptions, materialDiscounts);
                }
                else if (arg.OptimizationType.IsEvaluationConstraints())
                {
                    await EvaluationConstraintOptimization(sw, errorToken, formulaOptimizer, solver, arg,
                        externalConstraints, nutrients, analysis, optimizationSolverOptions, materialDiscounts,
                        formulaCalculateCompositionAmountsHelper, formulaOptimizationHelper, cache);
                }
            }

            if (arg.OptimizationType.IsEvaluationConstraints())
            {
                // backedUpSolution is always set here, because the same condition assigned it
                // before the first pass.
                formulaOptimizationHelper.RestoreSolution(Entity, backedUpSolution!);
            }

            // For normal runs, the derived values are rebuilt in a fixed order: the evaporation
            // factor, then visual amounts, then rounded weights, sensitivity, analysis and prices.
            // Each step reads what the previous steps wrote on the entity.
            if (arg.OptimizationType.IsEvaluationConstraints() == false)
            {
                await formulaHelper.SetEvaporationFactor(Entity, Entity, cache, false, true);
                await formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsFormulaAndSubRecipes(Entity);
                sw.IntermediateResult(
                    $"FormulaOptimize CalculateVisualAmountsFormulaAndSubRecipes done");
                await formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsMain(Entity, cache, true);
                sw.IntermediateResult($"FormulaOptimize CalculateVisualAmountsMain done");
                await formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsExternalSumFormula(Entity);

                var formulaCalculateProductionPropertiesHelper =
                    new FormulaCalculateProductionPropertiesHelper(BusinessServices, Entity, Entity);
                // ApplyProductionParameters exists only on RecipeBase. For any other formula type,
                // null is passed.
                await formulaCalculateProductionPropertiesHelper.CalculateRoundedWeights(
                    (Entity as RecipeBase)?.ApplyProductionParameters);
                sw.IntermediateResult($"FormulaOptimize CalculateRoundedWeights done");

                if (arg.CalculateVisualSensitivity)
                {
                    await new FormulaCalculateVisualSensitivityHelper(BusinessServices).CalculateVisualSensitivity(Entity);
                    sw.IntermediateResult($"FormulaOptimize CalculateVisualSensitivity done");
                }

                await formulaHelper.CalculateAnalysis(Entity, cache,
                    FormulaHelper.CalculateAnalysisMode.Needed);
                sw.IntermediateResult($"FormulaOptimize CalculateAnalysis done");

                // Prices are calculated in the override currency and override price weight unit
                // from the argument, and the steps after this see the new prices.
                await new FormulaCalculatePricesHelper(BusinessServices, arg.OverrideCurrencyId,
                    arg.OverridePriceWeightUnitId).CalculatePrices(Entity);

                sw.IntermediateResult($"FormulaOptimize update price data and calculate prices done");

                var weightedMinMaxNutrientConstraintsHelper =
                    new FormulaCalculatedMinMaxNutrientConstraintsHelper(BusinessServices);
                // Rations get calculated min-max values when the setting is on, and recipes have
                // theirs set to null. A ration with the setting off keeps whatever values it
                // already had.
                if (BusinessServices.ApplicationSettings.RationCalculateConstraintsForSubrecipes &&
                    Entity.GetTypedId().IsRation())
                {
                    weightedMinMaxNutrientConstraintsHelper.CalculateMinMax(Entity, nutrients,
                        BusinessServices.ApplicationSettings.SystemNutrientDryMatterId, arg.OptimizationType);
                }
                else if (Entity.GetTypedId().IsRecipe())
                {
                    FormulaCalculatedMinMaxNutrientConstraintsHelper.SetCalculatedMinMaxToNull(
                        Entity as Recipe);
                }

                // A sub-optimal token persists Suboptimal, and any other token persists
                // Infeasible. Infeasible and sub-optimal tokens still produce a successful
                // response carrying constraint rows. Any other token, for example one returned by
                // the cost relaxation, produces a failure response instead.
                if (errorToken is not null)
                {
                    Entity.OptimizationStatusPersisted = errorToken.Token ==
                                                         BestmixToken.ErrMsg_OptimizeSubOptimal.Name
                        ? BestmixFormulaOptimizationStatus.Suboptimal
                        : BestmixFormulaOptimizationStatus.Infeasible;
                    if (errorToken.Token == BestmixToken.ErrMsg_OptimizeInfeasible.Name ||
                        errorToken.Token == BestmixToken.ErrMsg_OptimizeSubOptimal.Name)
                    {
                        var formulaInfeasibleConstraintRows =
                            new FormulaInfeasibleConstraintsHelper().CreateFormulaInfeasibleConstraintRows(Entity,
                                subOptimalConstraints, arg.FormulaNoRelaxConstraints);

                        formulaOptimizeResult = new FormulaOptimizeResult(errorToken, subOptimalFormulas,
                            formulaInfeasibleConstraintRows);

                        returnOk = FunctionResponse.Ok();
                    }
                    else
                    {
                        returnOk = FunctionResponse.Fail(errorToken);
                    }
                }
                else
                {
                    // With no token, the status becomes Optimal and the sub-optimal markers are
                    // reset, but only on this entity. An empty result is still built so that
                    // RunEvaluationEquation reaches the caller.
                    Entity.OptimizationStatusPersisted = BestmixFormulaOptimizationStatus.Optimal;
                    // Reset suboptimal attributes
                    formulaHelper.ResetSubOptimal(new List<Formula>(1) { Entity });

                    formulaOptimizeResult = new FormulaOptimizeResult(null, null, null);
                    returnOk = FunctionResponse.Ok();
                }

                // OptimizationStatus is copied from the persisted status so that the two values
                // agree when the response is returned.
                Entity.OptimizationStatus = Entity.OptimizationStatusPersisted;

                // Follow-up equations run only after an optimal or sub-optimal result, and only
                // when the argument asks for them. runEquation becomes true only if an evaluation
                // equation exists and automatic evaluation was requested.
                if (errorToken is null || errorToken.Token == BestmixToken.ErrMsg_OptimizeSubOptimal.Name)
                {
                    if (arg.ExecuteEvaluationEquationAfter)
                    {
                        await formulaHelper.RunEquations(Entity, arg.AutomaticRunEvaluationEquation,
                        arg.AutomaticRunFinancialEquation);
                        runEquation = Entity.EvaluationEquationId is not null && arg.AutomaticRunEvaluationEquation;
                    }
                }
            }

            //Dispose solver but keep orig formula
            formulaOptimizer = null;
            optimizationSolverOptions = null;
            solver = null;
            analysis = null;
            externalConstraints = null;
            nutrients = null;
            materialDiscounts = null;
            backedUpSolution = null;
            subOptimalFormulas = null;
            subOptimalConstraints = null;
        }

        // These last steps apply to non-evaluation runs on both the equation path and the solver
        // path.
        if (arg.OptimizationType.IsEvaluationConstraints() == false)
        {
            if (Entity.OptimizationStatusName != BestmixFormulaOptimizationStatus.Infeasible.Name)
            {
                // Material constraint sequences are set on the formula together with all of its
                // included sub-formulas, but not when the status is Infeasible.
                formulaHelper.SetMaterialConstraintsSequence(new List<Formula>() { Entity }
                    .Concat(Entity.IncludedSubFormulas).ToList(), false);
            }

            // The snapshot permission checked depends on the entity: Recipe uses the recipe
            // function permission, and anything else uses the ration one.
            if (takeSnapshot & Entity.OptimizationStatusName != BestmixFormulaOptimizationStatus.Infeasible.Name &&
                Permissions.HasFunctionPermission(Entity is Recipe
                    ? BestmixFunctionPermission.RecipeFunction_SetSnapshot
                    : BestmixFunctionPermission.RationFunction_SetSnapshot))
            {
                // Just set the snapshot if that is asked for and the formula was not infeasible
                await ExecuteSharedFunction(SharedFunction.FormulaSetSnapshot, Entity,
                    new FormulaSetSnapshotArg(false, false, null));
                sw.IntermediateResult($"FormulaOptimize FormulaSetSnapshot done");
            }

            // JSON is attached only to a successful response that has a result.
            // RunEvaluationEquation is copied into the result just before it is serialized.
            if (returnOk.Success && formulaOptimizeResult is not null)
            {
                formulaOptimizeResult.RunEvaluationEquation = runEquation;
                returnOk.WithJsonObject(formulaOptimizeResult);
            }
        }

        // In an evaluation-constraint run that did not fail early, returnOk is still a success.
        // Tokens from the evaluation passes surface only through the stored parameter prices.
        return returnOk;
    }

    /// <summary>
    /// Runs a relaxation loop on a recipe and returns null for any other formula type. If the first
    /// relaxation attempt relaxes nothing, the method returns null without solving again, whatever
    /// the earlier pass produced.
    /// </summary>
    private async Task<TokenWithParameters?> CostConstraintOptimization(
        StopWatchTimer sw,
        FormulaOptimizer formulaOptimizer,
        ISolver solver,
        FormulaOptimizeArg formulaOptimizeArg,
        List<ExternalConstraint> externalConstraints,
        List<Nutrient> nutrients,
        List<IngredientAnalysisValues> analysis,
        string optimizationSolverOptions,
        MaterialDiscountsCollection? materialDiscounts)
    {
        TokenWithParameters? errorToken = null;

        if (Entity is Recipe recipe)
        {
            // The helper is built from the recipe's material and nutrient cost constraint values
            // and the working data set's price weight unit factor.
            var relaxationHelper = new CostConstraintRelaxationHelper(ApplicationSettings, recipe,
                recipe.MaterialCostConstraintValues, recipe.NutrientCostConstraintValues,
                WorkingDataSet.PriceWeightUnit.Factor);

            int iteration = 0;
            try
            {
                bool isRelaxed;
                // Each iteration applies one relaxation and solves again only if something was
                // relaxed. For example, if the results are true, true, false, there are two
                // solves, the loop exits during iteration 3, and the token comes from the second
                // solve.
                do
                {
                    iteration++;
                    isRelaxed = relaxationHelper.ApplyCostConstraintRelaxation();

                    if (isRelaxed)
                    {

                        errorToken = await OptimizeFormula(formulaOptimizer, solver, formulaOptimizeArg,
                            externalConstraints, nutrients, analysis, optimizationSolverOptions, materialDiscounts,
                            applyProductionParameters: true);

                        sw.IntermediateResult(
                            $"{nameof(FormulaOptimize)} Reoptimized with relaxed restrictions (iteration {iteration})");
                    }
                } while (isRelaxed);

                sw.IntermediateResult($"FormulaOptimize relaxationHelper.ApplyCostConstraintRelaxation done");
            }
            finally
            {
                // The finally block puts the original cost constraint values back even if a solve
                // throws. The recipe keeps the solution from the last relaxed solve, but not the
                // relaxed constraint values.
                relaxationHelper.RestoreOriginalConstraints();
            }
        }

        return errorToken;
    }

    /// <summary>
    /// For a recipe, computes alternative prices, each with some restriction removed, and writes
    /// every price into Entity.ParameterValues under a parameter id taken from the application
    /// settings. A setting that returns no id is skipped. errorToken is a by-value parameter, so
    /// assigning to it here never changes the caller's token.
    /// </summary>
    private async Task EvaluationConstraintOptimization(
        StopWatchTimer sw,
        TokenWithParameters? errorToken,
        FormulaOptimizer formulaOptimizer,
        ISolver solver,
        FormulaOptimizeArg formulaOptimizeArg,
        List<ExternalConstraint> externalConstraints,
        List<Nutrient> nutrients,
        List<IngredientAnalysisValues> analysis,
        string optimizationSolverOptions,
        MaterialDiscountsCollection? materialDiscounts,
        FormulaCalculateCompositionAmountsHelper formulaCalculateCompositionAmountsHelper,
        FormulaOptimizationHelper formulaOptimizationHelper,
        FormulaCache cache
    )
    {
        // This is set by every pass that solves again with changed switches. If it is true, the
        // cost-constraint step first solves with the default switches so that relaxation starts
        // from the normal solution.
        var restoreSolution = false;
        if (Entity is Recipe recipe)
        {
            // if there isn't an evaluation optimization setting value.
            // this isn't running the optimization
            var applicationSettings = new ApplicationSettings(BusinessServices.Context);
            var evaluationOptimizationPriceUnitWeightId = applicationSettings.EvaluationOptimizationPriceUnitWeightId;
            var unitPriceConverter = await UnitConverterFactory.BuildUnitPriceConverter(BusinessServices);
            var currentSelectedPriceWeightUnit = new WorkingDataSet(BusinessServices.Context);
            var priceWeightUnitId = currentSelectedPriceWeightUnit.PriceWeightUnitId;
            // This is the price from the first pass, captured before any further solve; a missing
            // price becomes double.MaxValue. It is stored whenever the restriction being removed
            // is not in use, so removing it would not change the price.
            var optimalPrice = (double)(Entity.VisualTotalPriceOnProduct ?? double.MaxValue);

            {//singleblend
                var parameterId = GetEvaluationOptimizationSettingValue(applicationSettings,
                    BestmixApplicationSettingKey.EvaluationOptimization_Singleblend);
                if (parameterId is not null)
                {
                    // The single-blend price is the current price from the first pass, stored
                    // together with the token that came in.
                    SetEvaluationPrice(errorToken, parameterId.Value, unitPriceConverter, priceWeightUnitId, evaluationOptimizationPriceUnitWeightId);
                }
            }

            {//multiblend
                var parameterId = GetEvaluationOptimizationSettingValue(applicationSettings,
                    BestmixApplicationSettingKey.EvaluationOptimization_Multiblend);
                if (parameterId is not null)
                {
                    // The multi-blend entry is stored with an explicit null price and no token.
                    SetEvaluationPrice(((TokenWithParameters?)null), parameterId.Value, unitPriceConverter, priceWeightUnitId, evaluationOptimizationPriceUnitWeightId, price: null);
                }
            }

            {//withoutIntConstraints
                var parameterId = GetEvaluationOptimizationSettingValue(applicationSettings,
                    BestmixApplicationSettingKey.EvaluationOptimization_WithoutIntConstraints);
                if (parameterId is not null)
                {
                    // When the argument uses integer restrictions, the recipe is solved again with
                    // applyProductionParameters set to false, and that new price is stored.
                    // Otherwise the first-pass price is stored.
                    if (formulaOptimizeArg.UseIntegerRestrictions)
                    {
                        //recalculate without int constraints, and save the price
                        errorToken = await OptimizeFormula(formulaOptimizer, solver,
                            formulaOptimizeArg,
                            externalConstraints, nutrients, analysis, optimizationSolverOptions,
                            materialDiscounts, applyProductionParameters: false);


                        SetEvaluationPrice(errorToken, parameterId.Value, unitPriceConverter, priceWeightUnitId, evaluationOptimizationPriceUnitWeightId);
                        restoreSolution = true;
                    }
                    else
                    {
                        SetEvaluationPrice(((TokenWithParameters?)null), parameterId.Value, unitPriceConverter, priceWeightUnitId, evaluationOptimizationPriceUnitWeightId, price: optimalPrice);
                    }
                }
            }


            {//withoutSwing
                var parameterId = GetEvaluationOptimizationSettingValue(applicationSettings,
                    BestmixApplicationSettingKey.EvaluationOptimization_WithoutSwing);
                if (parameterId is not null)
                {
                    // Swing is in use when the argument's override says so, or, if there is no
                    // override, when the entity's SwingUseConstraints does. Only then is the
                    // recipe solved again with swing forced off.
                    if (formulaOptimizeArg.UseSwingConstraintsOverride ?? Entity.SwingUseConstraints)
                    {
                        //recalculate without swing, and save the price
                        errorToken = await OptimizeFormula(formulaOptimizer, solver,
                            formulaOptimizeArg,
                            externalConstraints, nutrients, analysis, optimizationSolverOptions,
                            materialDiscounts, applyProductionParameters: true, useSwingConstraintsOverride: false);

                        SetEvaluationPrice(errorToken, parameterId.Value, unitPriceConverter, priceWeightUnitId, evaluationOptimizationPriceUnitWeightId);
                        restoreSolution = true;
                    }
                    else
                    {
                        SetEvaluationPrice(((TokenWithParameters?)null), parameterId.Value, unitPriceConverter, priceWeightUnitId, evaluationOptimizationPriceUnitWeightId, price: optimalPrice);
                    }
                }
            }

            {//withoutMinMax
                var parameterId = GetEvaluationOptimizationSettingValue(applicationSettings,
                    BestmixApplicationSettingKey.EvaluationOptimization_WithoutMinMax);
                if (parameterId is not null)
                {
                    //recalculate without min-max, and save the price
                    errorToken = await OptimizeFormula(formulaOptimizer, solver,
                        formulaOptimizeArg,
                        externalConstraints, nutrients, analysis, optimizationSolverOptions,
                        materialDiscounts, applyProductionParameters: true, applyMaterialMinMaxRestrictions: false);

                    SetEvaluationPrice(errorToken, parameterId.Value, unitPriceConverter, priceWeightUnitId, evaluationOptimizationPriceUnitWeightId);
                    restoreSolution = true;
                }
            }
            {//without overlays
                var parameterId = GetEvaluationOptimizationSettingValue(applicationSettings,
                    BestmixApplicationSettingKey.EvaluationOptimization_WithoutOverlays);
                if (parameterId is not null)
                {
                    // AnalysisSiteIdOverride is set to -1 only long enough to rebuild the analysis
                    // and solve with it. The finally block puts the old value back even when the
                    // solve throws.
                    var oldAnalysisSiteIdOverride = Entity.AnalysisSiteIdOverride;
                    Entity.AnalysisSiteIdOverride = -1;
                    var analysisWithoutOverlays =
                        await formulaCalculateCompositionAmountsHelper.GetIngredientAnalysisFromConstraints(Entity, cache);
                    try
                    {
                        //recalculate without overlays, and save the price
                        errorToken = await OptimizeFormula(formulaOptimizer, solver,
                            formulaOptimizeArg,
                            externalConstraints, nutrients, analysisWithoutOverlays, optimizationSolverOptions,
                            materialDiscounts, applyProductionParameters: true);
                    }
                    finally
                    {
                        Entity.AnalysisSiteIdOverride = oldAnalysisSiteIdOverride;
                        restoreSolution = true;
                    }

                    // The price is read after the finally block, but it comes from the solve that
                    // used the analysis without overlays.
                    SetEvaluationPrice(errorToken, parameterId.Value, unitPriceConverter, priceWeightUnitId, evaluationOptimizationPriceUnitWeightId);
                }
            }

            // Only settings that carry both a limit type and a parameter id take part here. Each
            // of them is handled once, in the loop below.
            var evaluationOptimizationConstraints = applicationSettings
                .EvaluationOptimizationSettings.SettingValues
                .Where(x => x.LimitTypeId is not null && x.ParameterId is not null).ToList();

            if (evaluationOptimizationConstraints.Any())
            {
                // Append adds the recipe itself, so the check covers its own constraints and those
                // of its Free included sub-recipes.
                var formulasToOptimize = Entity.IncludedSubRecipes
                    .Where(x => x.CompositionStateIncName == BestmixFormulaCompositionState.Free.Name)
                    .Append<Formula>(Entity).ToList();

                foreach (var evaluationOptimizationSettingValue in evaluationOptimizationConstraints)
                {
                    // Suppose the settings name limit types A and B, and only A appears on any
                    // material or nutrient constraint. Then A triggers a solve that excludes A and
                    // stores the new price, while B stores optimalPrice.
                    if (formulasToOptimize.SelectMany(x => x.MaterialConstraints).Any(x =>
                            x.LimitTypeId == evaluationOptimizationSettingValue.LimitTypeId) ||
                        formulasToOptimize.SelectMany(x => x.NutrientConstraints).Any(x =>
                            x.LimitTypeId == evaluationOptimizationSettingValue.LimitTypeId))
                    {
                        errorToken = await OptimizeFormula(formulaOptimizer, solver,
                            formulaOptimizeArg,
                            externalConstraints, nutrients, analysis, optimizationSolverOptions,
                            materialDiscounts, applyProductionParameters: true,
                            excludedLimitTypeId: evaluationOptimizationSettingValue.LimitTypeId);

                        SetEvaluationPrice(errorToken, evaluationOptimizationSettingValue.ParameterId!.Value,
                            unitPriceConverter, priceWeightUnitId, evaluationOptimizationPriceUnitWeightId);
                        restoreSolution = true;
                    }
                    else
                    {
                        SetEvaluationPrice(((TokenWithParameters?)null), evaluationOptimizationSettingValue.ParameterId!.Value,
                            unitPriceConverter, priceWeightUnitId, evaluationOptimizationPriceUnitWeightId, price: optimalPrice);
                    }
                }
            }

            // The cost-constraint price also needs the CostConstraintOptimization feature. Without
            // that feature, no entry is written for it.
            if (Permissions.HasFeature(BestmixFeature.CostConstraintOptimization))
            {
                {//costConstraintOptimization
                    var parameterId = GetEvaluationOptimizationSettingValue(applicationSettings,
                        BestmixApplicationSettingKey.EvaluationOptimization_CostConstraintOptimization);
                    if (parameterId is not null)
                    {
                        if (restoreSolution)
                        {
                            //restore solution
                            errorToken = await OptimizeFormula(formulaOptimizer, solver,
                                formulaOptimizeArg,
                                externalConstraints, nutrients, analysis, optimizationSolverOptions,
                                materialDiscounts, applyProductionParameters: true);
                        }

                        // Relaxation runs only when the latest token, from the restoring solve or
                        // from the last earlier pass, has no Token. Either way, the price is then
                        // stored with whatever token remains.
                        if (errorToken?.Token is null)
                        {
                            errorToken = await CostConstraintOptimization(sw, formulaOptimizer, solver, formulaOptimizeArg, externalConstraints,
                                nutrients, analysis, optimizationSolverOptions, materialDiscounts);
                        }

                        SetEvaluationPrice(errorToken, parameterId.Value, unitPriceConverter, priceWeightUnitId, evaluationOptimizationPriceUnitWeightId);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the parameter id configured for the given evaluation setting. The callers skip that
    /// price when the result is null.
    /// </summary>
    private int? GetEvaluationOptimizationSettingValue(ApplicationSettings applicationSettings,
        NorrorelApplicationSettingKey bestmixApplicationSettingKey)
    {
        return EvaluationOptimizationHelper.GetEvaluationOptimizationSettingValue(applicationSettings,
            bestmixApplicationSettingKey);
    }

    /// <summary>
    /// Stores the entity's current visual total price, or double.MaxValue when it has none. It must
    /// therefore be called straight after the solve whose price it records.
    /// </summary>
    private void SetEvaluationPrice(
        TokenWithParameters? errorToken, int parameterId, UnitConverterPrice unitPriceConverter,
        int? priceWeightUnitId,
        int? evaluationOptimizationPriceUnitWeightId)
    {
        SetEvaluationPrice(errorToken, parameterId, unitPriceConverter, priceWeightUnitId,
            evaluationOptimizationPriceUnitWeightId,
            price: Entity.VisualTotalPriceOnProduct ?? double.MaxValue);
    }

    /// <summary>
    /// Hands the price, the token and both price weight unit ids to the helper along with the unit
    /// converter, which writes the value into Entity.ParameterValues.
    /// </summary>
    private void SetEvaluationPrice(
        TokenWithParameters? errorToken, int parameterId, UnitConverterPrice unitPriceConverter,
        int? priceWeightUnitId,
        int? evaluationOptimizationPriceUnitWeightId,
        double? price)
    {
        EvaluationOptimizationHelper.SetEvaluationPrice(
            errorToken, parameterId, unitPriceConverter,
            priceWeightUnitId,
            evaluationOptimizationPriceUnitWeightId,
            price,
            Entity.ParameterValues);
    }

    /// <summary>
    /// This is the single place where the argument is mapped onto FormulaOptimizer.Optimize, always
    /// with relative false, no slack material constraints and the entity's own prices. Optional
    /// parameters let a pass drop production parameters or min-max restrictions, exclude a limit
    /// type, or force swing. A null swing override falls back to the argument's value, and the
    /// sub-optimal lists are filled only when a caller supplies them.
    /// </summary>
    private Task<TokenWithParameters?> OptimizeFormula(FormulaOptimizer formulaOptimizer, ISolver solver,
        FormulaOptimizeArg formulaOptimizeArg, List<ExternalConstraint> externalConstraints, List<Nutrient> nutrients,
        List<IngredientAnalysisValues> analysis,
        string optimizationSolverOptions, MaterialDiscountsCollection? materialDiscounts,
        List<NorrorelTypedId>? subOptimalFormulas = null, List<SubOptimalConstraint>? subOptimalConstraints = null,
        bool applyProductionParameters = true, bool? useSwingConstraintsOverride = default,
        bool applyMaterialMinMaxRestrictions = true, int? excludedLimitTypeId = default)
    {
        return formulaOptimizer.Optimize(solver, Entity, formulaOptimizeArg.SubOptimal, relative: false,
            externalConstraints, nutrients,
            Entity.Prices, analysis, formulaOptimizeArg.OverrideCurrencyId,
            formulaOptimizeArg.OverridePriceWeightUnitId,
            slackMaterialConstraints: null, subOptimalFormulas, subOptimalConstraints,
            optimizationSolverOptions,
            formulaOptimizeArg.FormulaNoRelaxConstraints,
            formulaOptimizeArg.UseIntegerRestrictions,
            applyProductionParameters,
            applyMaterialMinMaxRestrictions,
            excludedLimitTypeId,
            useLocalLowerUpperLimits: formulaOptimizeArg.UseLocalLowerUpperLimits,
            useSwingConstraintsOverride ?? formulaOptimizeArg.UseSwingConstraintsOverride,
            materialDiscounts: materialDiscounts,
            optimizationType: formulaOptimizeArg.OptimizationType);
    }
}
