/*
 * Runs a multiblend optimization for a recipe multiblend entity, working on client-side shared
 * state that arrives as the function's pass-through object. Execute does one of three things: it
 * skips the run, it restarts a sub-optimal solve, or it calls Optimize. Optimize chooses between
 * one-by-one singleblend optimization followed by consumption planning and a full multiblend
 * optimization. Cost-constraint runs then loop relaxation and re-solving in
 * CostConstraintOptimization, while evaluation-constraint runs back up the entity and the formula
 * solutions, run what-if solves that each drop one kind of constraint, write the outcomes into
 * formula parameter values and restore the backup. Entity settings that are switched for a solve
 * are put back in finally blocks, and the caller receives Ok with the serialized result or Fail
 * with the global token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    /// <summary>
    /// Executor bound to the shared function of that name. Entity is the RecipeMultiblend the
    /// function runs on, and every method here reads and changes Entity and the shared state in
    /// place rather than working on copies.
    /// </summary>
    [ExecutesSharedFunction(nameof(SharedFunction.RecipeMultiblendOptimize))]
    public sealed class RecipeMultiblendOptimize : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        /// <summary>
        /// Site id treated as the global analysis site. The without-overlays evaluation step
        /// switches Entity.AnalysisSiteId to it for one solve, and an entity already on it is
        /// treated as having no overlays to remove.
        /// </summary>
        private const int GlobalSiteId = -1;

        /// <summary>
        /// Returns Ok with no payload when nothing needs solving again. It returns Ok with the
        /// serialized RecipeMultiblendOptimizationResult on success or on one of the accepted
        /// sub-optimal or infeasible tokens, and Fail with the global token for any other outcome.
        /// </summary>
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            // The shared state carries dimension data, change management and the solver model from
            // one call to the next, so without it there is nothing to optimize and the call stops
            // before any work.
            Ensure.NotNull(args.PassThroughObject, $"SharedFunction {SharedFunction.RecipeMultiblendOptimize} requires RecipeMultiblendSharedState");

            // Options such as OptimizationType, OneByOne, SubOptimal, the solver kinds and the
            // solver option string come from the JSON payload, separately from the pass-through
            // state.
            var recipeMultiblendOptimizeArg = args.Json.FromJson<RecipeMultiblendOptimizeArg>();

            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

            // One optimizer instance serves every solve in this call, including the restart, the
            // relaxation loop and each evaluation what-if solve.
            var optimizer = new MultiblendOptimizer(BusinessServices, Entity, sharedState, recipeMultiblendOptimizeArg.OptimizationType);

            // Skip when the last solve already found a solution for the same optimization type.
            // Evaluation-constraint runs never skip, because each run also has to write fresh
            // evaluation parameter values.
            if (sharedState.ChangeManagement.SolverStatus.CurrentValue() == MultiblendSolverStatus.SolutionFound &&
                recipeMultiblendOptimizeArg.OptimizationType == sharedState.GetSolverModelOptimizationType() &&
                !recipeMultiblendOptimizeArg.OptimizationType.IsEvaluationConstraints())
            {
                return FunctionResponse.Ok();
            }

            // Saved so that the finally block can put back whatever sensitivity setting was in
            // force before this call, after the forced value below or any change made by the
            // evaluation step.
            var originalCalculateSensitivity = Entity.CalculateSensitivity;

            if (recipeMultiblendOptimizeArg.OptimizationType.IsCostConstraints())
            {
                // Cost-constraint relaxation depends on sensitivity results, so sensitivity is
                // switched on for this call only.
                Entity.CalculateSensitivity = true;
            }

            // Kept so the evaluation branch can set the project status back after its what-if
            // solves have overwritten it.
            var oldProjectOptimizationStatus = sharedState.ProjectOptimizationStatus;

            RecipeMultiblend entityClone = null;
            FormulaOptimizationHelper formulaOptimizationHelper = null;
            ConcurrentBag<(FormulaData formulaData, Dictionary<ICanOptimize, FormulaOptimizationHelper.FormulaSolution> solutionsByStage)> originalSolutions = null;

            // Evaluation runs change both the entity and the formula solutions through their
            // what-if solves, so both are backed up here and restored later if the evaluation step
            // reports that it changed them.
            if (recipeMultiblendOptimizeArg.OptimizationType.IsEvaluationConstraints())
            {
                // Deep copy of the entity; Execute later copies it back over Entity with
                // OverwriteFrom.
                entityClone = NorrorelCloner.Clone(Entity);

                // A concurrent bag, because the backups below are added from parallel iterations.
                originalSolutions = new ();

                formulaOptimizationHelper = new FormulaOptimizationHelper(BusinessServices);

                // Only the formulas of the current dimension are backed up; each backup holds one
                // solution per optimization stage.
                var dimensionData = await sharedState.Dimensions.GetDimensionData(sharedState.CurrentDimensionId);

                Parallel.ForEach(dimensionData.Formulas,
                    x =>
                    {
                        // Each tuple pairs a formula with its own per-stage backup, so the restore
                        // step can run in parallel with no shared writes.
                        originalSolutions.Add((x.Value, formulaOptimizationHelper.BackupSolution(x.Value)));
                    });
            }

            // When the results were loaded rather than solved, material trees are rebuilt for the
            // non-fixed, non-manual formulas of every affected dimension before solving, and the
            // flag is cleared so the rebuild happens only once.
            if (sharedState.UsesLoadedResults)
            {
                var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);

                // For a multi-dimension entity this is the first dimension followed by every later
                // one in order; otherwise it is just the current dimension.
                var dimensionIds = Entity.IsMultiDimension
                    ? dimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId)
                    : new List<int> { sharedState.CurrentDimensionId };

                foreach (var dimensionId in dimensionIds)
                {
                    // The rebuild receives both the dimension id and its mapped id.
                    var mappedDimensionId = dimensionHelper.GetMappedDimensionId(dimensionId);

                    var formulaData = await sharedState.Dimensions.GetDimensionData(dimensionId);

                    var formulas = formulaData.Formulas.Values.Where(x => !x.IsFixed && !x.IsManual);

                    RecipeMultiblendDataHelper.RebuildMaterialTrees(dimensionId, mappedDimensionId, formulaData, formulas, sharedState, Entity, BusinessServices);
                }

                sharedState.UsesLoadedResults = false;
            }

            RecipeMultiblendOptimizationResult recipeMultiblendOptimizationResult;

            try
            {
                // Only optimize if we reach a different state
                if (!recipeMultiblendOptimizeArg.OptimizationType.IsCostConstraints() &&
                    !recipeMultiblendOptimizeArg.OptimizationType.IsEvaluationConstraints() &&
                    !recipeMultiblendOptimizeArg.OneByOne &&
                    !recipeMultiblendOptimizeArg.SubOptimal &&
                    !recipeMultiblendOptimizeArg.IgnoreBinAllocation &&
                    !recipeMultiblendOptimizeArg.IgnorePriorityRule &&
                    sharedState.ChangeManagement.SolverStatus.CurrentValue() == MultiblendSolverStatus.SubOptimal &&
                    sharedState.GetSolverModelOptimizationType() == recipeMultiblendOptimizeArg.OptimizationType)
                {
                    // Restart continues the existing solver model with the options given now. This
                    // path is taken only for a plain run whose previous status was SubOptimal with
                    // the same optimization type and none of the special flags set.
                    recipeMultiblendOptimizationResult = await optimizer.Restart(recipeMultiblendOptimizeArg.OptimizationSolverOptions);
                }
                else
                {
                    // A full solve. A null GlobalResult means success, and only then do the cost
                    // or evaluation follow-up steps run.
                    recipeMultiblendOptimizationResult = await Optimize(recipeMultiblendOptimizeArg, optimizer, sharedState);

                    if (recipeMultiblendOptimizationResult.GlobalResult == null)
                    {
                        if (recipeMultiblendOptimizeArg.OptimizationType.IsCostConstraints())
                        {
                            // The relaxation result replaces the first result only when it is not
                            // null. It is null when no formulas were optimized or when the first
                            // pass relaxed nothing.
                            var costConstraintOptimizationResult = await CostConstraintOptimization(sharedState, recipeMultiblendOptimizeArg, optimizer, recipeMultiblendOptimizationResult.OptimizedFormulas);

                            if (costConstraintOptimizationResult != null)
                            {
                                recipeMultiblendOptimizationResult = costConstraintOptimizationResult;
                            }
                        }
                        else if (recipeMultiblendOptimizeArg.OptimizationType.IsEvaluationConstraints())
                        {
                            // Returns true when at least one evaluation step changed the solution.
                            // In that case the entity and formula solutions reflect the last
                            // what-if solve and have to be restored from the backups.
                            var restoreSolution = await EvaluationConstraintOptimization(sharedState, recipeMultiblendOptimizeArg, optimizer, recipeMultiblendOptimizationResult.OptimizedFormulas, recipeMultiblendOptimizationResult.GlobalResult, formulaOptimizationHelper);

                            if (restoreSolution)
                            {
                                // Because OptimizationType did change.
                                Entity.OverwriteFrom(entityClone);

                                // Each formula's solution is restored stage by stage from the
                                // backup taken before optimizing.
                                Parallel.ForEach(originalSolutions,
                                    (x) =>
                                    {
                                        formulaOptimizationHelper.RestoreSolution(x.formulaData, x.solutionsByStage);
                                    });

                                // Restored formulas are marked dirty with SolutionFound so change
                                // management treats them as solved again.
                                recipeMultiblendOptimizationResult.OptimizedFormulas.ForEach(x =>
                                    sharedState.ChangeManagement.RecipeChanges.MakeDirty(x.Id, FormulaChanges.SolutionFound));
                            }

                            // Set back any global message, because it is not relevant to the user, but will be overwritten by restore,
                            // since the OptimizationType triggers the overwrite
                            // Very unlikely, that same global message occurs after the EvaluationConstraintOptimization.
                            sharedState.ProjectOptimizationStatus = oldProjectOptimizationStatus;
                        }
                    }
                } 
            }
            catch (ArgumentException ex) when (ex.Message == "Invalid bounds")
            {
                // This can e.g. happen if we have planned more than we can produce.
                recipeMultiblendOptimizationResult = new RecipeMultiblendOptimizationResult
                {
                    GlobalResult = new TokenWithParameters(BestmixToken.ErrMsg_Multiblend_OptimizeInfeasible),
                    SingleblendObjectiveValue = null,
                    MultiblendObjectiveValue = null,
                    MultiblendPrice = null
                };

                // The project and every formula of the entity are marked Infeasible, and the
                // solver status is cleared with NoSolutionFound, so the next call cannot take the
                // early return that needs SolutionFound.
                sharedState.ProjectOptimizationStatus = BestmixFormulaOptimizationStatus.Infeasible;
                sharedState.ChangeManagement.SolverStatus.ClearDirty(MultiblendSolverStatus.NoSolutionFound);

                Entity.Formulas.ForEach(x =>
                {
                    x.OptimizationStatusName = BestmixFormulaOptimizationStatus.Infeasible.Name;
                });
            }
            finally
            {
                // Runs whether optimization succeeds or throws, so the sensitivity setting from
                // before the call is back in place afterwards.
                Entity.CalculateSensitivity = originalCalculateSensitivity;
            }

            // A null token and the five listed tokens all count as an answer the caller can use,
            // and are returned as Ok together with the objective values and the token itself. Any
            // other token becomes a Fail.
            if (recipeMultiblendOptimizationResult.GlobalResult == null ||
                recipeMultiblendOptimizationResult.GlobalResult.Token == BestmixToken.ErrMsg_Multiblend_OptimizeSingleblendInfeasible.Name ||
                recipeMultiblendOptimizationResult.GlobalResult.Token == BestmixToken.ErrMsg_OptimizeSingleblend.Name ||
                recipeMultiblendOptimizationResult.GlobalResult.Token == BestmixToken.ErrMsg_OptimizeSingleblendInfeasible2.Name ||
                recipeMultiblendOptimizationResult.GlobalResult.Token == BestmixToken.ErrMsg_Multiblend_OptimizeInfeasible.Name ||
                recipeMultiblendOptimizationResult.GlobalResult.Token == BestmixToken.ErrMsg_OptimizeSubOptimal.Name)
            {
                // Fix for BPM-17107: we would like to have the formula matrix data as well for 
                // BPM-15107 Facet to work on when sub-optimal solution found for multiblend.
                // Hence we need to expose both the formula matrix and the optimizer result. We need 
                // to note that optimizer result always throws one of the sub-optimal error messages.
                if (recipeMultiblendOptimizationResult.GlobalResult == null ||
                    recipeMultiblendOptimizationResult.GlobalResult.Token == BestmixToken.ErrMsg_OptimizeSubOptimal.Name ||
                    (recipeMultiblendOptimizationResult.IsBlendOptimization &&
                      recipeMultiblendOptimizationResult.GlobalResult.Token == BestmixToken.ErrMsg_Multiblend_OptimizeInfeasible.Name ||
                      Entity.IsBatchProject))
                {
                    // Because && binds tighter than ||, the condition holds for no error, for the
                    // sub-optimal token, for an infeasible blend optimization, or for any batch
                    // project among the accepted tokens.
                    var helper = new RecipeMultiblendMaterialsHelper(BusinessServices, sharedState, Entity);

                    // Awaited before the response is built, so the visualized data is in place
                    // when the caller receives the result.
                    await helper.VisualizeAllData();    
                }

                return FunctionResponse.Ok(new FunctionArgument().WithJsonObject(recipeMultiblendOptimizationResult));
            }
            else
            {
                // The token and its parameters go back as the failure message.
                return FunctionResponse.Fail(recipeMultiblendOptimizationResult.GlobalResult);
            }
        }

        /// <summary>
        /// Relaxes the cost constraints of each optimized formula and solves again, repeating until
        /// no helper relaxes anything. It returns the last solve's result, or null when the list is
        /// empty or the first pass relaxed nothing. Original constraints are put back and the
        /// solver model is cleared even when a solve throws.
        /// </summary>
        private async Task<RecipeMultiblendOptimizationResult> CostConstraintOptimization(RecipeMultiblendSharedState sharedState, RecipeMultiblendOptimizeArg recipeMultiblendOptimizeArg, MultiblendOptimizer multiblendOptimizer, List<FormulaData> optimizedFormulas)
        {
            // With no optimized formulas there is nothing to relax, and Execute keeps its first
            // result.
            if (!optimizedFormulas.Any())
            {
                return null;
            }

            // Use data from before size change, but after optimization for the same dimension
            var dimensionData = await sharedState.Dimensions.GetDimensionData(sharedState.CurrentDimensionId);

            // One helper per formula, given the formula's material and nutrient cost constraints
            // and the forecast value of its recipe in the current dimension. The forecast value is
            // null when that recipe has no forecast entry.
            var relaxationHelpers = optimizedFormulas
                .Select(x => new CostConstraintRelaxationHelper(ApplicationSettings, x, x.MaterialCostConstraints, x.NutrientCostConstraints, forecastValue: dimensionData.ForecastList.ForecastValues.Find(BestmixDomainType.Recipe.Name, x.RecipeId)?.Value))
                .ToList();

            RecipeMultiblendOptimizationResult result = null;

            try
            {
                bool isRelaxed;

                do
                {
                    // The non-short-circuit | lets every helper relax on each pass, even after an
                    // earlier one has reported a change. For example, helpers returning false,
                    // true and false all run, and the pass yields true.
                    isRelaxed = relaxationHelpers.Aggregate(false, (current, relaxationHelper) => current | relaxationHelper.ApplyCostConstraintRelaxation());

                    if (isRelaxed)
                    {
                        // Only the formulas being relaxed are passed as participating main
                        // formulas, which matters only on the one-by-one path. The loop ends only
                        // on a pass that relaxes nothing, so it ends only when every helper has
                        // run out of relaxations.
                        result = await Optimize(recipeMultiblendOptimizeArg, multiblendOptimizer, sharedState, optimizedFormulas);
                    }
                } while (isRelaxed);
            }
            finally
            {
                foreach (var relaxationHelper in relaxationHelpers)
                {
                    // Constraints go back to their original limits, so formulas leave this method
                    // unchanged apart from their solved results.
                    relaxationHelper.RestoreOriginalConstraints();
                }

                // Cleared so the next solve builds a new model rather than reusing one built on
                // relaxed limits.
                sharedState.ClearSolverModel();
            }

            return result;
        }

        /// <summary>
        /// Additional optimization based on the different evaluation constraint settings.
        /// </summary>
        private async Task<bool> EvaluationConstraintOptimization(RecipeMultiblendSharedState sharedState, RecipeMultiblendOptimizeArg recipeMultiblendOptimizeArg, MultiblendOptimizer optimizer, List<FormulaData> optimizedFormulas, TokenWithParameters errorToken, FormulaOptimizationHelper formulaOptimizationHelper)
        {
            // For each evaluation setting that is switched on, a value is written into every
            // optimized formula's parameter values: the what-if price together with the outcome
            // token, or the original price with no token when the constraint is not in use.
            // restoreSolution turns true once a step has changed the solution.
            var restoreSolution = false;

            // Settings are read from the client context. The executor can rely on that cast
            // because Execute first checks that the context is a client context.
            var applicationSettings = new ApplicationSettings(((INorrorelClientContext)BusinessServices.Context).ApplicationSettings);

            // Optional weight unit for the stored evaluation prices. It is passed to the helper
            // alongside the working price weight unit so prices can be converted between the two.
            int? evaluationOptimizationPriceUnitWeightId = applicationSettings.EvaluationOptimizationPriceUnitWeightId;

            // Better do this once. If prices are shown in different unitsystem, we will take the DefaultUnitsystem weighting
            var unitPriceConverter = await UnitConverterFactory.BuildUnitPriceConverter(BusinessServices);
            // Weight unit that prices currently use in the working data set.
            var priceWeightUnitId = new WorkingDataSet(BusinessServices.Context).PriceWeightUnitId;

            // Keep the original multiblend price as reference, for second and third optimization
            var originalSingleblendPrices = optimizedFormulas.ToDictionary(x => x, x => (double?)x.VisualSingleblendPrice);
            // Taken before any what-if solve, because later solves overwrite
            // VisualSingleblendPrice and VisualMultiblendPrice on the same formula objects that
            // serve as keys here.
            var originalMultiblendPrices = optimizedFormulas.ToDictionary(x => x, x => (double?)x.VisualMultiblendPrice);

            //// Without constraint on singleblend price. //////////////////////////////////////////////////////////////////////
            
            var singleblendPriceParameterId = GetEvaluationOptimizationSettingValue(applicationSettings, BestmixApplicationSettingKey.EvaluationOptimization_Singleblend);
            // When the setting is switched on, each formula's singleblend price is stored under
            // that parameter, together with the incoming token from the main solve.
            if (singleblendPriceParameterId != null)
            {
                // The parallel loop is safe because each call writes into the parameter collection
                // of a different formula.
                Parallel.ForEach(originalSingleblendPrices, x =>
                    SetEvaluationPrice(errorToken, singleblendPriceParameterId.Value, unitPriceConverter, priceWeightUnitId, evaluationOptimizationPriceUnitWeightId, x.Value, x.Key.ParameterValues));
            }

            //// Without constraint on multiblend price. ///////////////////////////////////////////////////////////////////////

            var multiblendPriceParamterId = GetEvaluationOptimizationSettingValue(applicationSettings, BestmixApplicationSettingKey.EvaluationOptimization_Multiblend);
            // Same as above for the multiblend price.
            if (multiblendPriceParamterId != null)
            {
                Parallel.ForEach(originalMultiblendPrices, x =>
                    SetEvaluationPrice(errorToken, multiblendPriceParamterId.Value, unitPriceConverter, priceWeightUnitId, evaluationOptimizationPriceUnitWeightId, x.Value, x.Key.ParameterValues));
            }

            // Optimize with different restrictions.
            var oldCalculateSensitivity = Entity.CalculateSensitivity;

            // Sensitivity stays off for the what-if solves below and is switched back before the
            // cost step.
            Entity.CalculateSensitivity = false;

            //// Without integer constraints //////////////////////////////////////////////////////////////////////////////////

            var withoutIntegerConstraintsParameterId = GetEvaluationOptimizationSettingValue(applicationSettings, BestmixApplicationSettingKey.EvaluationOptimization_WithoutIntConstraints);
            if (withoutIntegerConstraintsParameterId != null)
            {
                // A solve happens only when local integer restrictions are in use; otherwise
                // dropping them changes nothing, and the original multiblend price is stored.
                if (Entity.UseLocalIntegerRestrictions)
                {
                    var oldUseLocalIntegerRestrictions = Entity.UseLocalIntegerRestrictions;
                    Entity.UseLocalIntegerRestrictions = false;
                    try
                    {
                        var evaluationConstraintsOptimizationResult = await Optimize(recipeMultiblendOptimizeArg, optimizer, sharedState);
                        // errorToken now holds this solve's outcome and is stored with the prices.
                        // Every later step overwrites it with its own outcome.
                        errorToken = evaluationConstraintsOptimizationResult.GlobalResult;
                    }
                    finally
                    {
                        // The restriction comes back even if the solve throws.
                        Entity.UseLocalIntegerRestrictions = oldUseLocalIntegerRestrictions;

                        restoreSolution = true;
                    }

                    // The price is read after the solve, so VisualMultiblendPrice is now the
                    // what-if price rather than the original.
                    Parallel.ForEach(optimizedFormulas,
                        x => SetEvaluationPrice(errorToken, withoutIntegerConstraintsParameterId.Value, unitPriceConverter, priceWeightUnitId, evaluationOptimizationPriceUnitWeightId, x.VisualMultiblendPrice, x.ParameterValues));
                }
                else
                {
                    Parallel.ForEach(originalMultiblendPrices, x =>
                        SetEvaluationPrice(null, withoutIntegerConstraintsParameterId.Value, unitPriceConverter, priceWeightUnitId, evaluationOptimizationPriceUnitWeightId, x.Value, x.Key.ParameterValues));
                }
            }

            //// Without swing constraints ////////////////////////////////////////////////////////////////////////////////////

            var withoutSwingConstraintsParameterId = GetEvaluationOptimizationSettingValue(applicationSettings, BestmixApplicationSettingKey.EvaluationOptimization_WithoutSwing);
            if (withoutSwingConstraintsParameterId != null)
            {
                // Swing constraints matter when the entity applies them always, or when it defers
                // to recipe settings and at least one optimized formula uses them. Because &&
                // binds before ||, only the recipe-setting case looks at the formulas.
                var useSynchronization = Entity.ApplySwingConstraintsSettingName == BestmixApplySwingConstraintsSetting.Always.Name
                                      || Entity.ApplySwingConstraintsSettingName == BestmixApplySwingConstraintsSetting.UseRecipeSetting.Name
                                      && optimizedFormulas.Any(x => x.SwingUseConstraints);

                if (useSynchronization)
                {
                    var oldApplySwingConstraintsSettingName = Entity.ApplySwingConstraintsSettingName;

                    // Switched to No for one solve; the old value is put back in finally.
                    Entity.ApplySwingConstraintsSettingName = BestmixApplySwingConstraintsSetting.No.Name;
                    try
                    {
                        var evaluationConstraintsOptimizationResult = await Optimize(recipeMultiblendOptimizeArg, optimizer, sharedState);
                        errorToken = evaluationConstraintsOptimizationResult.GlobalResult;
                    }
                    finally
                    {
                        Entity.ApplySwingConstraintsSettingName = oldApplySwingConstraintsSettingName;

                        restoreSolution = true;
                    }

                    Parallel.ForEach(optimizedFormulas,
                        x => SetEvaluationPrice(errorToken, withoutSwingConstraintsParameterId.Value, unitPriceConverter, priceWeightUnitId, evaluationOptimizationPriceUnitWeightId, x.VisualMultiblendPrice, x.ParameterValues));
                }
                else
                {
                    Parallel.ForEach(originalMultiblendPrices, x =>
                        SetEvaluationPrice(null, withoutSwingConstraintsParameterId.Value, unitPriceConverter, priceWeightUnitId, evaluationOptimizationPriceUnitWeightId, x.Value, x.Key.ParameterValues));
                }
            }

            //// Without multiple local/overall min/max constraints ////////////////////////////////////////////////////////////

            bool applyMaterialMinMaxRestrictions = true;
            var withoutMinMaxParameterId = GetEvaluationOptimizationSettingValue(applicationSettings, BestmixApplicationSettingKey.EvaluationOptimization_WithoutMinMax);
            if (withoutMinMaxParameterId != null)
            {
                // Min/max restrictions are dropped through an Optimize argument rather than an
                // entity setting, so there is nothing to put back. This step solves whenever its
                // setting is switched on, without checking whether such restrictions exist.
                applyMaterialMinMaxRestrictions = false;
                var evaluationConstraintsOptimizationResult = await Optimize(recipeMultiblendOptimizeArg, optimizer, sharedState, applyMaterialMinMaxRestrictions: applyMaterialMinMaxRestrictions);
                errorToken = evaluationConstraintsOptimizationResult.GlobalResult;

                Parallel.ForEach(optimizedFormulas,
                    x => SetEvaluationPrice(errorToken, withoutMinMaxParameterId.Value, unitPriceConverter, priceWeightUnitId, evaluationOptimizationPriceUnitWeightId, x.VisualMultiblendPrice, x.ParameterValues));

                restoreSolution = true;
            }

            //// Without recipe overlays. //////////////////////////////////////////////////////////////////////////////////////

            var withoutRecipeOverlaysParameterId = GetEvaluationOptimizationSettingValue(applicationSettings, BestmixApplicationSettingKey.EvaluationOptimization_WithoutOverlays);
            if (withoutRecipeOverlaysParameterId != null)
            {
                // An entity already on the global site has no overlays to remove, so the original
                // price is stored.
                if (Entity.AnalysisSiteId != GlobalSiteId)
                {
                    var oldAnalysisSiteId = Entity.AnalysisSiteId;

                    // Notifications stay off while the site is switched to global and back.
                    // Analysis data is recalculated after each switch, so both the solve and the
                    // restored state use data that matches the site.
                    Entity.DisableNotifications();
                    await ExecuteFunction(NorrorelApiFunction.SetForeignKey, Entity, new FunctionArgument().WithInt(GlobalSiteId).WithString(nameof(RecipeMultiblend.AnalysisSiteId)));

                    // The same shared state is passed, so the analysis update works on the data
                    // this call optimizes.
                    var arg = new FunctionArgument() { PassThroughObject = sharedState };
                    try
                    {
                        await this.BusinessServices.ExecuteSharedFunction(SharedFunction.RecipeMultiblendUpdateAnalysisData, Entity, arg);
                        var evaluationConstraintsOptimizationResult = await Optimize(recipeMultiblendOptimizeArg, optimizer, sharedState);
                        errorToken = evaluationConstraintsOptimizationResult.GlobalResult;
                    }
                    finally
                    {
                        // The original site and its analysis data are restored even if the solve
                        // throws.
                        await ExecuteFunction(NorrorelApiFunction.SetForeignKey, Entity, new FunctionArgument().WithInt(oldAnalysisSiteId).WithString(nameof(RecipeMultiblend.AnalysisSiteId)));
                        await this.BusinessServices.ExecuteSharedFunction(SharedFunction.RecipeMultiblendUpdateAnalysisData, Entity, arg);
                        Entity.EnableNotifications();

                        restoreSolution = true;
                    }


                    Parallel.ForEach(optimizedFormulas,
                        x => SetEvaluationPrice(errorToken, withoutRecipeOverlaysParameterId.Value, unitPriceConverter, priceWeightUnitId, evaluationOptimizationPriceUnitWeightId, x.VisualMultiblendPrice, x.ParameterValues));
                }
                else
                {
                    Parallel.ForEach(originalMultiblendPrices, x =>
                        SetEvaluationPrice(null, withoutRecipeOverlaysParameterId.Value, unitPriceConverter, priceWeightUnitId, evaluationOptimizationPriceUnitWeightId, x.Value, x.Key.ParameterValues));
                }
            }

            //// Multiple times - limits on materials and nutrients                                      
            
            var evaluationOptimizationSettingValues = applicationSettings.EvaluationOptimizationSettings.SettingValues.Where(x => x.LimitTypeId != null && x.ParameterId != null).ToList();

            if (evaluationOptimizationSettingValues.Any())
            {
                // The formulas checked are the free recipe sub-formulas inside each optimized
                // formula plus the optimized formulas themselves. A limit type that none of them
                // uses is skipped, and the original price is stored instead.
                var formulasToOptimize = optimizedFormulas.SelectMany(x => x.IncludedSubFormulas.Where(a => a.IsRecipe && a.CompositionStateIncName == BestmixFormulaCompositionState.Free.Name)).Concat(optimizedFormulas).ToList();

                foreach (var evaluationOptimizationSettingValue in evaluationOptimizationSettingValues)
                {
                    // Exclude individual constraint types
                    if (formulasToOptimize.SelectMany(x => x.MaterialConstraints).Any(x => x.LimitTypeId == evaluationOptimizationSettingValue.LimitTypeId) ||
                        formulasToOptimize.SelectMany(x => x.NutrientConstraints).Any(x => x.LimitTypeId == evaluationOptimizationSettingValue.LimitTypeId))
                    {
                        // One solve per setting, each leaving out the constraints of that limit
                        // type. For example, three settings whose limit types are all in use mean
                        // three extra solves.
                        var evaluationConstraintsOptimizationResult = await Optimize(recipeMultiblendOptimizeArg, optimizer, sharedState, excludedLimitTypeId: evaluationOptimizationSettingValue.LimitTypeId);
                        errorToken = evaluationConstraintsOptimizationResult.GlobalResult;

                        Parallel.ForEach(optimizedFormulas,
                            x => SetEvaluationPrice(errorToken, evaluationOptimizationSettingValue.ParameterId.Value, unitPriceConverter, priceWeightUnitId, evaluationOptimizationPriceUnitWeightId, x.VisualMultiblendPrice, x.ParameterValues));

                        restoreSolution = true;
                    }
                    else
                    {
                        Parallel.ForEach(originalMultiblendPrices, x =>
                            SetEvaluationPrice(null, evaluationOptimizationSettingValue.ParameterId.Value, unitPriceConverter, priceWeightUnitId, evaluationOptimizationPriceUnitWeightId, x.Value, x.Key.ParameterValues));
                    }
                }
            }

            // Set back before the cost step, which may switch it on again.
            Entity.CalculateSensitivity = oldCalculateSensitivity;

            //// Cost constraints
            
            // Save as the cost constraint optimization is a paid feature
            if (Permissions.HasFeature(BestmixFeature.CostConstraintOptimization))
            {
                // This step stores the outcome of cost-constraint relaxation under its own
                // parameter.
                var costConstraintOptimizationParameterId = GetEvaluationOptimizationSettingValue(applicationSettings, BestmixApplicationSettingKey.EvaluationOptimization_CostConstraintOptimization);
                if (costConstraintOptimizationParameterId != null)
                {
                    // Ensure PremixCosts etc. are initialized.
                    if (restoreSolution || !Entity.CalculateSensitivity)
                    {
                        // Assumes that sensitivity analysis is fast
                        Entity.CalculateSensitivity = true;

                        // Solves again with sensitivity on when earlier steps replaced the
                        // solution or sensitivity was off, so that relaxation starts from fresh
                        // results.
                        var evaluationConstraintsOptimizationResult = await Optimize(recipeMultiblendOptimizeArg, optimizer, sharedState);
                        errorToken = evaluationConstraintsOptimizationResult.GlobalResult;
                    }

                    // Relaxation runs only when the preceding solve returned no token. A null
                    // relaxation result leaves errorToken null.
                    if (errorToken?.Token == null)
                    {
                        var costConstraintOptimizationResult = await CostConstraintOptimization(sharedState,
                            recipeMultiblendOptimizeArg,
                            optimizer,
                            optimizedFormulas);

                        errorToken = costConstraintOptimizationResult?.GlobalResult;
                    }

                    Parallel.ForEach(optimizedFormulas,
                        x => SetEvaluationPrice(errorToken, costConstraintOptimizationParameterId.Value, unitPriceConverter, priceWeightUnitId, evaluationOptimizationPriceUnitWeightId, x.VisualMultiblendPrice, x.ParameterValues));

                    // Marked for restore whenever this step is switched on, whether or not a solve
                    // ran.
                    restoreSolution = true;
                }
            }

            // Undoes the sensitivity that the cost step forced on.
            Entity.CalculateSensitivity = oldCalculateSensitivity;

            // Cleared so a later optimization builds a new model instead of reusing one from a
            // what-if variant.
            sharedState.ClearSolverModel();

            return restoreSolution;
        }

        /// <summary>
        /// Returns the parameter id configured for the given evaluation setting, or null when that
        /// step is switched off; the work is done by the shared helper.
        /// </summary>
        private int? GetEvaluationOptimizationSettingValue(ApplicationSettings applicationSettings, NorrorelApplicationSettingKey bestmixApplicationSettingKey)
        {
            return Common.EvaluationOptimizationHelper.GetEvaluationOptimizationSettingValue(applicationSettings, bestmixApplicationSettingKey);
        }

        /// <summary>
        /// Forwards to the shared helper. Callers run it in parallel, one call per formula, each
        /// writing into that formula's own parameter collection.
        /// </summary>
        private void SetEvaluationPrice(TokenWithParameters errorToken, int parameterId, UnitConverterPrice unitPriceConverter, int? priceWeightUnitId, int? evaluationOptimizationPriceUnitWeightId, double? price, ParameterValueCollection parameterValues)
        {
            Common.EvaluationOptimizationHelper.SetEvaluationPrice(errorToken, parameterId, unitPriceConverter, priceWeightUnitId, evaluationOptimizationPriceUnitWeightId, price, parameterValues);
        }

        /// <summary>
        /// Runs either one-by-one singleblend optimization followed by consumption planning, or a
        /// full multiblend optimization. participatingMainFormulas affects only the first path, and
        /// the two restriction arguments only the second.
        /// </summary>
        private async Task<RecipeMultiblendOptimizationResult> Optimize(RecipeMultiblendOptimizeArg recipeMultiblendOptimizeArg, MultiblendOptimizer multiblendOptimizer, RecipeMultiblendSharedState sharedState, List<FormulaData> participatingMainFormulas = null, bool applyMaterialMinMaxRestrictions = true, int? excludedLimitTypeId = null)
        {
            RecipeMultiblendOptimizationResult recipeMultiblendOptimizationResult;

            if (recipeMultiblendOptimizeArg.OneByOne)
            {
                var solverOptions = recipeMultiblendOptimizeArg.OptimizationSolverOptions;
                // Each option is read by name from the solver option string and falls back to its
                // default. The string is passed by ref, so the helper may change it between reads.
                var blendOptimizationMethod = (BlendOptimizationMethod?)SolverHelper.GetIntSolverOption("BlendOptimizationMethod", ref solverOptions) ?? SolverHelper.BlendOptimizationMethodDefault;
                var blendOptimizationScaleFactor = SolverHelper.GetIntSolverOption("BlendOptimizationScaleFactor", ref solverOptions) ?? SolverHelper.BlendOptimizationScaleFactorDefault;
                var fixedCompositionScaleFactor = SolverHelper.GetIntSolverOption("FixedCompositionScaleFactor", ref solverOptions) ?? SolverHelper.FixedCompositionScaleFactorDefault;

                recipeMultiblendOptimizationResult = await multiblendOptimizer.OptimizeSingleblend(recipeMultiblendOptimizeArg.SolverKindSingleblend, recipeMultiblendOptimizeArg.InParallel, blendOptimizationMethod, blendOptimizationScaleFactor, fixedCompositionScaleFactor);

                // Consumptions are calculated only when singleblend optimization succeeded or
                // ended with the general singleblend token, and no formula reported an error.
                if ((recipeMultiblendOptimizationResult.GlobalResult?.Token == null || recipeMultiblendOptimizationResult.GlobalResult.Token == BestmixToken.ErrMsg_OptimizeSingleblend.TokenName) && !recipeMultiblendOptimizationResult.FormulaErrors.Any())
                {
                    var dimensionId = sharedState.CurrentDimensionId;

                    var dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);

                    // Because all blends will not necessary participate.
                    foreach (var formula in dimensionData.Formulas.Values.Where(x => x.Model.IsMainRecipe || (!x.IsFixed && !x.IsManual)))
                    {
                        // Main recipes and every non-fixed, non-manual formula go back to the
                        // material-initialized phase before consumptions are calculated again.
                        formula.InitializationPhase.MakeDirty(FormulaInitializationPhase.MaterialInitialized);
                    }

                    // Derived from forecast participation only when the caller did not supply
                    // formulas.
                    participatingMainFormulas ??= GetParticipatingMainFormulas(sharedState.Dimensions, dimensionData, dimensionId);

                    // Because no multiblend optimize... satisfy input, just visualize
                    var factorVisualAmountAbsoluteMain = (await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices)).ConvertValueFromUnitSystemToBase(0.01);

                    // And plan all
                    var factorVisualAmount = (await UnitConverterFactory.BuildUnitConsumptionConverter(BusinessServices)).ConvertValueFromBaseToUnitSystem(1);
                    // Consumptions on the entity are initialized first and then calculated for
                    // this dimension's participating main formulas with the two conversion
                    // factors. External consumption is then derived from the shared state's
                    // external constraints.
                    var calculateMaterialConsumptionsHelper = new RecipeMultiblendCalculateMaterialConsumptionsHelper(BusinessServices);
                    calculateMaterialConsumptionsHelper.InitializeMaterialConsumptions(Entity);
                    await calculateMaterialConsumptionsHelper.CalculateMaterialConsumptions(Entity, sharedState, dimensionId, dimensionData, participatingMainFormulas, -1, false, factorVisualAmountAbsoluteMain, factorVisualAmount);

                    RecipeMultiblendCalculateMaterialConsumptionsHelper.CalculateExternalConsumption(Entity, sharedState.ExternalConstraintsById);
                }
            }
            else
            {
                var solverOptions = recipeMultiblendOptimizeArg.OptimizationSolverOptions;
                
                // Only the exact string "1" frees the solver after optimization; a missing or
                // different value keeps it.
                var freeSolverAfterOptimization = SolverHelper.GetStringSolverOption("FreeSolverAfterOptimization", ref solverOptions) == "1"; 

                // Most flags come straight from the argument. The two restriction arguments keep
                // their normal defaults unless an evaluation step changes them.
                recipeMultiblendOptimizationResult = await multiblendOptimizer.OptimizeMultiblend(recipeMultiblendOptimizeArg.SolverKindSingleblend,
                    recipeMultiblendOptimizeArg.SolverKindMultiblend,
                    recipeMultiblendOptimizeArg.InParallel,
                    recipeMultiblendOptimizeArg.SubOptimal,
                    recipeMultiblendOptimizeArg.IgnoreBinAllocation,
                    recipeMultiblendOptimizeArg.IgnorePriorityRule,
                    solverOptions,
                    recipeMultiblendOptimizeArg.RemoveRedundantFixedQuadraticConstraints,
                    freeSolverAfterOptimization,
                    true,
                    applyMaterialMinMaxRestrictions: applyMaterialMinMaxRestrictions,
                    excludedLimitTypeId: excludedLimitTypeId);
            }

            return recipeMultiblendOptimizationResult;
        }

        /// <summary>
        /// Takes the dimension's main formulas without synchronization data and keeps those whose
        /// recipe the forecast marks as participating.
        /// </summary>
        private List<FormulaData> GetParticipatingMainFormulas(RecipeMultiblendDimensions dimensions, RecipeMultiblendDimensionData dimensionData, int dimensionId)
        {
            var forecastHelper = new MultiblendForecastHelper(Entity, dimensionData.ForecastList);

            var participatingMainRecipeIds = forecastHelper.GetMainRecipeIdsThatParticipate(dimensionId, false, false);

            return dimensions.GetMainFormulasWithoutSyncData(Entity, dimensionId).Where(x => participatingMainRecipeIds.Contains(x.RecipeId)).ToList();
        }
    }
}
