/*
 * Builds the argument for a recipe multiblend optimisation from a single-blend solver name, a
 * batch-project flag, an optimisation type and an optional solver-options string. Each setting is
 * looked up first in the options string and otherwise in application settings. The options string
 * is passed by reference to every SolverHelper read, and whatever it holds afterwards is what gets
 * stored in the argument.
 */
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;

namespace Bestmix.Frontend.ViewModels.Helpers;

public static class MultiblendSolverHelper
{
    public static RecipeMultiblendOptimizeArg GetRecipeMultiblendOptimizeArg(
    string singleblendLinearSolverName,
    bool isBatchProject,
    OptimizationType optimizationType,
    string? optimizationSolverOptions)
    {
        var multiblend = isBatchProject;
        var mBlendLinearSolverName = SolverHelper.GetStringSolverOption("MultiblendSolverOneByOne", ref optimizationSolverOptions);
        // Only an exact "HiGHS" name selects HiGHS; any other name falls back to lp_solve before
        // the multiblend setting is applied.
        var solverKind = singleblendLinearSolverName == "HiGHS" ? SolverKind.HiGHS : SolverKind.Lpsolve;

        if (mBlendLinearSolverName == null)
            mBlendLinearSolverName = ConfigurationAppSettings.Get("MultiblendSolverOneByOne");

        // The kind derived from the single-blend name is passed as the fallback for the one-by-one
        // solver name.
        solverKind = SolverHelper.DetermineSolverKind(mBlendLinearSolverName, solverKind);
        // For the quadratic solver, Gurobi is the fallback kind, and the name comes from the
        // options string or else from application settings.
        var batchQuadratic = SolverHelper.DetermineSolverKind(SolverHelper.GetStringSolverOption("MultiblendSolver", ref optimizationSolverOptions) ?? ConfigurationAppSettings.Get("MultiblendSolver"), SolverKind.Gurobi);

        var isParallel = true;
        var optimizeOneByOneInParallel = SolverHelper.GetIntSolverOption("OptimizeOnebyOneInParallel", ref optimizationSolverOptions);
        var buildSubModelsInParallel = SolverHelper.GetIntSolverOption("BuildSubModelsInParallel", ref optimizationSolverOptions);
        // Batch projects read OptimizeOnebyOneInParallel, while other projects read
        // BuildSubModelsInParallel.
        var fallbackValue = multiblend ? optimizeOneByOneInParallel : buildSubModelsInParallel;

        // If the app setting is missing or not a valid bool, TryParse sets isParallel to false,
        // overriding its initial true.
        if (fallbackValue == null)
            bool.TryParse(ConfigurationAppSettings.Get(multiblend ? "MultiblendOptimizeOnebyOneInParallel" : "MultiblendBuildSubModelsInParallel"), out isParallel);
        else
            isParallel = fallbackValue != 0;

        // Only the exact string "1" enables this option; "true" or "2" leave it off.
        var removeRedundantFixedQuadraticConstraints = SolverHelper.GetStringSolverOption("RemoveRedundantFixedQuadraticConstraints", ref optimizationSolverOptions) == "1";

        return new RecipeMultiblendOptimizeArg(solverKind, batchQuadratic, isParallel, multiblend, optimizationSolverOptions, removeRedundantFixedQuadraticConstraints, optimizationType);
    }
}
