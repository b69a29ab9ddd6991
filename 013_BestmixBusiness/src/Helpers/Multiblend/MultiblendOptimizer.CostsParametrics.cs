/*
 * Runs parametric sweeps for a multiblend recipe. One field of a material's consolidated
 * constraint (minimum, maximum, lower limit or upper limit) is set to a series of values between a
 * start and an end. The multiblend is re-optimized at each value, and the price and constraint
 * snapshot of each successful run is collected. Both methods work on a clone of _recipeMultiblend
 * and swap the original back in at the end, after writing the field's earlier value back and
 * either marking the shared state optimal again or running one more optimization. They need a
 * current optimal solution, and the second passes null instead of the looked-up constraint
 * whenever it sets the field.
 */
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Business.Solver;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Parametrics;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;


namespace Bestmix.Business.Helpers.Multiblend
{
	public partial class MultiblendOptimizer
	{
		#region OptimizeRecipeMultiblendCostsParametrics
		/// <summary>
		/// Returns one step entry per successful optimization, in sweep order. A failed
		/// optimization ends the sweep without adding an entry for that value, and
		/// StoppedAtMaxStepCount reports whether the 50-step cap was reached.
		/// </summary>
		public async Task<RecipeMultiblendParametricsResult> OptimizeRecipeMultiblendCostsParametrics(NorrorelTypedId mainFormulaTypedId, NorrorelTypedId materialTypedId, RecipeMultiblendOptimizeArg recipeMultiblendOptimizeArg, FromTillStep fromTillStep, BestmixMultiblendParametricsTarget parametricsTarget)
		{
			var result = new RecipeMultiblendParametricsResult();
			// The sweep starts from an existing optimal solution. Without one, only the NoRestart
			// error token is returned, and nothing is cloned or changed.
			if (_sharedState.ChangeManagement.SolverStatus.IsDirty(MultiblendSolverStatus.NoOptimalSolutionYet) || _sharedState.ProjectOptimizationStatus != BestmixFormulaOptimizationStatus.Optimal)
			{
				result.GlobalResult = new TokenWithParameters(BestmixToken.ErrMsg_NoRestart);
				return result;
			}
			// Every trial value is written while the clone is current, so the caller's multiblend
			// object is left as it was until the finally block swaps it back.
			var backupMultiblend = _recipeMultiblend;
			_recipeMultiblend = NorrorelCloner.Clone(_recipeMultiblend);
			// The clone and the flag are put back even when a step throws.
			try
			{
			// Alternative solutions are turned off on the clone and in the field, and the field is
			// reset from the original's setting in the finally block. Sensitivity is switched off
			// only on the clone.
			_showAlternativeSolutions = _recipeMultiblend.ShowAlternativeSolutions = false;
			_recipeMultiblend.CalculateSensitivity = false;
			var priceConverter = await UnitConverterFactory.BuildUnitPriceConverter(_businessServices).ConfigureAwait(false);
			var unitConverter = await UnitConverterFactory.BuildUnitConverter(_businessServices).ConfigureAwait(false);
			var costsHelper = new CostsHelper(_businessServices, priceConverter);
			var optimizer = new Optimizer(_businessServices, unitConverter, priceConverter, _sharedState.ExternalConstraintsById, _sharedState.NutrientsById, _optimizationType, null, null, _recipeMultiblend.UseLocalLowerUpperLimits);
			var dimensionHelper = new RecipeMultiblendDimensionHelper(_recipeMultiblend);
			var currentDimensionId = _sharedState.CurrentDimensionId;
			var from = fromTillStep.From;
			var till = fromTillStep.Till;
			// The sweep may run downward: with From 20 and Till 10 the sign is -1, so comparisons
			// multiplied by it still mean "past Till". The sign of Step is ignored through
			// Math.Abs, and Step must hold a value or .Value throws.
			var signFactor = from <= till ? 1f : -1f;
			var step = Math.Abs(fromTillStep.Step.Value) * signFactor;
			var consumption = await GetDimensionData(currentDimensionId).ConfigureAwait(false);
			var consolidateConstraint = GetConsolidatedMaterialConstraint(mainFormulaTypedId, materialTypedId, consumption);
			string fieldName = "";
			double? constraintValue = null;
			// Chooses which of the four consolidated-constraint fields is swept. It saves that
			// field's current value, null if no constraint was found, so the value can be written
			// back after the sweep. Any other target name throws.
			switch (parametricsTarget.Name)
			{
				case nameof(BestmixMultiblendParametricsTarget.LocalConsolidatedMaterialMinimum):
					fieldName = nameof(ConsolidatedMaterialConstraint.VisualMinimum);
					constraintValue = consolidateConstraint?.VisualMinimum;
					break;
				case nameof(BestmixMultiblendParametricsTarget.LocalConsolidatedMaterialMaximum):
					fieldName = nameof(ConsolidatedMaterialConstraint.VisualMaximum);
					constraintValue = consolidateConstraint?.VisualMaximum;
					break;
				case nameof(BestmixMultiblendParametricsTarget.LocalConsolidatedMaterialLowerLimit):
					fieldName = nameof(ConsolidatedMaterialConstraint.VisualLowerLimit);
					constraintValue = consolidateConstraint?.VisualLowerLimit;
					break;
				case nameof(BestmixMultiblendParametricsTarget.LocalConsolidatedMaterialUpperLimit):
					fieldName = nameof(ConsolidatedMaterialConstraint.VisualUpperLimit);
					constraintValue = consolidateConstraint?.VisualUpperLimit;
					break;
				default:
					throw new Exception("Unknow parametrics field");
			}
			// Decides whether each step snapshot takes MaterialMarketConstraints or
			// MaterialConstraints.
			bool consume = ApplyConsumption();

			int counter = 0;
			double newValue = 0;
			// Trace with From 10, Till 20, Step 4: the values 10, 14 and 18 are tried, then 22 is
			// clamped to 20 and tried. After 20 the next value is 24, which is past Till, and the
			// value just tried equals Till, so the loop breaks after four steps. With Step 0 the
			// next value never passes Till, so only the 50-step cap ends the sweep.
			for (var start = from; ; newValue = start)
			{
				newValue = start;
				await SetParametricsValueField(mainFormulaTypedId, materialTypedId, consolidateConstraint, fieldName, newValue).ConfigureAwait(false);
				var optimizationResult = await OptimizeRecipeMultiblend(recipeMultiblendOptimizeArg).ConfigureAwait(false);
				if (optimizationResult.GlobalResult == null)
				{
					// A missing price is recorded as 0.
					var parametricsStepResult = consume ?
						RecipeMultiblendParametricsStepResult.CreateResult(start, null, optimizationResult.MultiblendPrice ?? 0, currentDimensionId, _recipeMultiblend.MaterialMarketConstraints, _recipeMultiblend.ConsolidatedMaterialConstraints) :
						RecipeMultiblendParametricsStepResult.CreateResult(start, null, optimizationResult.MultiblendPrice ?? 0, currentDimensionId, _recipeMultiblend.MaterialConstraints, _recipeMultiblend.ConsolidatedMaterialConstraints);
					result.RecipeMultiblendParametricsStepResults.Add(parametricsStepResult);
					var nextValue = newValue + step;
					start = nextValue;
					// Clamps an overshooting value to Till, so the last value tried is exactly
					// Till.
					if (start * signFactor > till * signFactor)
						start = till;
					counter++;
					// Continues while fewer than 50 steps are recorded and either the value just
					// tried is not yet Till (within 0.0001) or the next value would not pass Till.
					if (counter < 50 && (Math.Abs(newValue - till) >= .0001 || nextValue * signFactor <= till * signFactor))
						continue;
				}
				break;
			}
			// Set from the step count alone, so it is true whenever 50 steps were recorded.
			result.StoppedAtMaxStepCount = counter == 50;
			// Writes back the value saved before the sweep, which may be null.
			await SetParametricsValueField(mainFormulaTypedId, materialTypedId, consolidateConstraint, fieldName, constraintValue).ConfigureAwait(false);
			// If CanRestart(false) allows it, the shared status is marked optimal again without
			// solving; otherwise one more optimization runs with the restored value.
			if (CanRestart(false))
			{
				_sharedState.ProjectOptimizationStatus = BestmixFormulaOptimizationStatus.Optimal;
				_sharedState.ChangeManagement.SolverStatus.ClearDirty(MultiblendSolverStatus.NoOptimalSolutionYet);
			}
			else
			{
				await OptimizeRecipeMultiblend(recipeMultiblendOptimizeArg).ConfigureAwait(false);
			}
			}
			finally
			{
			_recipeMultiblend = backupMultiblend;
			_showAlternativeSolutions = _recipeMultiblend.ShowAlternativeSolutions;
			}
			// Reached only when no exception escaped the try block; the early NoRestart return
			// skips it as well.
			_sharedState.SensitivityCalculated = true;
			return result;
		}

		/// <summary>
		/// Runs the same sweep as OptimizeRecipeMultiblendCostsParametrics, keyed by the material's
		/// parent formula. Here SetParametricsValueField gets null in place of the looked-up
		/// constraint, both for each trial value and for the write-back.
		/// </summary>
		public async Task<RecipeMultiblendParametricsResult> OptimizeRecipeMultiblendMinimumPriceParametrics(NorrorelTypedId materialParentFormulaTypedId, NorrorelTypedId materialTypedId, RecipeMultiblendOptimizeArg recipeMultiblendOptimizeArg, FromTillStep fromTillStep, BestmixMultiblendParametricsTarget parametricsTarget)
		{
			var result = new RecipeMultiblendParametricsResult();
			// Without an optimal solution to start from, only the NoRestart token is returned and
			// no state is touched.
			if (_sharedState.ChangeManagement.SolverStatus.IsDirty(MultiblendSolverStatus.NoOptimalSolutionYet) || _sharedState.ProjectOptimizationStatus != BestmixFormulaOptimizationStatus.Optimal)
			{
				result.GlobalResult = new TokenWithParameters(BestmixToken.ErrMsg_NoRestart);
				return result;
			}
			var backupMultiblend = _recipeMultiblend;
			_recipeMultiblend = NorrorelCloner.Clone(_recipeMultiblend);
			// The clone and the flag are put back even when a step throws.
			try
			{
			_showAlternativeSolutions = _recipeMultiblend.ShowAlternativeSolutions = false;
			_recipeMultiblend.CalculateSensitivity = false;
			var priceConverter = await UnitConverterFactory.BuildUnitPriceConverter(_businessServices).ConfigureAwait(false);
			var unitConverter = await UnitConverterFactory.BuildUnitConverter(_businessServices).ConfigureAwait(false);
			var costsHelper = new CostsHelper(_businessServices, priceConverter);
			var optimizer = new Optimizer(_businessServices, unitConverter, priceConverter, _sharedState.ExternalConstraintsById, _sharedState.NutrientsById, _optimizationType, null, null, _recipeMultiblend.UseLocalLowerUpperLimits);
			var dimensionHelper = new RecipeMultiblendDimensionHelper(_recipeMultiblend);
			var currentDimensionId = _sharedState.CurrentDimensionId;
			var from = fromTillStep.From;
			var till = fromTillStep.Till;
			var signFactor = from <= till ? 1f : -1f;
			var step = Math.Abs(fromTillStep.Step.Value) * signFactor;
			var consumption = await GetDimensionData(currentDimensionId).ConfigureAwait(false);
			// The constraint is used here only to read the field's current value before the sweep.
			var consolidateConstraint = GetConsolidatedMaterialConstraint(materialParentFormulaTypedId, materialTypedId, consumption);
			string fieldName = "";
			double? constraintValue = null;
			switch (parametricsTarget.Name)
			{
				case nameof(BestmixMultiblendParametricsTarget.LocalConsolidatedMaterialMinimum):
					fieldName = nameof(ConsolidatedMaterialConstraint.VisualMinimum);
					constraintValue = consolidateConstraint?.VisualMinimum;
					break;
				case nameof(BestmixMultiblendParametricsTarget.LocalConsolidatedMaterialMaximum):
					fieldName = nameof(ConsolidatedMaterialConstraint.VisualMaximum);
					constraintValue = consolidateConstraint?.VisualMaximum;
					break;
				case nameof(BestmixMultiblendParametricsTarget.LocalConsolidatedMaterialLowerLimit):
					fieldName = nameof(ConsolidatedMaterialConstraint.VisualLowerLimit);
					constraintValue = consolidateConstraint?.VisualLowerLimit;
					break;
				case nameof(BestmixMultiblendParametricsTarget.LocalConsolidatedMaterialUpperLimit):
					fieldName = nameof(ConsolidatedMaterialConstraint.VisualUpperLimit);
					constraintValue = consolidateConstraint?.VisualUpperLimit;
					break;
				default:
					throw new Exception("Unknow parametrics field");
			}
			bool consume = ApplyConsumption();

			int counter = 0;
			double newValue = 0;
			// The iterator also recomputes signFactor from From and Till, which do not change
			// inside the loop, so the direction stays as it was set before the loop.
			for (var start = from; ; newValue = start, signFactor = from <= till ? 1f : -1f)
			{
				newValue = start;
				await SetParametricsValueField(materialParentFormulaTypedId, materialTypedId, null, fieldName, newValue).ConfigureAwait(false);
				var optimizationResult = await OptimizeRecipeMultiblend(recipeMultiblendOptimizeArg).ConfigureAwait(false);
				// A non-null GlobalResult marks a failed optimization; control then falls to the
				// break, so that value gets no entry.
				if (optimizationResult.GlobalResult == null)
				{
					var parametricsStepResult = consume ?
						RecipeMultiblendParametricsStepResult.CreateResult(start, null, optimizationResult.MultiblendPrice ?? 0, currentDimensionId, _recipeMultiblend.MaterialMarketConstraints, _recipeMultiblend.ConsolidatedMaterialConstraints) :
						RecipeMultiblendParametricsStepResult.CreateResult(start, null, optimizationResult.MultiblendPrice ?? 0, currentDimensionId, _recipeMultiblend.MaterialConstraints, _recipeMultiblend.ConsolidatedMaterialConstraints);
					result.RecipeMultiblendParametricsStepResults.Add(parametricsStepResult);
					var nextValue = newValue + step;
					start = nextValue;
					if (start * signFactor > till * signFactor)
						start = till;
					counter++;
					// Same stop rule as the first method: with From 20, Till 10 and Step 4, the
					// values tried are 20, 16, 12 and then 10 after clamping.
					if (counter < 50 && (Math.Abs(newValue - till) >= .0001 || nextValue * signFactor <= till * signFactor))
						continue;
				}
				break;
			}
			result.StoppedAtMaxStepCount = counter == 50;
			// Restores the saved field value before the final status check.
			await SetParametricsValueField(materialParentFormulaTypedId, materialTypedId, null, fieldName, constraintValue).ConfigureAwait(false);
			// Either the status is marked optimal directly, or the multiblend is re-optimized with
			// the restored value.
			if (CanRestart(false))
			{
				_sharedState.ProjectOptimizationStatus = BestmixFormulaOptimizationStatus.Optimal;
				_sharedState.ChangeManagement.SolverStatus.ClearDirty(MultiblendSolverStatus.NoOptimalSolutionYet);
			}
			else
			{
				await OptimizeRecipeMultiblend(recipeMultiblendOptimizeArg).ConfigureAwait(false);
			}
			}
			finally
			{
			_recipeMultiblend = backupMultiblend;
			_showAlternativeSolutions = _recipeMultiblend.ShowAlternativeSolutions;
			}
			// Set only after a normal finish, as in the first method.
			_sharedState.SensitivityCalculated = true;
			return result;
		}

		#endregion //OptimizeRecipeMultiblendCostsParametrics
	}
}
