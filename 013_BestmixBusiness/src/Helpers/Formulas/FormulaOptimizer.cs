/*
 * Builds a solver model for a formula, solves it, and turns the outcome into either a message
 * token or a set of per-material evaluation rows. Optimize reads optional values out of the solver
 * options string and starts the declaration-set and unit-converter loads in parallel. An Optimizer
 * then builds and commits the sub-model, adds equal-composition constraints and the objective, and
 * after one solve the solution goes to FormulaOptimizationHelper.SolutionModel. EvaluateMaterials
 * builds the model once, excludes every evaluated material by resetting its variable bounds, and
 * solves a base case. It then re-includes one material at a time, solves, records a row through
 * ProcessEvaluationResults, and excludes that material again. The two nested classes keep each
 * material's variables and original bounds so this toggling can be reversed, and both Optimize and
 * EvaluateMaterials rethrow the GurobiOptimization exception.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Customer;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Optimization.Solvers;
using Bestmix.Domain.Blobs;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.Solver;
using Bestmix.Domain.TranslateTokens;
using System.Collections.Concurrent;

namespace Bestmix.Business.Helpers.Formulas;

/// <summary>
/// Keeps no per-call state: every public call creates its own helpers, converters, Optimizer and
/// solver model, so the only thing shared across calls is the injected services object.
/// </summary>
public sealed class FormulaOptimizer
{
    /// <summary>
    /// Supplies the application settings and the working data set's price weight unit, and is
    /// passed to every helper, converter and Optimizer created below.
    /// </summary>
    private readonly IBestmixSharedBusinessServices _businessServices;

    public FormulaOptimizer(IBestmixSharedBusinessServices businessServices)
    {
        _businessServices = businessServices;
    }

    /// <summary>
    /// Turns both lists into dictionaries keyed by Id and delegates unchanged. ToDictionary throws
    /// ArgumentException when two entries share an Id and ArgumentNullException when a list is
    /// null, before any solver work starts.
    /// </summary>
    public async Task<TokenWithParameters?> Optimize(ISolver solver, Formula mainFormula, SubOptimal subOptimal, bool relative, List<ExternalConstraint> externalConstraints, List<Nutrient> nutrients, OverwritableCollection<PriceData> prices, List<IngredientAnalysisValues> analysis, int? overrideCurrencyId = null, int? overridePriceWeightUnitId = null, List<Optimizer.SlackMaterialConstraint>? slackMaterialConstraints = null, List<NorrorelTypedId>? subOptimalFormulas = null, List<SubOptimalConstraint>? subOptimalConstraints = null, string optimizationSolverOptions = "", List<FormulaNoRelaxConstraint>? formulaNoRelaxConstraints = null, bool useIntegerRestrictions = true, bool applyProductionParameters = true, bool applyMaterialMinMaxRestrictions = true, int? excludedLimitTypeId = null, bool? useLocalLowerUpperLimits = null, bool? useSwingConstraintsOverride = null, MaterialDiscountsCollection? materialDiscounts = null, OptimizationType optimizationType = OptimizationType.Standard, Dictionary<int, List<Contract>>? contractsByIngredientId = null)
    {
        return await Optimize(solver, mainFormula, subOptimal, relative,
            externalConstraints.ToDictionary(x => x.Id),
            nutrients.ToDictionary(x => x.Id),
            prices,
            analysis,
            overrideCurrencyId,
            overridePriceWeightUnitId,
            slackMaterialConstraints,
            subOptimalFormulas,
            subOptimalConstraints,
            optimizationSolverOptions,
            formulaNoRelaxConstraints,
            useIntegerRestrictions,
            applyProductionParameters,
            applyMaterialMinMaxRestrictions,
            excludedLimitTypeId,
            useLocalLowerUpperLimits,
            useSwingConstraintsOverride,
            materialDiscounts,
            optimizationType,
            contractsByIngredientId);
    }

    /// <summary>
    /// Returns null when the solve is neither infeasible nor suboptimal. Otherwise it returns a
    /// token for a sub-model build error, infeasibility, a suboptimal result, or a caught
    /// NorrorelException. subOptimalConstraints and subOptimalFormulas are caller-owned lists that
    /// are only appended to.
    /// </summary>
    public async Task<TokenWithParameters?> Optimize(ISolver solver, Formula mainFormula, SubOptimal subOptimal, bool relative, IDictionary<int, ExternalConstraint> externalConstraintsById, Dictionary<int, Nutrient> nutrientsById, OverwritableCollection<PriceData> prices, List<IngredientAnalysisValues> analysis, int? overrideCurrencyId = null, int? overridePriceWeightUnitId = null, List<Optimizer.SlackMaterialConstraint>? slackMaterialConstraints = null, List<NorrorelTypedId>? subOptimalFormulas = null, List<SubOptimalConstraint>? subOptimalConstraints = null, string optimizationSolverOptions = "", List<FormulaNoRelaxConstraint>? formulaNoRelaxConstraints = null, bool useIntegerRestrictions = true, bool applyProductionParameters = true, bool applyMaterialMinMaxRestrictions = true, int? excludedLimitTypeId = null, bool? useLocalLowerUpperLimits = null, bool? useSwingConstraintsOverride = null, MaterialDiscountsCollection? materialDiscounts = null, OptimizationType optimizationType = OptimizationType.Standard, Dictionary<int, List<Contract>>? contractsByIngredientId = null)
    {
        // The timer is disposed when the method exits, and the labelled IntermediateResult calls
        // below split the elapsed time into build, commit, constraint, log, solve and solution
        // stages.
        using var sw = new StopWatchTimer($"{nameof(FormulaOptimizer)}.{nameof(Optimize)} END");
        sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(Optimize)} START");

        var formulaOptimizationHelper = new FormulaOptimizationHelper(_businessServices);

        // These three loads are started here and awaited only later, so they overlap with reading
        // the solver options and creating the model.
        var declarationConstraintSetsTask = formulaOptimizationHelper.GetDeclarationConstraintSets(mainFormula);

        var unitConverterTask =
            UnitConverterFactory.BuildUnitConverter(_businessServices);
        var priceConverterTask =
            UnitConverterFactory.BuildUnitPriceConverter(_businessServices, null, overrideCurrencyId, overridePriceWeightUnitId);

        var applicationSettings = _businessServices.ApplicationSettings;

        sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(Optimize)} Create SolverModel");
        // Each GetIntSolverOption call takes the options string by ref, so CreateSolverModel
        // receives whatever these four calls leave in it; keep them before that call. Presolve
        // defaults to 1 and any nonzero value enables it, so only an explicit 0 turns it off.
        var presolve = (SolverHelper.GetIntSolverOption("Presolve", ref optimizationSolverOptions) ?? 1) != 0;
        // The stored int is cast directly to the enum; without the option the Indicator method is
        // used.
        var blendOptimizationMethod = (BlendOptimizationMethod)(SolverHelper.GetIntSolverOption("BlendOptimizationMethod", ref optimizationSolverOptions) ?? (int)BlendOptimizationMethod.Indicator);
        var blendOptimizationScaleFactor = SolverHelper.GetIntSolverOption("BlendOptimizationScaleFactor", ref optimizationSolverOptions) ?? SolverHelper.BlendOptimizationScaleFactorDefault;
        var fixedCompositionScaleFactor = SolverHelper.GetIntSolverOption("FixedCompositionScaleFactor", ref optimizationSolverOptions) ?? SolverHelper.FixedCompositionScaleFactorDefault;

        // The model and the sub-model are both disposed when this block ends, including on the
        // early returns inside it.
        using (var model = SolverHelper.CreateSolverModel(solver, subOptimal, formulaOptimizationHelper.OptimizeMinPricePerRefNutr(mainFormula), applicationSettings, ref optimizationSolverOptions))
        using (var subModel = new SolverSubModel(model))
        {
            sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(Optimize)} Created SolverModel");

            try
            {
                // The converter tasks are awaited inside the try, so a NorrorelException from
                // loading them is turned into a token by the second catch instead of escaping.
                var optimizer = new Optimizer(_businessServices, await unitConverterTask, await priceConverterTask, externalConstraintsById, nutrientsById, optimizationType, overrideCurrencyId, overridePriceWeightUnitId, useLocalLowerUpperLimits);

                sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(Optimize)} BuildModel START");
                // Assigned before the recipe scan and BuildSubModel, both of which receive
                // mainFormula.
                mainFormula.DeclarationConstraintSets = await declarationConstraintSetsTask;
                var optimizableRecipesThatHaveMultipleOccurrences = SolverHelper.GetOptimizableRecipeTypedIdsThatHaveMultipleOccurrences(mainFormula);
                // Starts empty and is only filled by BuildSubModel; a ConcurrentBag accepts adds
                // from several threads. A non-empty bag after the build is what triggers the
                // equal-composition constraints.
                var solverColumnsForEqualCompositions = new ConcurrentBag<SolverColumnsForFormula>();
                // A null useSwingConstraintsOverride falls back to the formula's own
                // SwingUseConstraints flag. The returned columns are kept for SolutionModel after
                // the solve.
                var solverColumns = optimizer.BuildSubModel(model, subModel, null, mainFormula, relative, false, true, formulaOptimizationHelper.PricesCacheByCustomerSiteAndPriceListId(prices), analysis, 0, useSwingConstraintsOverride ?? mainFormula.SwingUseConstraints, fixedCompositionScaleFactor, useIntegerRestrictions, applyProductionParameters, applyMaterialMinMaxRestrictions, excludedLimitTypeId, false, true, optimizableRecipesThatHaveMultipleOccurrences, solverColumnsForEqualCompositions, null, slackMaterialConstraints, null, null, null, null, null, null, null, formulaNoRelaxConstraints, null, materialDiscounts, contractsByIngredientId);
                // Build errors are reported through the sub-model rather than thrown; returning
                // here skips commit and solve entirely.
                if (subModel.Error != null)
                {
                    return subModel.Error;
                }
                sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(Optimize)} BuildSubModel END");
                sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(Optimize)} CommitSubModel START");
                model.CommitSubModel(subModel);
                sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(Optimize)} CommitSubModel END");

                sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(Optimize)} CreateEqualCompositionsConstraints START");
                // Skipped when the build collected no column sets; the blend method and scale
                // factor come from the options read above.
                if (solverColumnsForEqualCompositions.Any())
                {
                    optimizer.CreateEqualCompositionsConstraints(model, solverColumnsForEqualCompositions, false, blendOptimizationMethod, blendOptimizationScaleFactor);
                }
                sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(Optimize)} CreateEqualCompositionsConstraints END");
                sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(Optimize)} SetObjective START");

                optimizer.SetObjective(model);
                sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(Optimize)} SetObjective END");
                sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(Optimize)} Log START");
                // Writes the model in MPS and LP form; the same pair is written before every solve
                // in this class.
                solver.LogMPS();
                solver.Loglp();
                sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(Optimize)} Log END");
                sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(Optimize)} Solve START");
                // Only Presolve is taken from the options; the other SolverOptions members keep
                // their defaults.
                var solverSolution = solver.Solve(new SolverOptions { Presolve = presolve });
                sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(Optimize)} Solve END");

                sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(Optimize)} SolutionModel START");
                // The solution is applied before its status is checked, so this also runs for
                // infeasible and suboptimal outcomes.
                await formulaOptimizationHelper.SolutionModel(optimizer, model, solverColumns, null, mainFormula, solverSolution);
                sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(Optimize)} SolutionModel END");

                // Suboptimal constraints are collected only when the caller passed a list and the
                // model was created with SubOptimal.All.
                if (subOptimalConstraints != null && model.SubOptimal == SubOptimal.All)
                {
                    subOptimalConstraints.AddRange(optimizer.SubOptimalConstraints(mainFormula, model, solverSolution, formulaNoRelaxConstraints));
                }
                // Infeasibility is checked first, so an infeasible solve never adds to
                // subOptimalFormulas.
                if (solverSolution.Status == SolverStatus.Infeasible)
                {
                    return new TokenWithParameters(BestmixToken.ErrMsg_OptimizeInfeasible);
                }
                if (optimizer.IsSubOptimal(model, solverSolution))
                {
                    // A null subOptimalFormulas list is skipped by the null-conditional call, but
                    // the suboptimal token is still returned.
                    subOptimalFormulas?.AddRange(optimizer.SubOptimalFormulas(model, solverSolution));
                    return new TokenWithParameters(BestmixToken.ErrMsg_OptimizeSubOptimal);
                }
            }
            catch (NorrorelException ex) when (ex.Code == NorrorelExceptionCode.GurobiOptimization)
            {
                // throw gurobi feature not available exception
                throw;
            }
            catch (NorrorelException ex)
            {
                // Any other NorrorelException becomes a token carrying its message; exceptions of
                // other types are not caught and propagate to the caller.
                return new TokenWithParameters(ex.Message);
            }
        }

        // Reached only when no token was returned inside the blocks above, after the model and
        // sub-model have been disposed.
        SolverHelper.ClearModel(solver);

        return null;
    }

    /// <summary>
    /// Returns a base row first, then one row per slack constraint whose material got an evaluation
    /// entry, in slackMaterialConstraints order. GlobalResult stays null unless the build failed or
    /// a non-Gurobi NorrorelException was caught, and rows gathered before that are kept.
    /// </summary>
    public async Task<MaterialEvaluationResults> EvaluateMaterials(ISolver solver, string optimizationSolverOptions, Formula mainFormula, List<Optimizer.SlackMaterialConstraint> slackMaterialConstraints, SubOptimal subOptimal, bool relative, IDictionary<int, ExternalConstraint> externalConstraintsById, Dictionary<int, Nutrient> nutrientsById, OverwritableCollection<PriceData> prices, List<IngredientAnalysisValues> analysis, OptimizationType optimizationType, int? overrideCurrencyId = null, int? overridePriceWeightUnitId = null)
    {
        var result = new MaterialEvaluationResults
        {
            GlobalResult = null,
            EvaluationResults = [],
        };
        // True when any slack constraint targets the concentrate; the concentrate sub-recipe is
        // then looked up with Single, which throws unless mainFormula has exactly one.
        var addToConcentrate = slackMaterialConstraints.Any(x => x.MaterialConstraint.IsConcentrate);

        using var sw = new StopWatchTimer($"{nameof(FormulaOptimizer)}.{nameof(EvaluateMaterials)} END");
        sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(EvaluateMaterials)} START");

        var formulaOptimizationHelper = new FormulaOptimizationHelper(_businessServices);

        var declarationConstraintSetsTask = formulaOptimizationHelper.GetDeclarationConstraintSets(mainFormula);

        var unitConverterTask =
            UnitConverterFactory.BuildUnitConverter(_businessServices);
        var priceConverterTask =
            UnitConverterFactory.BuildUnitPriceConverter(_businessServices, null, overrideCurrencyId, overridePriceWeightUnitId);
        var unitConverterCompositionTask =
            UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
        var unitConverterNutrientTask =
            UnitConverterFactory.BuildUnitNutrientConverter(_businessServices);

        // All five loads are awaited together before the model exists, so the Result reads below
        // do not block. A failure in any of them surfaces here, outside the try, as an exception
        // rather than as GlobalResult.
        await Task.WhenAll(declarationConstraintSetsTask, unitConverterTask, priceConverterTask, unitConverterCompositionTask, unitConverterNutrientTask);

        mainFormula.DeclarationConstraintSets = await declarationConstraintSetsTask;
        var unitConverter = unitConverterTask.Result;
        var priceConverter = priceConverterTask.Result;
        var unitConverterComposition = unitConverterCompositionTask.Result;
        var unitConverterNutrient = unitConverterNutrientTask.Result;

        var applicationSettings = _businessServices.ApplicationSettings;

        // One FormulaHelper is shared by the composition-amounts helper and every
        // ProcessEvaluationResults call.
        var formulaHelper = new FormulaHelper(_businessServices);
        var formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(_businessServices, formulaHelper);

        sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(EvaluateMaterials)} Create SolverModel");

        // The min-price-per-reference-nutrient argument is fixed to false. The options string is
        // passed as is, with no Presolve or blend options read from it, and every solve below uses
        // default SolverOptions.
        using (var model = SolverHelper.CreateSolverModel(solver, subOptimal, false, applicationSettings, optimizationSolverOptions))
        using (var subModel = new SolverSubModel(model))
        {
            sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(EvaluateMaterials)} Created SolverModel");

            try
            {
                var optimizer = new Optimizer(_businessServices, unitConverter, priceConverter, externalConstraintsById, nutrientsById, optimizationType, overrideCurrencyId, overridePriceWeightUnitId);

                sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(EvaluateMaterials)} BuildModel START");
                var optimizableRecipesThatHaveMultipleOccurrences = SolverHelper.GetOptimizableRecipeTypedIdsThatHaveMultipleOccurrences(mainFormula);
                var solverColumnsForEqualCompositions = new ConcurrentBag<SolverColumnsForFormula>();
                // Uses fixed settings in place of Optimize's parameters: the formula's own swing
                // flag, composition scale factor 1, integer, production and material min/max
                // restrictions all on, and no excluded limit type.
                var solverColumns = optimizer.BuildSubModel(model, subModel, null, mainFormula, relative, false, true, formulaOptimizationHelper.PricesCacheByCustomerSiteAndPriceListId(prices), analysis, 0, mainFormula.SwingUseConstraints, 1, true, true, true, null, false, true, optimizableRecipesThatHaveMultipleOccurrences, solverColumnsForEqualCompositions, null, slackMaterialConstraints);
                // A build error becomes GlobalResult and leaves EvaluationResults empty; nothing
                // is committed or solved.
                if (subModel.Error != null)
                {
                    result.GlobalResult = subModel.Error;
                }
                else
                {
                    sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(EvaluateMaterials)} BuildSubModel END");
                    sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(EvaluateMaterials)} CommitSubModel START");
                    model.CommitSubModel(subModel);
                    sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(EvaluateMaterials)} CommitSubModel END");

                    sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(EvaluateMaterials)} CreateEqualCompositionsConstraints START");
                    if (solverColumnsForEqualCompositions.Any())
                    {
                        // Equal compositions here always use the Indicator method with scale
                        // factor 1.
                        optimizer.CreateEqualCompositionsConstraints(model, solverColumnsForEqualCompositions, false, BlendOptimizationMethod.Indicator, 1);
                    }
                    sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(EvaluateMaterials)} CreateEqualCompositionsConstraints END");

                    sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(EvaluateMaterials)} SetObjective START");
                    optimizer.SetObjective(model);
                    sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(EvaluateMaterials)} SetObjective END");

                    sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(EvaluateMaterials)} ExcludeEvaluationMaterials START");
                    // The variables' original bounds are captured here, after the objective is set
                    // and before any bound changes, so later includes can restore them.
                    var evaluationSolverMaterialByIngredientDomainKey = GetEvaluationSolverMaterials(solverColumns, mainFormula, slackMaterialConstraints, addToConcentrate);
                    // Every evaluated material is excluded before the base solve, so the base row
                    // describes the formula without any of them.
                    evaluationSolverMaterialByIngredientDomainKey.Values.ForEach(evaluationMaterial => evaluationMaterial.ExcludeMaterial(solver));
                    sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(EvaluateMaterials)} ExcludeEvaluationMaterials END");

                    sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(EvaluateMaterials)} Log START");
                    solver.LogMPS();
                    solver.Loglp();
                    sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(EvaluateMaterials)} Log END");

                    sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(EvaluateMaterials)} Solve START");
                    var solverSolution = solver.Solve(new SolverOptions());
                    sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(EvaluateMaterials)} Solve END");

                    sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(EvaluateMaterials)} ProcessEvaluationResults Base case START");
                    // The base row is keyed by the main formula's own typed id rather than by a
                    // material.
                    var materialTypedKey = new MaterialTypedKey(mainFormula.GetTypedId());
                    var evaluationResultRow = await ProcessEvaluationResults(materialTypedKey, analysis, optimizer, model, mainFormula, solverSolution, formulaHelper, formulaCalculateCompositionAmountsHelper, unitConverterComposition, unitConverterNutrient);
                    result.EvaluationResults.Add(evaluationResultRow);
                    sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(EvaluateMaterials)} ProcessEvaluationResults Base case END");

                    // Each pass includes one material, solves, records a row and excludes it
                    // again. The model returns to the base state after every pass, so each row
                    // differs from the base case by exactly one material.
                    foreach (var materialConstraint in slackMaterialConstraints.Select(x => x.MaterialConstraint))
                    {
                        var materialTypedKeyX = new MaterialTypedKey(materialConstraint.MaterialTypedId, materialConstraint.IsConcentrate);
                        // A null lookup means no evaluation entry was built for this key, and the
                        // constraint is skipped without a row.
                        var evalMaterial = evaluationSolverMaterialByIngredientDomainKey.GetValueForKey(materialTypedKeyX);
                        if (evalMaterial != null)
                        {
                            sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(EvaluateMaterials)} Add Material {materialTypedKeyX} START");

                            // Throws through Ensure.That when the constraint's material does not
                            // match the stored key.
                            evalMaterial.IncludeMaterial(solver, materialConstraint);

                            sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(EvaluateMaterials)} Solve Material {materialTypedKeyX} Log START");
                            solver.LogMPS();
                            solver.Loglp();
                            sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(EvaluateMaterials)} Solve Material {materialTypedKeyX} Log END");
                            sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(EvaluateMaterials)} Solve Material {materialTypedKeyX} START");
                            solverSolution = solver.Solve(new SolverOptions());
                            sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(EvaluateMaterials)} Solve Material {materialTypedKeyX} END");

                            sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(EvaluateMaterials)} ProcessEvaluationResults Material {materialTypedKeyX} START");
                            evaluationResultRow = await ProcessEvaluationResults(materialTypedKeyX, analysis, optimizer, model, mainFormula, solverSolution, formulaHelper, formulaCalculateCompositionAmountsHelper, unitConverterComposition, unitConverterNutrient);
                            result.EvaluationResults.Add(evaluationResultRow);
                            sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(EvaluateMaterials)} ProcessEvaluationResults Material {materialTypedKeyX} END");
                            // Restores the base bounds before the next material is included;
                            // without it, included materials would accumulate across solves.
                            evalMaterial.ExcludeMaterial(solver);

                            sw.IntermediateResult($"{nameof(FormulaOptimizer)}.{nameof(EvaluateMaterials)} Add Material {materialTypedKeyX} END");
                        }
                    }
                }
            }
            catch (NorrorelException ex) when (ex.Code == NorrorelExceptionCode.GurobiOptimization)
            {
                // throw gurobi feature not available exception
                throw;
            }
            catch (NorrorelException ex)
            {
                // Rows added before the exception stay in EvaluationResults next to this global
                // message.
                result.GlobalResult = new TokenWithParameters(ex.Message);
            }
        }

        // Reached whenever no exception escapes, including after a build error.
        SolverHelper.ClearModel(solver);

        return result;
    }

    /// <summary>
    /// Creates one entry per slack constraint whose material has a column in the right parent: the
    /// main formula for ordinary materials, and the single concentrate sub-recipe for concentrate
    /// ones. Each entry lists the column variable, marked as not slack, followed by the
    /// constraint's slack variables, marked as slack.
    /// </summary>
    private static Dictionary<MaterialTypedKey, EvaluationSolverMaterial> GetEvaluationSolverMaterials(List<SolverColumn> solverColumns, Formula mainFormula, List<Optimizer.SlackMaterialConstraint> slackMaterialConstraints, bool addedToConcentrate)
    {
        var evaluationSolverMaterialByIngredientDomainKey = new Dictionary<MaterialTypedKey, EvaluationSolverMaterial>();

        var mainFormulaTypedId = mainFormula.GetTypedId();
        // NorrorelTypedId.None is used only when no slack constraint targets the concentrate, so
        // no concentrate key is ever compared with it.
        var concentrateTypedId = addedToConcentrate ? mainFormula.IncludedSubRecipes.Single(x => x.IsConcentrate).GetTypedId() : NorrorelTypedId.None;
        foreach (var materialConstraint in slackMaterialConstraints)
        {
            var materialTypedKey = new MaterialTypedKey(materialConstraint.MaterialConstraint.MaterialTypedId, materialConstraint.MaterialConstraint.IsConcentrate);
            var evaluationVariables = new List<EvaluationSolverVariable>();
            var parentFormulaTypedId = materialTypedKey.IsConcentrate ? concentrateTypedId : mainFormulaTypedId;
            // Matches on material id, concentrate flag and first-level parent, so the same
            // material at both levels resolves to separate columns. SingleOrDefault throws if two
            // columns still match, and a missing column skips the constraint.
            var solverColumn = solverColumns.SingleOrDefault(x => x.MaterialConstraint.MaterialTypedId == materialTypedKey.TypedId && x.MaterialConstraint.IsConcentrate == materialTypedKey.IsConcentrate && x.FirstLevelEntityTypedId == parentFormulaTypedId);
            if (solverColumn != null)
            {
                evaluationVariables.Add(new EvaluationSolverVariable(false, solverColumn.SolverVariable));
                if (!materialConstraint.SlackSolverVariables.IsNullOrEmpty())
                {
                    evaluationVariables.AddRange(materialConstraint.SlackSolverVariables.Select(solverVariable => new EvaluationSolverVariable(true, solverVariable)));
                }

                // Add throws ArgumentException when two slack constraints with the same material
                // key both have a column.
                evaluationSolverMaterialByIngredientDomainKey.Add(materialTypedKey, new EvaluationSolverMaterial(materialTypedKey, evaluationVariables));
            }
        }

        return evaluationSolverMaterialByIngredientDomainKey;
    }

    /// <summary>
    /// Turns one solve into a row holding the status, the objective price per unit of formula, and
    /// the material's absolute amount, percentage and dry-matter share within its parent formula.
    /// The amount calculations on mainFormula are rerun on each call, so the values read afterwards
    /// belong to this solve.
    /// </summary>
    private async Task<IngredientEvaluationResultRow> ProcessEvaluationResults(MaterialTypedKey materialTypedKey, List<IngredientAnalysisValues> analysis, Optimizer optimizer, SolverModel model, Formula mainFormula, SolverSolution solverSolution, FormulaHelper formulaHelper, FormulaCalculateCompositionAmountsHelper formulaCalculateCompositionAmountsHelper, UnitConverterComposition unitConverterComposition, UnitConverterNutrient unitConverterNutrient)
    {
        // Infeasible takes precedence, and IsSubOptimal is asked only when the solve was not
        // infeasible.
        var optimizationStatus = BestmixFormulaOptimizationStatus.Optimal;
        if (solverSolution.Status == SolverStatus.Infeasible)
        {
            optimizationStatus = BestmixFormulaOptimizationStatus.Infeasible;
        }
        else if (optimizer.IsSubOptimal(model, solverSolution))
        {
            optimizationStatus = BestmixFormulaOptimizationStatus.Suboptimal;
        }

        // Called with no-op callbacks, before the amount calculations below, which work from
        // mainFormula.
        optimizer.GetMaterialAmounts(model, null, mainFormula, "", mainFormula, true, solverSolution, 1, _ => { }, _ => { }, false);

        // For a concentrate material the shares are taken within the concentrate sub-recipe;
        // Single throws unless exactly one exists.
        var parentFormula = materialTypedKey.IsConcentrate ? mainFormula.IncludedSubRecipes.Single(x => x.IsConcentrate) : mainFormula;
        await formulaCalculateCompositionAmountsHelper.CalculateAmounts(mainFormula);
        formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsFormulaAbsolutePercentage(mainFormula, parentFormula, unitConverterComposition);
        await formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsAbsoluteDMMain(mainFormula, analysis, formulaHelper, unitConverterComposition, unitConverterNutrient);

        // Both totals below are divided by the sum returned here. With totals 200 and 176 and a
        // sum of 2, they become 100 and 88. The balance ratio is unaffected, but the material's
        // dry-matter share is divided by the reduced total.
        var sumForParentCompositionDisplayFactor = formulaHelper.ApplyCompositionDisplayFactor(mainFormula, parentFormula);

        var totalVisualAmountAbsoluteMain = mainFormula.Composition.Sum(x => x.VisualAmountAbsoluteMain.GetValueOrDefault()) / sumForParentCompositionDisplayFactor;
        var totalVisualAmountAbsoluteDMMain = mainFormula.Composition.Sum(x => x.VisualAmountAbsoluteDMMain.GetValueOrDefault()) / sumForParentCompositionDisplayFactor;

        // The balance is the dry-matter to as-is ratio of the whole formula, for example 88 / 100
        // = 0.88. It is 0.0 for infeasible solves or a zero as-is total, which avoids dividing by
        // zero. Statuses are compared by Name.
        var balance = (optimizationStatus.Name == BestmixFormulaOptimizationStatus.Optimal.Name || optimizationStatus.Name == BestmixFormulaOptimizationStatus.Suboptimal.Name) && totalVisualAmountAbsoluteMain != 0.0 ? totalVisualAmountAbsoluteDMMain / totalVisualAmountAbsoluteMain : 0.0;

        // When the material is not in the parent composition, all three amounts stay null in the
        // row.
        var compositionValue = parentFormula.FormulaComposition.Find(materialTypedKey.TypedId, materialTypedKey.IsConcentrate);
        double? amountAbsolute = null;
        double? amountPercentage = null;
        double? visualAmountAbsoluteDMMain = null;
        if (compositionValue != null)
        {
            amountAbsolute = compositionValue.VisualAmountAbsolute;
            amountPercentage = compositionValue.VisualAmountPercentage;
            // Gives the material's share of the total dry matter, for example 8.8 / 88 = 0.1; a
            // zero or missing amount yields 0.0 without dividing.
            visualAmountAbsoluteDMMain = compositionValue.VisualAmountAbsoluteDMMain.GetValueOrDefault() != 0.0
                ? compositionValue.VisualAmountAbsoluteDMMain / totalVisualAmountAbsoluteDMMain
                : 0.0;
        }

        var priceWeight = _businessServices.WorkingDataSet.PriceWeightUnit.Factor;
        // Sums AmountAbsolute, not the visual amounts used for the balance.
        var totalAmountAbsolute = mainFormula.Composition.Sum(x => x.AmountAbsolute.GetValueOrDefault());
        // Left null for infeasible solves, so such a row carries no price.
        double? totalPrice = (optimizationStatus.Name == BestmixFormulaOptimizationStatus.Optimal.Name || optimizationStatus.Name == BestmixFormulaOptimizationStatus.Suboptimal.Name) ? optimizer.GetCorrectedObjectiveValue(model, solverSolution) : null;
        if (totalPrice != null)
        {
            // Percentual formulas keep the corrected objective as is. Others are turned into a
            // price per price-weight unit, for example 250 / (1000 × 1) = 0.25.
            if (!mainFormula.IsPercentual)
            {
                totalPrice /= totalAmountAbsolute * priceWeight;
            }
            // The price is then scaled to the reference nutrient. For example, 0.25 × 0.9 / 0.88 ≈
            // 0.256. Without a reference value the price stays unscaled; with a reference value but
            // zero balance, the price is reported as 0.
            if (mainFormula.ReferenceNutrientValue != null && balance != 0.0)
            {
                totalPrice *= mainFormula.ReferenceNutrientValue / balance;
            }
            else if (mainFormula.ReferenceNutrientValue != null)
            {
                totalPrice = 0.0;
            }
        }

        return new IngredientEvaluationResultRow(materialTypedKey, optimizationStatus.Name, totalPrice, amountAbsolute, amountPercentage, visualAmountAbsoluteDMMain);
    }

    /// <summary>
    /// Groups a material's column variable and slack variables under its key, so the whole material
    /// can be excluded or included with one call.
    /// </summary>
    private class EvaluationSolverMaterial
    {
        public EvaluationSolverMaterial(MaterialTypedKey materialTypedKey, List<EvaluationSolverVariable> evaluationSolverVariables)
        {
            MaterialTypedKey = materialTypedKey;
            EvaluationSolverVariables = evaluationSolverVariables;
        }

        public MaterialTypedKey MaterialTypedKey { get; }

        public List<EvaluationSolverVariable> EvaluationSolverVariables { get; }

        public void ExcludeMaterial(ISolver solver)
        {
            EvaluationSolverVariables.ForEach(x => x.ExcludeVariable(solver));
        }

        /// <summary>
        /// withSlackVariable is true when the material has any slack variable, and it decides
        /// whether the column variable gets null bounds or its original bounds back.
        /// </summary>
        public void IncludeMaterial(ISolver solver, MaterialConstraint materialConstraint)
        {
            Ensure.That(materialConstraint.MaterialTypedId == MaterialTypedKey.TypedId && materialConstraint.IsConcentrate == MaterialTypedKey.IsConcentrate, "The material of the constraint must match the material of the solver variables.");

            var withSlackVariable = EvaluationSolverVariables.Any(x => x.IsSlackVariable);
            EvaluationSolverVariables.ForEach(x => x.IncludeVariable(solver, withSlackVariable));
        }
    }

    /// <summary>
    /// Wraps one solver variable with a slack flag and the bounds it had when wrapped. Exclude and
    /// include set opposite states: an excluded material holds its column variable at 0, while an
    /// included one holds its slack variables at 0.
    /// </summary>
    private class EvaluationSolverVariable
    {
        public EvaluationSolverVariable(bool isSlackVariable, SolverVariable? solverVariable)
        {
            IsSlackVariable = isSlackVariable;
            SolverVariable = solverVariable;

            // For a null variable the original bounds stay null, so restoring them passes null for
            // both.
            if (SolverVariable != null)
            {
                OriginalMinimum = SolverVariable.Minimum;
                OriginalMaximum = SolverVariable.Maximum;
            }
        }

        public bool IsSlackVariable { get; }

        public SolverVariable? SolverVariable { get; }

        public double? OriginalMinimum { get; }

        public double? OriginalMaximum { get; }

        public void ExcludeVariable(ISolver solver)
        {
            if (IsSlackVariable)
            {
                solver.SetVariableBound(SolverVariable, null, null);
            }
            else
            {
                solver.SetVariableBound(SolverVariable, 0.0, 0.0);
            }
        }

        public void IncludeVariable(ISolver solver, bool withSlackVariable)
        {
            if (IsSlackVariable)
            {
                solver.SetVariableBound(SolverVariable, 0.0, 0.0);
            }
            else if (withSlackVariable)
            {
                solver.SetVariableBound(SolverVariable, null, null);
            }
            else
            {
                // Only a material without slack variables gets its captured bounds back; these are
                // the bounds from when GetEvaluationSolverMaterials ran.
                solver.SetVariableBound(SolverVariable, OriginalMinimum, OriginalMaximum);
            }
        }
    }
}
