/*
 * Configures and runs the multiblend solve for one recipe multiblend. The field initializers
 * combine project template switches, recipe settings and the MultiblendSilver and MultiblendGold
 * permissions to decide whether contracts, bin allocation, priority rules and alternative
 * solutions apply. Solve takes an already built solver model and an options string, may run a
 * two-pass production-minimum presolve, sets up the solution pool, calls LogModel and SolveModel,
 * and returns the solution. In presolve mode the second pass fixes the production-minimum binaries
 * to what the first pass chose, so it runs only after an optimal first pass.
 */
#nullable disable
using System;
using System.Globalization;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Optimization.Solvers;
using Bestmix.Optimization.Solvers.Gurobi;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class MultiblendOptimizer(
    IBestmixSharedBusinessServices businessServices,
    RecipeMultiblend recipeMultiblend,
    RecipeMultiblendSharedState sharedState,
    OptimizationType? optimizationType = null
)
{
    private const int _globalSiteId = -1;
    private const int _globalDimensionId = -1;
    private const double _minimumForecastTol = 0.00001;

    private RecipeMultiblend _recipeMultiblend = recipeMultiblend;

    private readonly IBestmixSharedBusinessServices _businessServices = businessServices;

    private readonly RecipeMultiblendSharedState _sharedState = sharedState;

    /// <summary>
    /// Both feature flags are read once, at construction, from the permissions of the services'
    /// context.
    /// </summary>
    private bool _hasFeatureMultiblendSilver =
        ((ISharedBusinessServices)businessServices).Context.Permissions.HasFeature((NorrorelFeature)BestmixFeature.MultiblendSilver);

    private bool _hasFeatureMultiblendGold =
        ((ISharedBusinessServices)businessServices).Context.Permissions.HasFeature((NorrorelFeature)BestmixFeature.MultiblendGold);

    /// <summary>
    /// Uses the recipe's UseLocalLowerUpperLimits setting, while the instance below always passes
    /// true; both resolve the optimization type the same way as _optimizationType, where an
    /// explicit argument wins over the shared state's solver model type.
    /// </summary>
    private readonly HasMinMaxLowerUpperLimit _hasMinMaxLowerUpperLimitLocal = new(
        businessServices,
        optimizationType ?? sharedState.GetSolverModelOptimizationType(),
        recipeMultiblend.UseLocalLowerUpperLimits);

    private readonly HasMinMaxLowerUpperLimit _hasMinMaxLowerUpperLimit = new(
        businessServices,
        optimizationType ?? sharedState.GetSolverModelOptimizationType(),
        true);

    private readonly OptimizationType _optimizationType = optimizationType ?? sharedState.GetSolverModelOptimizationType();

    /// <summary>
    /// Contract calculation needs the template switch, the recipe flag and MultiblendSilver, and is
    /// always off for multi-dimension recipes.
    /// </summary>
    private readonly bool _calculateWithContract =
        sharedState.ProjectTemplate.ApplyContract == true
        && recipeMultiblend.CalculateWithContract
        && ((ISharedBusinessServices)businessServices).Context.Permissions.HasFeature((NorrorelFeature)BestmixFeature.MultiblendSilver)
        && !recipeMultiblend.IsMultiDimension;

    /// <summary>
    /// True only when neither stock nor contract stock is applied and contract calculation is off.
    /// The contract test restates _calculateWithContract because a field initializer cannot read
    /// another instance field, so keep both expressions in step.
    /// </summary>
    private readonly bool _hasOnlyMarket =
        sharedState.ProjectTemplate.ApplyStock != true
        && sharedState.ProjectTemplate.ApplyContractStock != true
        && !(
            sharedState.ProjectTemplate.ApplyContract == true
            && recipeMultiblend.CalculateWithContract
            && ((ISharedBusinessServices)businessServices).Context.Permissions.HasFeature((NorrorelFeature)BestmixFeature.MultiblendSilver)
            && !recipeMultiblend.IsMultiDimension
        );

    /// <summary>
    /// Bin allocation needs the template switch and the recipe flag, and either MultiblendSilver or
    /// MultiblendGold suffices.
    /// </summary>
    private bool _calculateWithBinAllocation =
        sharedState.ProjectTemplate.ApplyBinAllocation == true
        && recipeMultiblend.CalculateWithBinAllocation
        && (
            ((ISharedBusinessServices)businessServices).Context.Permissions.HasFeature((NorrorelFeature)BestmixFeature.MultiblendSilver)
            || ((ISharedBusinessServices)businessServices).Context.Permissions.HasFeature((NorrorelFeature)BestmixFeature.MultiblendGold)
        );

    /// <summary>
    /// The priority rule applies only when at least one of stock, contract stock or contract
    /// calculation is active and the recipe asks for it.
    /// </summary>
    private bool _usePriorityRule =
        (sharedState.ProjectTemplate.ApplyStock == true
         || sharedState.ProjectTemplate.ApplyContractStock == true
         || (sharedState.ProjectTemplate.ApplyContract == true
             && recipeMultiblend.CalculateWithContract
             && ((ISharedBusinessServices)businessServices).Context.Permissions.HasFeature((NorrorelFeature)BestmixFeature.MultiblendSilver)
             && !recipeMultiblend.IsMultiDimension))
        && recipeMultiblend.UsePriorityRule;

    /// <summary>
    /// Same gate as _calculateWithBinAllocation plus the recipe's ShowAlternativeSolutions; Solve
    /// uses it as the per-pass default for pool settings.
    /// </summary>
    private bool _showAlternativeSolutions =
        sharedState.ProjectTemplate.ApplyBinAllocation == true
        && recipeMultiblend.CalculateWithBinAllocation
        && (
            ((ISharedBusinessServices)businessServices).Context.Permissions.HasFeature((NorrorelFeature)BestmixFeature.MultiblendSilver)
            || ((ISharedBusinessServices)businessServices).Context.Permissions.HasFeature((NorrorelFeature)BestmixFeature.MultiblendGold))
        && recipeMultiblend.ShowAlternativeSolutions;

    /// <summary>
    /// loadSolution is handed to SolveModel; a null sw skips all timing output.
    /// </summary>
    private SolverSolution Solve(
        SolverModel model,
        string optimizationSolverOptions,
        bool loadSolution,
        StopWatchTimer sw = null)
    {
        SolverSolution solution = null;

        // Defaults to 1 when the option is absent; the value is held as a double and compared
        // against the enum cast to double.
        double productionMinimumMethod = SolverHelper.GetIntSolverOption(
                "ProductionMinimumMethod",
                ref optimizationSolverOptions)
            ?? 1;

        // Als we methode 4 hebben (voorcheck), dan lossen we eerst een keer het model op zonder binary productieminima variabelen gefixeerd.
        // Na de keuze is geslecteerd, worden de binary productieminima variabelen gefixeerd.
        var counter = 0;
        // Runs once normally, and twice only in presolve mode when the first pass is optimal.
        bool againIfPreSolveProductionMinimaLevels;
        do
        {
            counter++;
            // Reset on every pass because the presolve pass turns it off for its own run.
            var showAlternativeSolutions = _showAlternativeSolutions;
            var poolSolutions = 1;
            if (productionMinimumMethod == (double)ProductionMinimumMethod.MethodPreSolve)
            {
                // With no production-minimum binaries there is nothing to presolve, so the first
                // pass jumps straight to the post branch: a single solve with the post MIP gap,
                // after which the loop stops because counter is 2.
                if (counter == 1 && model.ProductionMinimaBinaries.IsNullOrEmpty()) counter = 2;

                // Presolve pass: only binaries whose Minimum equals Maximum are widened to 0..1 so
                // the solver may choose their value.
                if (counter == 1)
                {
                    // Voorcheck productieminima
                    foreach (var productionMinimumVariable in model.ProductionMinimaBinaries.Where(x => x.Minimum == x.Maximum))
                        model.Solver.SetVariableBound(productionMinimumVariable, 0, 1);
                    var productionMinimumMIPGap = SolverHelper.GetStringSolverOption(
                                                      "ProductionMinimumMIPGapPre",
                                                      ref optimizationSolverOptions);
                    // Default gap when the option is blank; parsing with the invariant culture
                    // reads exponent notation the same under any locale, and an unparsable value
                    // throws.
                    if (string.IsNullOrWhiteSpace(productionMinimumMIPGap)) productionMinimumMIPGap = "5e-4";
                    model.Solver.SetMIPGap(double.Parse(productionMinimumMIPGap, NumberStyles.Any, CultureInfo.InvariantCulture));
                    // The presolve pass never searches for a multi-solution pool.
                    showAlternativeSolutions = false;
                    if (model.Solver is Solver_gurobi) poolSolutions = 2; // Werk niet goed, poolSolutions = 0 met keuzeregel
                }
                else
                {
                    // Here solution holds the first pass result; when counter was forced to 2 it
                    // is null, but the guard skips the loop since the list is empty.
                    if (model.ProductionMinimaBinaries.IsNotNullOrEmpty())
                        foreach (var productionMinimumVariable in model.ProductionMinimaBinaries)
                        {
                            var value = solution.VariableValue(productionMinimumVariable);
                            double minimum;
                            double maximum;
                            // Every binary is fixed from its first-pass value: 0.00005 is below
                            // the 0.0001 tolerance and becomes 0..0, while 0.3 or 0.9998 both
                            // become 1..1.
                            if (Math.Abs(value) < 0.0001)
                            {
                                minimum = 0;
                                maximum = 0;
                            }
                            else
                            {
                                minimum = 1;
                                maximum = 1;
                            }

                            model.Solver.SetVariableBound(productionMinimumVariable, minimum, maximum);
                        }

                    // Optimale oplossing productie en productie minima
                    var productionMinimumMIPGap = SolverHelper.GetStringSolverOption(
                                                      "ProductionMinimumMIPGapPost",
                                                      ref optimizationSolverOptions);
                    // Default post gap of 1e-4 is tighter than the 5e-4 presolve default.
                    if (string.IsNullOrWhiteSpace(productionMinimumMIPGap)) productionMinimumMIPGap = "1e-4";
                    model.Solver.SetMIPGap(double.Parse(productionMinimumMIPGap, NumberStyles.Any, CultureInfo.InvariantCulture));
                }
            }

            // Without options the pool uses search mode 2 and keeps 5 solutions.
            if (showAlternativeSolutions)
            {
                var poolSearchMode = SolverHelper.GetIntSolverOption(
                                         "PoolSearchMode",
                                         ref optimizationSolverOptions)
                                     ?? 2;
                poolSolutions = SolverHelper.GetIntSolverOption(
                                    "PoolSolutions",
                                    ref optimizationSolverOptions)
                                ?? 5;
                model.Solver.SetSolutions(poolSearchMode, poolSolutions);
            }
            else
            {
                // Search mode 0 with poolSolutions of 1, or 2 on a Gurobi presolve pass.
                model.Solver.SetSolutions(0, poolSolutions);
            }

            sw?.IntermediateResult("MultiblendOptimizer.OptimizeMultiblend logging model");
            LogModel(model);
            sw?.IntermediateResult("MultiblendOptimizer.OptimizeMultiblend logging model done");
            sw?.IntermediateResult("MultiblendOptimizer.OptimizeMultiblend solving model with global constraints");
            // Overwrites the previous pass, so a first-pass result survives only when the loop
            // ends after it.
            solution = SolveModel(model.Solver, loadSolution);
            sw?.IntermediateResult("MultiblendOptimizer.OptimizeMultiblend solving done");

            // Als ingesteld, en de oplossing is optimaal, en het is de eerste optimalisatie, dan doen we hem nog een keer, met aangepaste binaries.
            againIfPreSolveProductionMinimaLevels =
                solution.Status == SolverStatus.Optimal
                && productionMinimumMethod == (double)ProductionMinimumMethod.MethodPreSolve
                && counter == 1;
        } while (againIfPreSolveProductionMinimaLevels);

        // In presolve mode a non-optimal first pass is returned as is, leaving the widened
        // binaries in the model.
        return solution;
    }
}
