/*
 * Chooses, builds and configures the optimization solvers used for formula blending. A solver kind
 * comes from application settings or from a "solver" entry in a free-text options string.
 * GetSolver turns that kind into an ISolver instance. CreateSolverModel wraps the instance in a
 * SolverModel, after SetSolverSettings has taken the license, scaling and export-file options out
 * of the same string and stored them in the static SolverEnvironment. Each option is removed from
 * the string when it is read, so the order of reads decides what text remains. Other methods walk
 * a formula and its included recipes to judge whether repeated free includes or step values make
 * the model non-linear.
 */
using Bestmix.Optimization.Solvers;
using Bestmix.Optimization.Solvers.Gurobi;
using Bestmix.Optimization.Solvers.HiGHS;
using Bestmix.Optimization.Solvers.LpSolve55;
using Bestmix.Optimization.Solvers.Lindo;
using Bestmix.Optimization.Solvers.scip;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Optimization;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text.RegularExpressions;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Blobs;

namespace Bestmix.Business.Helpers;

public static class SolverHelper
{
    /// <summary>
    /// The options string is passed by value here, so the by-ref overload only strips the local
    /// copy and the caller's string stays unchanged.
    /// </summary>
    public static SolverModel CreateSolverModel(ISolver solver, SubOptimal subOptimal, bool optimizeMinPricePerRefNutr, ApplicationSettings applicationSettings, string optimizationSolverOptions)
    {
        return CreateSolverModel(solver, subOptimal, optimizeMinPricePerRefNutr, applicationSettings, ref optimizationSolverOptions);
    }

    public static SolverModel CreateSolverModel(ISolver solver, SubOptimal subOptimal, bool optimizeMinPricePerRefNutr, ApplicationSettings applicationSettings, ref string optimizationSolverOptions)
    {
        // This must run before the SolverModel is built: it fills SolverEnvironment and removes
        // the LicenseKey, SolverDoScale and file-name entries, so the model receives only the
        // options that remain.
        SetSolverSettings(ref optimizationSolverOptions, applicationSettings, solver);

        var exceptionHandler = GetExceptionHandler(GetSolverKind(solver));

        return new SolverModel(solver, subOptimal, optimizeMinPricePerRefNutr, applicationSettings, exceptionHandler, optimizationSolverOptions);
    }

    /// <summary>
    /// Gurobi failures are wrapped in a NorrorelException carrying a Gurobi error message; other
    /// solvers rethrow the original exception.
    /// </summary>
    private static Action<Exception> GetExceptionHandler(SolverKind solverKind)
    {
        switch (solverKind)
        {
            case SolverKind.gurobi:
                return ex => throw new NorrorelException(NorrorelExceptionCode.GurobiOptimization, BestmixToken.ErrMsg_OptimizeGurobi, null, ex);
            default:
                return ex => throw ex;
        }
    }

    /// <summary>
    /// Writes process-wide SolverEnvironment values. PreScale, LpFilename and MPSFilename are
    /// filled on the first call and after that change only when the options string names them
    /// again. The license key is set again on every call.
    /// </summary>
    public static void SetSolverSettings(ref string optimizationSolverOptions, ApplicationSettings applicationSettings, ISolver solver)
    {
        // For on-premise Gurobi the key is set to an empty string and no LicenseKey option is
        // read, so such an entry stays in the options string.
        if (GetSolverKind(solver) == SolverKind.gurobi && applicationSettings.IsActiveGurobiOnPremise)
        {
            SolverEnvironment.LicenseKey = string.Empty;
        }
        else
        {
            // A LicenseKey entry in the options string wins. Configuration is only consulted when
            // the entry is missing or blank.
            var lindoLicenseKey = GetStringSolverOption("LicenseKey", ref optimizationSolverOptions);
            if (string.IsNullOrWhiteSpace(lindoLicenseKey))
            {
                var lindoLicenseKey64 = ConfigurationAppSettings.Get("lindolicenseKey64bit") ?? ConfigurationAppSettings.Get("lindolicenseKey");
                // A 64-bit process takes the 64-bit key, which falls back to the plain key. Any
                // other process reads the plain key through ConfigurationManager.
                lindoLicenseKey = Environment.Is64BitProcess ? lindoLicenseKey64 : ConfigurationManager.AppSettings["lindolicenseKey"];
            }
            SolverEnvironment.LicenseKey = lindoLicenseKey;
        }

        var solverScaleDojust = GetStringSolverOption("SolverDoScale", ref optimizationSolverOptions);
        // An explicit option overrides the earlier setting. Without one, configuration is read and
        // the default is "1". Only "0", "n" or "N" turn prescaling off, so "1", "y" or any other
        // value turns it on.
        if (!SolverEnvironment.PreScale.HasValue || !string.IsNullOrWhiteSpace(solverScaleDojust))
        {
            var solverScaleStringValue = solverScaleDojust ?? ConfigurationAppSettings.Get("solverDoScale") ?? "1";
            SolverEnvironment.PreScale = solverScaleStringValue is not ("0" or "n" or "N");
        }

        var solverLpFilename = GetStringSolverOption("SolverLpSolveFilenameLp", ref optimizationSolverOptions);
        if (SolverEnvironment.LpFilename == null || !string.IsNullOrWhiteSpace(solverLpFilename))
        {
            // The option value comes first, then configuration; with neither, the value stays null
            // and is looked up again on the next call.
            SolverEnvironment.LpFilename = solverLpFilename ?? ConfigurationAppSettings.Get("solverLpSolveFilenameLp");
        }

        var solverMpsFilename = GetStringSolverOption("SolverLpSolveFilenameMPS", ref optimizationSolverOptions);
        if (SolverEnvironment.MPSFilename == null || !string.IsNullOrWhiteSpace(solverMpsFilename))
        {
            // A second configuration key is tried when the first is absent.
            SolverEnvironment.MPSFilename = solverMpsFilename ?? ConfigurationAppSettings.Get("solverLpSolveFilenameMPS") ?? ConfigurationAppSettings.Get("solverMSFFilenameMPS");
        }
    }

    /// <summary>
    /// When doing successive optimizations, it is best to clear the model, for memory issues and speed.
    /// </summary>
    public static void ClearModel(ISolver solver)
    {
        solver?.ClearModel();
    }

    /// <summary>
    /// Matching ignores case. A null, empty or unknown name returns the passed solverKind
    /// unchanged, so the caller's default survives. For example, ("HIGHS", lpsolve) gives highs,
    /// and ("cplex", lpsolve) gives lpsolve.
    /// </summary>
    public static SolverKind DetermineSolverKind(string solver, SolverKind solverKind)
    {
        switch ((solver ?? "").ToLowerInvariant())
        {
            case "lpsolve":
                solverKind = SolverKind.lpsolve;
                break;

            case "highs":
                solverKind = SolverKind.highs;
                break;

            case "scip":
                solverKind = SolverKind.scip;
                break;

            case "lindo":
                solverKind = SolverKind.lindo;
                break;

            case "gurobi":
                solverKind = SolverKind.gurobi;
                break;
        }
        return solverKind;
    }

    public static bool IsNonLinearSolver(SolverKind solverKind)
    {
        // Only scip, lindo and gurobi count as non-linear here. lpsolve and highs do not.
        return solverKind is SolverKind.scip or SolverKind.lindo or SolverKind.gurobi;
    }

    public static ISolver GetSolver(SolverKind solverKind)
    {
        switch (solverKind)
        {
            case SolverKind.lpsolve:
                return new Solver_lpsolve55();

            case SolverKind.highs:
                return new Solver_HiGHS();

            case SolverKind.lindo:
                return new Solver_lindo();

            case SolverKind.gurobi:
                return new Solver_gurobi();

            case SolverKind.scip:
                return new Solver_scip();

            default:
                // Every SolverKind value that has no case here ends up in this branch.
                throw new Exception("Unknown solver");
        }
    }

    /// <summary>
    /// Reverse of GetSolver. A null solver matches no type test and so reaches the throw.
    /// </summary>
    public static SolverKind GetSolverKind(ISolver solver)
    {
        if (solver is Solver_lpsolve55)
            return SolverKind.lpsolve;

        if (solver is Solver_HiGHS)
            return SolverKind.highs;

        if (solver is Solver_lindo)
            return SolverKind.lindo;

        if (solver is Solver_gurobi)
            return SolverKind.gurobi;

        if (solver is Solver_scip)
            return SolverKind.scip;

        // Should never happen, but just be sure we catch other solvers.
        throw new Exception("Unknown solver kind");
    }

    public static string GetStringSolverOption(string option, ref string optimizationSolverOptions)
    {
        // The option name must follow a space, ';', ',' or line break, and may carry a leading
        // '#'. It is followed by '=' or a space. The value runs up to the next space, '#', ';',
        // ',' or line break.
        return GetSolverOption(@"([ ;,\r\n] *)(#?) *" + option + @" *[= ] *([^ #;,\r\n]+)", ref optimizationSolverOptions);
    }

    /// <summary>
    /// The first non-blank source wins, in this order: the multiblend recipe, then its project
    /// template, then application settings. Whitespace-only strings count as unset.
    /// </summary>
    public static string GetSolverOptions(RecipeMultiblend recipeMultiblend, RecipeProjectTemplate recipeProjectTemplate, ApplicationSettings applicationSettings)
    {
        if (!string.IsNullOrWhiteSpace(recipeMultiblend.OptimizationSolverOptions))
            return recipeMultiblend.OptimizationSolverOptions;
        if (!string.IsNullOrWhiteSpace(recipeProjectTemplate.OptimizationSolverOptions))
            return recipeProjectTemplate.OptimizationSolverOptions;
        if (!string.IsNullOrWhiteSpace(applicationSettings.MultiblendOptimizationSolverOptions))
            return applicationSettings.MultiblendOptimizationSolverOptions;
        return "";
    }

    public static int? GetIntSolverOption(string option, ref string optimizationSolverOptions)
    {
        int? result = default(int?);
        // Only a run of digits is accepted as the value, so "-5" or "2.5" do not match in the way
        // "12" does.
        var val = GetSolverOption(@"([ ;,\r\n] *)(#?) *" + option + @" *[= ] *([0-9]+)", ref optimizationSolverOptions);
        if (val != null)
        {
            result = val.Trim().ToNullableInt();
        }
        return result;
    }

    /// <summary>
    /// A space is prepended so that an option at the very start still has a separator before it.
    /// Each match is replaced by its separator alone, which removes the name and value from the
    /// caller's string. Commented matches (group 2 is '#') are removed and the search goes on, so
    /// the first uncommented occurrence is returned and also removed. Example: "
    /// #SolverDoScale=0;SolverDoScale=n" becomes ";SolverDoScale=n", then ";", and the result is
    /// "n". If nothing matches, the result is null.
    /// </summary>
    private static string GetSolverOption(string pattern, ref string optimizationSolverOptions)
    {
        string? result = null;
        var optRegex = new Regex(pattern, RegexOptions.IgnoreCase);
        string prefix;
        Match match;
        do
        {
            prefix = " " + optimizationSolverOptions;
            match = optRegex.Match(prefix);
            if (!match.Success)
                break;
            optimizationSolverOptions = optRegex.Replace(prefix, match.Groups[1].Value, 1).TrimStart();
        }
        while (match.Groups[2].Value == "#");
        if (match.Success)
            result = match.Groups[3].Value.Replace("\r", "").Replace("\n", "").Trim();
        return result;
    }

    /// <summary>
    /// An entity is fixed when the optimization target excludes it (a concentrate while optimizing
    /// on basis, or a non-concentrate while optimizing on concentrate), or when it is a non-main
    /// include whose composition state is set to something other than Free. It is also fixed when
    /// it is blocked, has a fixed composition or allows manual analysis.
    /// </summary>
    public static bool IsFixed(BestmixFormulaOptimizationOn optimizationOn, bool isConcentrate, ICanOptimize mainEntity, ICanOptimize entity, bool isBlocked)
    {
        return ((optimizationOn == BestmixFormulaOptimizationOn.OptimizationOnBasis && isConcentrate) || (optimizationOn == BestmixFormulaOptimizationOn.OptimizationOnConcentrate && !isConcentrate) || (!mainEntity.IsMain(entity) && entity.CompositionStateIncName != null && entity.CompositionStateIncName != BestmixFormulaCompositionState.Free.Name)
            || isBlocked || entity.HasFixedComposition || entity.AllowManualAnalysis);
    }

    public static bool IsFixed(ICanOptimize mainEntity, NorrorelTypedId formulaTypedId)
    {
        if (formulaTypedId == mainEntity.GetTypedId()) // --> main formula... never fixed.
        {
            return false;
        }

        // Passing OptimizationOnTotal, a non-concentrate and not blocked leaves only the
        // composition state and the entity's own flags to decide.
        var entity = mainEntity.GetSelfOrInclude(formulaTypedId);
        return IsFixed(BestmixFormulaOptimizationOn.OptimizationOnTotal, false, mainEntity, entity, isBlocked: false);
    }

    /// <summary>
    /// Truth is that it depends on many other things too: many more things can make a formula non-linear. Like the solver, scale of values, etc
    /// </summary>
    public static bool IsNonLinear(IBestmixSharedBusinessServices businessServices, Formula mainFormula)
    {
        return IsNonLinearBecauseOfMultipleOccurrencesOfSameFreeInclude(mainFormula) || IsNonLinearBecauseOfStepValues(businessServices, mainFormula);
    }

    /// <summary>
    /// Is formula still open and has multiple freeform includes of same formula
    /// </summary>
    public static bool IsNonLinearBecauseOfMultipleOccurrencesOfSameFreeInclude(Formula mainFormula)
    {
        return GetOptimizableRecipesThatHaveMultipleOccurrences(mainFormula).Any();
    }

    public static HashSet<NorrorelTypedId> GetOptimizableRecipeTypedIdsThatHaveMultipleOccurrences(Formula mainFormula)
    {
        // Ids are built from CloneFromId, so several clones of the same recipe collapse into one
        // entry of the set.
        return GetOptimizableRecipesThatHaveMultipleOccurrences(mainFormula).Select(clone => NorrorelTypedId.Create(BestmixDomainType.Recipe, clone.CloneFromId)).ToHashSet();
    }

    private static IEnumerable<Recipe> GetOptimizableRecipesThatHaveMultipleOccurrences(Formula mainFormula)
    {
        // A sub-recipe counts when it is a clone (CloneFromId not 0) whose composition state is
        // Free.
        return mainFormula.IncludedSubRecipes.Where(x => x.CloneFromId != 0 && x.CompositionStateIncName == BestmixFormulaCompositionState.Free.Name);
    }

    /// <inheritdoc cref="IsNonLinear(Bestmix.Business.SharedFunctionExecutors.IBestmixSharedBusinessServices, Bestmix.Domain.DomainObjects.Formulas.Formula)" />
    public static bool IsNonLinear(IBestmixSharedBusinessServices businessServices, FormulaData mainFormula, RecipeMultiblendDimensionData dimensionData)
    {
        return IsNonLinearBecauseOfMultipleOccurrencesOfSameFreeInclude(mainFormula, dimensionData) || IsNonLinearBecauseOfStepValues(businessServices, mainFormula);
    }

    private static bool IsNonLinearBecauseOfMultipleOccurrencesOfSameFreeInclude(FormulaData mainFormula, RecipeMultiblendDimensionData dimensionData)
    {
        return RecipeMultiblendDataHelper.MainRecipeHasMultipleOccurrencesOfSameFreeIncludedRecipe(mainFormula.Model.TypedId, dimensionData);
    }

    private static bool IsNonLinearBecauseOfStepValues(IBestmixSharedBusinessServices businessServices, ICanOptimize mainFormula)
    {
        var nonLinearByStepValues = false;
        // Step values only matter when integer constraints apply (a null setting counts as
        // applying) and the IntegerOptimization feature is granted. First the main formula's own
        // constraints are checked, then the included recipes are checked recursively.
        if ((businessServices.WorkingDataSet.ApplyIntegerConstraintsDuringOptimization ?? true) && businessServices.Context.Permissions.HasFeature(BestmixFeature.IntegerOptimization))
        {
            nonLinearByStepValues = IsNonLinearBecauseOfStepValues(mainFormula, mainFormula.MaterialInfos, isMain: true) || IsNonLinearBecauseOfStepValues(mainFormula, mainFormula, new HashSet<int>());
        }
        return nonLinearByStepValues;
    }

    private static bool IsNonLinearBecauseOfStepValues(ICanOptimize formula, MaterialInfoCollection formulaMaterialInfos, bool isMain)
    {
        var nonLinearByStepValues = false;
        // A main formula that is percentual and has no evaporation target is skipped.
        if (formula.HasEvaporationTill || !isMain || !formula.IsPercentual)
        {
            // A used constraint makes the model non-linear when its step value, taken from the
            // matching material info or else from the constraint, is positive after dividing by
            // the batch weight. Example: step 5 and batch 1000 give 0.005, which is true. A null
            // or zero batch weight gives 0, and a null step gives null, so neither one counts.
            nonLinearByStepValues = formula.MaterialConstraints.Where(x => x.Use)
                .Select(materialConstraint => new
                {
                    materialConstraint,
                    absoluteStepValue = formulaMaterialInfos.GetByDomainKey(materialConstraint.DomainKey)?.StepValue ?? materialConstraint.StepValue
                })
                .Select(a => new
                {
                    a,
                    stepValue = (formula.BatchWeight == null || formula.BatchWeight == 0) ? (double?)0 : (a.absoluteStepValue / formula.BatchWeight)
                }).Where(a => a.stepValue > 0).Select(a => a.a.materialConstraint).Any();
        }
        return nonLinearByStepValues;
    }

    private static bool IsNonLinearBecauseOfStepValues(ICanOptimize mainFormula, ICanOptimize formula, HashSet<int> detectLoop)
    {
        var nonLinearByStepValues = false;
        foreach (var materialConstraint in formula.MaterialConstraints.Where(x => x.Use && x.IsRecipe))
        {
            var includedFormula = mainFormula.GetSelfOrInclude(materialConstraint.MaterialTypedId);
            // Fixed includes cannot change during optimization, so their step values are ignored.
            if (includedFormula is not null && !IsFixed(mainFormula, materialConstraint.MaterialTypedId))
            {
                // Each include Id is visited once, which stops cycles and also skips a recipe that
                // is included a second time.
                if (detectLoop.Add(includedFormula.Id)) // detectLoop.Add returns false when Id was already inside set.
                {
                    // A concentrate include is checked against the main formula's material infos.
                    // Any other include uses its own material infos.
                    nonLinearByStepValues = IsNonLinearBecauseOfStepValues(includedFormula, (includedFormula.IsConcentrate ? mainFormula : includedFormula).MaterialInfos, isMain: false)
                                            || IsNonLinearBecauseOfStepValues(mainFormula, includedFormula, detectLoop);
                    if (nonLinearByStepValues)
                    {
                        break;
                    }
                }
            }
        }

        return nonLinearByStepValues;
    }

    public static SolverKind GetLinearSolverKind(ApplicationSettings applicationSettings)
    {
        SolverKind solverKind;
        if (applicationSettings.SingleblendLinearSolverName == "HiGHS")
            solverKind = SolverKind.highs;
        else
            solverKind = SolverKind.lpsolve;

        var singleblendLinearOptimizationSolverOptions = applicationSettings.SingleblendLinearOptimizationSolverOptions ?? "";
        solverKind = SolverHelper.DetermineSolverKind(SolverHelper.GetStringSolverOption("solver", ref singleblendLinearOptimizationSolverOptions), solverKind);
        return solverKind;
    }

    public static SolverKind GetNonLinearSolverKind(ApplicationSettings applicationSettings)
    {
        SolverKind solverKind;
        if (applicationSettings.SingleblendNonLinearSolverName == "Gurobi")
            solverKind = SolverKind.gurobi;
        else
            solverKind = SolverKind.scip;

        var singleblendNonLinearOptimizationSolverOptions = applicationSettings.SingleblendNonLinearOptimizationSolverOptions ?? "";
        solverKind = SolverHelper.DetermineSolverKind(SolverHelper.GetStringSolverOption("solver", ref singleblendNonLinearOptimizationSolverOptions), solverKind);
        return solverKind;
    }

    /// <summary>
    /// These are public static fields rather than constants, so any caller can reassign them for
    /// the whole process.
    /// </summary>
    public static BlendOptimizationMethod BlendOptimizationMethodDefault = BlendOptimizationMethod.Default;
    public static int BlendOptimizationScaleFactorDefault = 1;
    public static int FixedCompositionScaleFactorDefault = 1000;
}
