/*
 * Runs a parametric sweep over one field of a local nutrient constraint in a multiblend. The field
 * can be the minimum, maximum, lower limit or upper limit. The sweep works on a clone of the
 * recipe, sets the field to each value from From towards Till in Step increments, and re-solves
 * after each value. For each successful step it records the price and the material constraints.
 * The sweep needs a clean, optimal prior solution, and it ends on the first failed solve, at Till,
 * or after 50 steps. Afterwards the original field value and recipe are put back.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.Solver;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Parametrics;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Optimization;
using Bestmix.Optimization.Solvers;
using System;
using System.Threading.Tasks;
using Norrorel.Framework.Exceptions;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class MultiblendOptimizer
{
    public async Task<RecipeMultiblendParametricsResult> OptimizeParametricsAsync(NorrorelTypedId mainFormulaTypedId, int nutrientId, string constraintTypeName, RecipeMultiblendOptimizeArg recipeMultiblendOptimizeArg, FromTillStep fromTillStep, BestmixMultiblendParametricsTarget parametricsTarget)
    {
        var result = new RecipeMultiblendParametricsResult();

        //use the latest result, no recalculation
        if (_sharedState.ChangeManagement.SolverStatus.IsDirty(MultiblendSolverStatus.Parametrics) ||
            _sharedState.ProjectOptimizationStatus != BestmixFormulaOptimizationStatus.Optimal)
        {
            // Without a current optimal, non-dirty solution there is nothing to sweep from, so
            // only an error token is returned and no steps are run.
            result.GlobalResult = new TokenWithParameters(BestmixToken.ErrMsg_NoRestart);
            return result;
        }

        var mainRecipeMultiblend = _recipeMultiblend;
        // Every step mutates this clone, and the caller's recipe is reinstated at the end;
        // alternative solutions and sensitivity stay off on the clone for all steps.
        _recipeMultiblend = NorrorelCloner.Clone(_recipeMultiblend);
        _showAlternativeSolutions = _recipeMultiblend.ShowAlternativeSolutions = false;
        _recipeMultiblend.CalculateSensitivity = false;

        var priceConverter = await UnitConverterFactory.BuildUnitPriceConverter(_businessServices);

        var converter = await UnitConverterFactory.BuildUnitConverter(_businessServices);

        var costsHelper = new CostsHelper(_businessServices, priceConverter);

        var optimizer = new Optimizer(_businessServices, converter, priceConverter, _sharedState.ExternalConstraintsById,
            _sharedState.NutrientsById, _optimizationType, useLocalLowerUpperLimits: _recipeMultiblend.UseLocalLowerUpperLimits);

        var dimensionHelper = new RecipeMultiblendDimensionHelper(_recipeMultiblend);

        var dimensionId = _sharedState.CurrentDimensionId;
        var from = fromTillStep.From;
        var till = fromTillStep.Till;

        // Example: From 10 and Till 4 give a direction of -1, so a Step of 2 or of -2 both become
        // -2; the sign of Step is ignored and Step must have a value.
        var direction = from <= till ? 1.0 : -1.0;

        var directionStep = Math.Abs(fromTillStep.Step!.Value) * direction;

        var dimensionData = await GetDimensionData(dimensionId);

        var fieldName = string.Empty;
        var fieldValue = default(double?);

        // The value read here is kept so it can be written back after the sweep, and it may be
        // null.
        var nutrientConstraint = GetNutrientConstraint(mainFormulaTypedId, nutrientId, constraintTypeName, dimensionData);

        // Keying fieldName by nameof makes the switch in SetParametricsStepValueAsync write the
        // same property that was read here; any other target name throws before anything is
        // changed.
        switch (parametricsTarget.Name)
        {
            case "LocalNutrientMinimum":
                fieldName = nameof(NutrientConstraint.VisualMinimum);
                fieldValue = nutrientConstraint?.VisualMinimum;

                break;

            case "LocalNutrientMaximum":
                fieldName = nameof(NutrientConstraint.VisualMaximum);
                fieldValue = nutrientConstraint?.VisualMaximum;

                break;

            case "LocalNutrientLowerLimit":
                fieldName = nameof(NutrientConstraint.VisualLowerLimit);
                fieldValue = nutrientConstraint?.VisualLowerLimit;

                break;

            case "LocalNutrientUpperLimit":
                fieldName = nameof(NutrientConstraint.VisualUpperLimit);
                fieldValue = nutrientConstraint?.VisualUpperLimit;
                break;

            default:
                throw new Exception("Unknow parametrics field");
        }

        // Its result decides whether each step records MaterialConstraints or
        // MaterialMarketConstraints.
        var costsAndFlowsAllowed = ApplyConsumption();

        var guard = 0;
        var fieldStep = 0.0;
        var nextFieldValue = from;

        while (true)
        {
            fieldStep = nextFieldValue;

            await SetParametricsStepValueAsync(fieldStep);

            var currentResult = await optimizeAsync();

            // A non-null GlobalResult marks a failed solve; that step is not recorded and the loop
            // ends.
            if (currentResult.GlobalResult == null)
            {
                var stepResult = costsAndFlowsAllowed ?
                    RecipeMultiblendParametricsStepResult.CreateResult(
                        fieldStep,
                        null,
                        currentResult.MultiblendPrice ?? default,
                        dimensionId,
                        _recipeMultiblend.MaterialConstraints,
                        _recipeMultiblend.ConsolidatedMaterialConstraints) :
                    RecipeMultiblendParametricsStepResult.CreateResult(
                        fieldStep,
                        null,
                        currentResult.MultiblendPrice ?? default,
                        dimensionId,
                        _recipeMultiblend.MaterialMarketConstraints,
                        _recipeMultiblend.ConsolidatedMaterialConstraints);

                result.RecipeMultiblendParametricsStepResults.Add(stepResult);

                var nextStepValue = fieldStep + directionStep;

                nextFieldValue = nextStepValue;

                // Multiplying by direction lets one comparison serve both ascending and descending
                // sweeps. Example: From 0, Till 5, Step 2 gives 0, 2 and 4; the next value 6
                // overshoots, so it is clamped to 5. After 5 the raw next value 7 passes Till
                // while fieldStep equals Till, so the loop stops.
                var nextFieldValueIsBiggerThanTill = nextFieldValue * direction > till * direction;

                if (nextFieldValueIsBiggerThanTill)
                {
                    nextFieldValue = till;
                }

                // guard counts recorded steps. A Step of 0 repeats From until guard reaches 50,
                // unless From equals Till.
                if (++guard >= 50 || (Math.Abs(fieldStep - till) < 0.0001 && nextStepValue * direction > till * direction))
                {
                    break;
                }

                continue;
            }

            break;
        }

        // Only the guard break leaves guard at 50, so this flags a sweep cut short by the step
        // limit.
        result.StoppedAtMaxStepCount = guard == 50;

        // Writes the saved original value, which may be null, back into the constraint before the
        // final solve.
        await SetParametricsStepValueAsync(fieldValue);

        // If the model can be restarted, the status is marked optimal and the parametrics dirty
        // flag cleared without solving; otherwise one more full solve runs with the original
        // value.
        if (CanRestart(false))
        {
            _sharedState.ProjectOptimizationStatus = BestmixFormulaOptimizationStatus.Optimal;
            _sharedState.ChangeManagement.SolverStatus.ClearDirty(MultiblendSolverStatus.Parametrics);
        }
        else
        {
            await optimizeAsync();
        }

        _recipeMultiblend = mainRecipeMultiblend;
        _showAlternativeSolutions = _recipeMultiblend.ShowAlternativeSolutions;

        _sharedState.SensitivityCalculated = true;

        return result;

        async Task SetParametricsStepValueAsync(double? fieldStep)
        {
            var dimensionData = await GetDimensionData(dimensionId);

            var nutrientConstraint = GetNutrientConstraint(mainFormulaTypedId, nutrientId, constraintTypeName, dimensionData);

            Ensure.IsNotNull(nutrientConstraint);

            switch (fieldName)
            {
                case nameof(NutrientConstraint.VisualMinimum): nutrientConstraint.VisualMinimum = fieldStep; break;
                case nameof(NutrientConstraint.VisualMaximum): nutrientConstraint.VisualMaximum = fieldStep; break;
                case nameof(NutrientConstraint.VisualLowerLimit): nutrientConstraint.VisualLowerLimit = fieldStep; break;
                case nameof(NutrientConstraint.VisualUpperLimit): nutrientConstraint.VisualUpperLimit = fieldStep; break;
            }

            // Pushes the changed constraint into the model so the next solve sees the new value.
            await SetLocalNutrientConstraint(mainFormulaTypedId, nutrientId, constraintTypeName, _recipeMultiblend.ExecuteSingleBlendOptimization);
        }

        // Each step is solved again, by a restart of the model when possible.
        Task<RecipeMultiblendOptimizationResult> optimizeAsync() => RestartOrOptimizeMultiblend(recipeMultiblendOptimizeArg, priceConverter, costsHelper, dimensionHelper, optimizer);
    }
}
