/*
 * Runs parametric sweeps over the multiblend optimizer. One visual field (minimum, maximum, lower
 * limit or upper limit) of a material or nutrient constraint in the current dimension is stepped
 * from a start value toward an end value, and the recipe is re-optimized at each value to collect
 * price and constraint states. Both methods share one flow. They refuse to start unless the
 * optimizer status is optimal and not dirty, then work on a clone of _recipeMultiblend for at most
 * 50 steps. Afterwards they write the field's earlier value back, either restore the optimal
 * status or solve once more, and swap the original recipe back in.
 */
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Parametrics;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class MultiblendOptimizer
{
    /// <summary>
    /// Sweeps a field of the material constraint for materialTypedId under
    /// materialParentFormulaTypedId. If the guard refuses, the result carries only a GlobalResult
    /// error token and no steps.
    /// </summary>
    public async Task<RecipeMultiblendParametricsResult> DimensionParametricsOptimize(RecipeMultiblendOptimizeArg recipeMultiblendOptimizeArg,
        NorrorelTypedId materialParentFormulaTypedId, NorrorelTypedId materialTypedId,
        FromTillStep fromTillStep, BestmixMultiblendParametricsTarget parametricsTarget)
    {
        var result = new RecipeMultiblendParametricsResult();
        // A sweep may only start from a clean, optimal solution, because the end of the method may
        // mark the project optimal again without re-solving.
        if (_sharedState.ChangeManagement.SolverStatus.IsDirty(Bestmix.Domain.Enums.MultiblendSolverStatus.OptimizerStatusIsDirty) ||
            _sharedState.ProjectOptimizationStatus != BestmixFormulaOptimizationStatus.Optimal)
        {
            result.GlobalResult = new TokenWithParameters(Bestmix.Domain.TranslateTokens.BestmixToken.ErrMsg_NoRestart);
            return result;
        }

        var originalRecipeMultiblend = _recipeMultiblend;
        // The field now points at a clone for the whole sweep, and the original reference is put
        // back at the end, so the per-step results are read from the clone.
        _recipeMultiblend = NorrorelCloner.Clone(_recipeMultiblend);
        // Alternative solutions and sensitivity are switched off for every solve in the sweep; the
        // original's flag is read back into _showAlternativeSolutions at the end.
        var showAlternativeSolutions = _showAlternativeSolutions = _recipeMultiblend.ShowAlternativeSolutions = false;
        _recipeMultiblend.CalculateSensitivity = false;

        var priceConverter = await UnitConverterFactory.BuildUnitPriceConverter(_businessServices);
        var unitConverter = await UnitConverterFactory.BuildUnitConverter(_businessServices);

        var costsHelper = new CostsHelper(_businessServices, priceConverter);

        var optimizer = new Solver.Optimizer(_businessServices, unitConverter, priceConverter,
            _sharedState.ExternalConstraintsById, _sharedState.NutrientsById, _optimizationType,
            useLocalLowerUpperLimits: _recipeMultiblend.UseLocalLowerUpperLimits);
        var dimensionHelper = new Bestmix.Domain.Helpers.RecipeMultiblendDimensionHelper(_recipeMultiblend);


        var dimensionId = _sharedState.CurrentDimensionId;
        var from = fromTillStep.From;
        var till = fromTillStep.Till;

        // The direction sign lets one loop handle both directions: from 0 till 10 gives +1, while
        // from 10 till 0 gives -1.
        var decimalUpDown = from <= till ? 1 : -1;

        // The sign of the given step is ignored and replaced by the direction, so a step of -3
        // with from 0 till 10 still moves up by 3. Step must have a value.
        var step = Math.Abs(fromTillStep.Step!.Value) * decimalUpDown;
        var dimensionData = await GetDimensionData(dimensionId);
        // A main formula is used as is; an included optimizable recipe is mapped to the first main
        // recipe that includes it, and First throws if that list is empty.
        var mainFormulaTypedId = dimensionData.Formulas.GetValueForKey(materialParentFormulaTypedId).IsMainFormula
            ? materialParentFormulaTypedId
            : dimensionData.DimensionFormulaRelatedData.MainRecipeIdsForOptimizableIncludedRecipeId.GetValueForKey(materialParentFormulaTypedId.Id).Select(x => new NorrorelTypedId(x)).First();

        var materialConstraint = GetMaterialConstraint(mainFormulaTypedId, materialParentFormulaTypedId, materialTypedId, dimensionData);
        var fieldName = "";
        double? computedValue = null;
        // nameof yields the field name at compile time even when materialConstraint is null.
        // computedValue keeps the field's current value, or null without a constraint, so it can
        // be written back after the sweep.
        switch (parametricsTarget.Name)
        {
            case nameof(BestmixMultiblendParametricsTarget.LocalMaterialMinimum):
                fieldName = nameof(materialConstraint.VisualMinimum);
                computedValue = materialConstraint?.VisualMinimum;
                break;
            case nameof(BestmixMultiblendParametricsTarget.LocalMaterialMaximum):
                fieldName = nameof(materialConstraint.VisualMaximum);
                computedValue = materialConstraint?.VisualMaximum;
                break;
            case nameof(BestmixMultiblendParametricsTarget.LocalMaterialLowerLimit):
                fieldName = nameof(materialConstraint.VisualLowerLimit);
                computedValue = materialConstraint?.VisualLowerLimit;
                break;
            case nameof(BestmixMultiblendParametricsTarget.LocalMaterialUpperLimit):
                fieldName = nameof(materialConstraint.VisualUpperLimit);
                computedValue = materialConstraint?.VisualUpperLimit;
                break;
            default:
                throw new Exception("Unknow parametrics field");
        }
        // Decides whether step results are built from the consumption-based MaterialConstraints or
        // from MaterialMarketConstraints.
        var applyConsumption = ApplyConsumption();
        var stepCount = 0;
        var fromToDisplay = 0.0;
        var toDisplay = 0.0;
        // Trace for from 0, till 10, step 3: solves run at 0, 3, 6 and 9. The next value, 12, is
        // clamped to 10 and solved. The raw next value 13 then lies past till while the current
        // value equals till, so the loop stops after five results.
        for (var fromTo = from; ; )
        {
            fromToDisplay = fromTo;
            await updateParametric(fromToDisplay);
            var optimizeResult = await internalOptimize();
            // A solver error ends the sweep. Results from earlier steps are kept, and this step is
            // not counted in stepCount.
            if (optimizeResult.GlobalResult != null)
                break;
            // A missing price is recorded as 0.
            result.RecipeMultiblendParametricsStepResults.Add(applyConsumption ?
                RecipeMultiblendParametricsStepResult.CreateResult(fromTo, null, optimizeResult.MultiblendPrice ?? default, dimensionId, _recipeMultiblend.MaterialConstraints, _recipeMultiblend.ConsolidatedMaterialConstraints) :
                RecipeMultiblendParametricsStepResult.CreateResult(fromTo, null, optimizeResult.MultiblendPrice ?? default, dimensionId, _recipeMultiblend.MaterialMarketConstraints, _recipeMultiblend.ConsolidatedMaterialConstraints)
            );
            toDisplay = fromToDisplay + step;
            fromTo = toDisplay;
            // Comparing values multiplied by the sign handles both directions, so the last step
            // lands exactly on till instead of overshooting it.
            if (fromTo * decimalUpDown > till * decimalUpDown)
                fromTo = till;

            // The loop ends after 50 solved steps, or once the value just solved is within 0.0001
            // of till and the next raw value would pass it. A value exactly on till without
            // overshoot, for example with a step of 0, keeps looping until the cap.
            if (++stepCount >= 50 || (Math.Abs(fromToDisplay - till) < 0.0001 && toDisplay * decimalUpDown > till * decimalUpDown))
                break;
        }

        // Tells the caller the range may not have been fully covered.
        result.StoppedAtMaxStepCount = stepCount == 50;

        // Writes the value read before the sweep back into the field, which may be null.
        await updateParametric(computedValue);
        // If restarting is possible, the pre-sweep optimal status is reinstated without solving.
        // Otherwise one more solve runs with the restored value so the shared state matches it.
        if (CanRestart(false))
        {
            _sharedState.ProjectOptimizationStatus = BestmixFormulaOptimizationStatus.Optimal;
            _sharedState.ChangeManagement.SolverStatus.ClearDirty(Bestmix.Domain.Enums.MultiblendSolverStatus.OptimizerStatusIsDirty);
        }
        else
            await internalOptimize();

        // Swaps the clone out again, and then flags that sensitivity counts as calculated.
        _recipeMultiblend = originalRecipeMultiblend;
        _showAlternativeSolutions = _recipeMultiblend.ShowAlternativeSolutions;
        _sharedState.SensitivityCalculated = true;

        return result;

        // Captures fieldName from the switch, so every step and the final restore write the same
        // field.
        async Task updateParametric(double? value)
        {
            await UpdateMaterialParametric(fieldName, value);
        }

    }

    /// <summary>
    /// Same sweep as DimensionParametricsOptimize, but on the constraint of nutrientId with type
    /// constraintTypeName under mainFormulaTypedId, which is used directly without mapping to a
    /// main formula.
    /// </summary>
    public async Task<RecipeMultiblendParametricsResult> DimensionNutrientParametricsOptimize(RecipeMultiblendOptimizeArg recipeMultiblendOptimizeArg,

        NorrorelTypedId mainFormulaTypedId, int nutrientId, string constraintTypeName,
        FromTillStep fromTillStep, BestmixMultiblendParametricsTarget parametricsTarget)
    {
        var result = new RecipeMultiblendParametricsResult();
        if (_sharedState.ChangeManagement.SolverStatus.IsDirty(Bestmix.Domain.Enums.MultiblendSolverStatus.OptimizerStatusIsDirty) ||
            _sharedState.ProjectOptimizationStatus != BestmixFormulaOptimizationStatus.Optimal)
        {
            result.GlobalResult = new TokenWithParameters(Bestmix.Domain.TranslateTokens.BestmixToken.ErrMsg_NoRestart);
            return result;
        }

        var originalRecipeMultiblend = _recipeMultiblend;
        _recipeMultiblend = NorrorelCloner.Clone(_recipeMultiblend);
        var showAlternativeSolutions = _showAlternativeSolutions = _recipeMultiblend.ShowAlternativeSolutions = false;
        _recipeMultiblend.CalculateSensitivity = false;

        var priceConverter = await UnitConverterFactory.BuildUnitPriceConverter(_businessServices);
        var unitConverter = await UnitConverterFactory.BuildUnitConverter(_businessServices);

        var costsHelper = new CostsHelper(_businessServices, priceConverter);

        var optimizer = new Solver.Optimizer(_businessServices, unitConverter, priceConverter,
            _sharedState.ExternalConstraintsById, _sharedState.NutrientsById, _optimizationType,
            useLocalLowerUpperLimits: _recipeMultiblend.UseLocalLowerUpperLimits);
        var dimensionHelper = new Bestmix.Domain.Helpers.RecipeMultiblendDimensionHelper(_recipeMultiblend);

        var dimensionId = _sharedState.CurrentDimensionId;
        var from = fromTillStep.From;
        var till = fromTillStep.Till;

        var decimalUpDown = from <= till ? 1 : -1;

        var step = Math.Abs(fromTillStep.Step!.Value) * decimalUpDown;
        var dimensionData = await GetDimensionData(dimensionId);

        // The constraint is looked up by nutrient and constraint type name and may be null, in
        // which case the field still gets its name but computedValue stays null.
        IHasMaterialConstraint? materialConstraint = GetMaterialConstraint(mainFormulaTypedId, nutrientId, constraintTypeName, dimensionData);

        var fieldName = "";
        double? computedValue = null;
        // The same four LocalMaterial target names select the Visual fields of the nutrient
        // constraint.
        switch (parametricsTarget.Name)
        {
            case nameof(BestmixMultiblendParametricsTarget.LocalMaterialMinimum):
                fieldName = nameof(materialConstraint.VisualMinimum);
                computedValue = materialConstraint?.VisualMinimum;
                break;
            case nameof(BestmixMultiblendParametricsTarget.LocalMaterialMaximum):
                fieldName = nameof(materialConstraint.VisualMaximum);
                computedValue = materialConstraint?.VisualMaximum;
                break;
            case nameof(BestmixMultiblendParametricsTarget.LocalMaterialLowerLimit):
                fieldName = nameof(materialConstraint.VisualLowerLimit);
                computedValue = materialConstraint?.VisualLowerLimit;
                break;
            case nameof(BestmixMultiblendParametricsTarget.LocalMaterialUpperLimit):
                fieldName = nameof(materialConstraint.VisualUpperLimit);
                computedValue = materialConstraint?.VisualUpperLimit;
                break;
            default:
                throw new Exception("Unknow parametrics field");
        }
        var applyConsumption = ApplyConsumption();
        var stepCount = 0;
        var fromToDisplay = 0.0;
        var toDisplay = 0.0;
        // Same stepping, clamping and stop rules as the material sweep: at most 50 solved steps,
        // and it ends at till or on the first solver error.
        for (var fromTo = from; ; )
        {
            fromToDisplay = fromTo;
            await updateParametric(fromToDisplay);
            var optimizeResult = await internalOptimize();
            if (optimizeResult.GlobalResult != null)
                break;
            result.RecipeMultiblendParametricsStepResults.Add(applyConsumption ?
                RecipeMultiblendParametricsStepResult.CreateResult(fromTo, null, optimizeResult.MultiblendPrice ?? default, dimensionId, _recipeMultiblend.MaterialConstraints, _recipeMultiblend.ConsolidatedMaterialConstraints) :
                RecipeMultiblendParametricsStepResult.CreateResult(fromTo, null, optimizeResult.MultiblendPrice ?? default, dimensionId, _recipeMultiblend.MaterialMarketConstraints, _recipeMultiblend.ConsolidatedMaterialConstraints)
            );
            toDisplay = fromToDisplay + step;
            fromTo = toDisplay;
            if (fromTo * decimalUpDown > till * decimalUpDown)
                fromTo = till;

            if (++stepCount >= 50 || (Math.Abs(fromToDisplay - till) < 0.0001 && toDisplay * decimalUpDown > till * decimalUpDown))
                break;
        }

        result.StoppedAtMaxStepCount = stepCount == 50;

        // Writes back the pre-sweep value, then either reinstates the optimal status or solves
        // once more.
        await updateParametric(computedValue);
        if (CanRestart(false))
        {
            _sharedState.ProjectOptimizationStatus = BestmixFormulaOptimizationStatus.Optimal;
            _sharedState.ChangeManagement.SolverStatus.ClearDirty(Bestmix.Domain.Enums.MultiblendSolverStatus.OptimizerStatusIsDirty);
        }
        else
            await internalOptimize();

        _recipeMultiblend = originalRecipeMultiblend;
        _showAlternativeSolutions = _recipeMultiblend.ShowAlternativeSolutions;
        _sharedState.SensitivityCalculated = true;

        return result;

        async Task updateParametric(double? value)
        {
            // Routes every write through the nutrient constraint update, identified by formula,
            // nutrient and constraint type.
            await UpdateNutrientConstraintParametric(mainFormulaTypedId, nutrientId, constraintTypeName, fieldName, value);
        }

    }
}
