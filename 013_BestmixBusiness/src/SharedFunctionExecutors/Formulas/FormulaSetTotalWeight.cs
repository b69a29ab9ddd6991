/*
 * Sets a formula's total weight from a JSON argument and recalculates what depends on it, choosing
 * a path by whether the formula is percentual. For percentual formulas the visual weight is
 * converted to base units. Only a real change then leads to concentrate updates, a
 * FormulaCalculate shared-function call and equation runs. For absolute formulas the weight
 * instead rescales each composition amount, and those of a concentrate sub-recipe, by one factor
 * before visual amounts are refreshed. Both paths return whether the evaluation equation was run.
 */
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunctionAttribute("FormulaSetTotalWeight", false)]
public class FormulaSetTotalWeight : BestmixSharedFunctionExecutor<Formula>
{
	/// <summary>
	/// Runs Execute inside a StopWatchTimer scope labelled with the function name and entity id,
	/// under the shared-function tracking category.
	/// </summary>
	public async Task<FunctionResponse> DoFormulaSetTotalWeight(FunctionArgument args)
	{
		using (new StopWatchTimer($"Execute function executor {SharedFunction.FormulaSetTotalWeight.Name} on entity id {Entity.Id}", NorrorelTrackCategory.SharedFunction))
		{
			return await Execute(args);
		}
	}
	/// <summary>
	/// RecalculateTotal and OptimizationType reach only the percentual path; the absolute path
	/// ignores them.
	/// </summary>
	public async override Task<FunctionResponse> Execute(FunctionArgument args)
	{
		FormulaSetTotalWeightArg argument = args.Json.FromJson<FormulaSetTotalWeightArg>();
		double? totalWeight = argument.TotalWeight;
		bool automaticRunEvaluationEquation = argument.AutomaticRunEvaluationEquation;
		bool automaticRunFinancialEquation = argument.AutomaticRunFinancialEquation;
		bool recalculateTotal = argument.RecalculateTotal;
		var optimizationType = argument.OptimizationType;
		var response = FunctionResponse.Ok();
		if (Entity.IsPercentual)
		{
			var r = await SetTotalWeightPercentual(totalWeight, automaticRunEvaluationEquation, automaticRunFinancialEquation, recalculateTotal, optimizationType);
			response.WithJsonObject(r);
		}
		else
		{
			var r = await SetTotalWeightAbsolute(totalWeight, automaticRunEvaluationEquation, automaticRunFinancialEquation);
			response.WithJsonObject(r);
		}
		return response;
	}

	private async Task<ExecutedFormulaFunctionResult> SetTotalWeightPercentual(double? visualTotalWeight, bool automaticRunEvaluationEquation, bool automaticRunFinancialEquation, bool recalculateTotal, Domain.Enums.OptimizationType optimizationType)
	{
		// VisualTotalWeight keeps the value as entered in the user's unit system, while
		// TotalWeight gets the base-unit conversion.
		Entity.VisualTotalWeight = visualTotalWeight;
		var unitConverter = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
		// The previous base weight is captured before it is overwritten so the check below can
		// tell whether anything changed.
		var oldTotalWeight = Entity.TotalWeight;
		Entity.TotalWeight = unitConverter.ConvertValueFromUnitSystemToBase(visualTotalWeight);
		var executedEvaluationEquation = false;
		// Nulls map to double.MaxValue: both null gives a difference of 0 and skips all work, null
		// against a number gives a huge difference and counts as a change, and values within 1e-5
		// of each other count as equal.
		if (Math.Abs((Entity.TotalWeight ?? double.MaxValue) - (oldTotalWeight ?? double.MaxValue)) > 1e-05)
		{
			var sharedFormulaHelper = new SharedFormulaHelper(ApplicationSettings);
			var formulaHelper = new FormulaHelper(BusinessServices);
			// When the weight is cleared, absolute constraints are cleaned up through the shared
			// helper before any recalculation.
			if (Entity.TotalWeight == null) sharedFormulaHelper.CleanupAbsoluteConstraints(Entity, true);
			if (Entity.FormulateAsConcentrate)
			{
				// Only the first included sub-formula flagged IsConcentrate is updated.
				var mainFormula = Entity.IncludedSubFormulas.FirstOrDefault(x => x.IsConcentrate);
				if (mainFormula != null)
				{
					mainFormula.TotalWeight = Entity.TotalWeight; // -- Update main formula
					// -- Convert absolute amounts to main formula percentage values
					if (Entity.TotalWeight == null)
					{
						var formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(BusinessServices);
						// With no total weight, the concentrate's absolute amounts become
						// fractions of their total, e.g. 30 and 70 with total 100 become 0.3 and
						// 0.7 with a Percentage base.
						var total = formulaCalculateCompositionAmountsHelper.CalculateAmountAbsoluteTotal(Entity, mainFormula);
						// A zero total would divide by zero, so the amounts are then left as they
						// are.
						if (total != 0)
						{
							mainFormula.Composition.ForEach(x => { x.AmountOnBase = x.AmountAbsolute / total; x.AmountBaseName = BestmixAmountBase.Percentage.Name; });
						}
					}
				}
			}
			// Without a formula cache no calculation or equations run, and the result reports that
			// the evaluation equation did not run.
			if (Entity.FormulaRelatedData?.FormulaCache != null)
			{
				var hasMinMaxLowerUpperLimit = new HasMinMaxLowerUpperLimit(BusinessServices, optimizationType);
				// True when any constraint list holds a constraint that has a restriction for this
				// optimization type and is of an absolute kind (Absolute, AbsoluteDM or
				// AbsoluteRef for material types, Absolute for nutrient types).
				var hasAbsoluteConstraints = Entity.MaterialConstraints.Where(x => hasMinMaxLowerUpperLimit.HasRestriction(x)).Any(x => x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.Absolute.Name || x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteDM.Name || x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteRef.Name) ||
					Entity.MainMaterialConstraints.Where(x => hasMinMaxLowerUpperLimit.HasRestriction(x)).Any(x => x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.Absolute.Name || x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteDM.Name || x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteRef.Name) ||
					Entity.NutrientConstraints.Where(x => hasMinMaxLowerUpperLimit.HasRestriction(x)).Any(x => x.ConstraintTypeName == BestmixFormulaNutrientValueType.Absolute.Name) ||
					Entity.BasisNutrientConstraints.Where(x => hasMinMaxLowerUpperLimit.HasRestriction(x)).Any(x => x.ConstraintTypeName == BestmixFormulaNutrientValueType.Absolute.Name) ||
					Entity.ConcentrateNutrientConstraints.Where(x => hasMinMaxLowerUpperLimit.HasRestriction(x)).Any(x => x.ConstraintTypeName == BestmixFormulaNutrientValueType.Absolute.Name) ||
					(Entity.ConcentrateRatioConstraints ?? []).Where(x => hasMinMaxLowerUpperLimit.HasRestriction(x)).Any(x => x.ConstraintTypeName == BestmixFormulaNutrientValueType.Absolute.Name) ||
					Entity.ConsolidatedMaterialConstraints.Where(x => hasMinMaxLowerUpperLimit.HasRestriction(x)).Any(x => x.ConstraintTypeName == BestmixFormulaConsolidatedMaterialConstraintType.Absolute.Name || x.ConstraintTypeName == BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteDM.Name || x.ConstraintTypeName == BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteRef.Name) ||
					Entity.ExternalMaterialConstraints.Where(x => hasMinMaxLowerUpperLimit.HasRestriction(x)).Any(x => x.ConstraintTypeName == BestmixFormulaExtraMaterialConstraintType.Absolute.Name || x.ConstraintTypeName == BestmixFormulaExtraMaterialConstraintType.AbsoluteDM.Name || x.ConstraintTypeName == BestmixFormulaExtraMaterialConstraintType.AbsoluteRef.Name)
					? true
					: ((Entity.InternalMaterialConstraints.Where(x => hasMinMaxLowerUpperLimit.HasRestriction(x)).Any(x => x.ConstraintTypeName == BestmixFormulaExtraMaterialConstraintType.Absolute.Name || x.ConstraintTypeName == BestmixFormulaExtraMaterialConstraintType.AbsoluteDM.Name || x.ConstraintTypeName == BestmixFormulaExtraMaterialConstraintType.AbsoluteRef.Name)));

				var formulaCalculateArg = new FormulaCalculateArg(hasAbsoluteConstraints, recalculateTotal);
				// The formula is calculated first so that the equations below run on updated
				// values.
				await ExecuteSharedFunction(SharedFunction.FormulaCalculate, Entity, formulaCalculateArg);
				await formulaHelper.RunEquations(Entity, automaticRunEvaluationEquation, automaticRunFinancialEquation, recalculateTotal);
				// Reports a run only when the formula has an evaluation equation and automatic
				// evaluation was requested.
				executedEvaluationEquation = Entity.EvaluationEquationId.HasValue && automaticRunEvaluationEquation;
			}
		}
		return new ExecutedFormulaFunctionResult(executedEvaluationEquation);
	}

	private async Task<ExecutedFormulaFunctionResult> SetTotalWeightAbsolute(double? visualTotalWeight, bool automaticRunEvaluationEquation, bool automaticRunFinancialEquation)
	{
		var executedEvaluationEquation = false;
		// Sums the visual absolute amounts, counting null amounts as 0.
		var totalComposition = Entity.Composition.Sum(x => x.VisualAmountAbsoluteMain.GetValueOrDefault());
		// A zero composition total or a null weight leaves the formula unchanged.
		if (totalComposition != 0 && visualTotalWeight != null)
		{
			// E.g. a composition summing to 500 with a requested weight of 1000 gives factor 2,
			// doubling each amount.
			var factor = visualTotalWeight.Value / totalComposition;
			// Factors within 1e-5 of 1 are treated as no change.
			if (Math.Abs(factor - 1d) > 1e-05)
			{
				// The concentrate sub-recipe is scaled by the same factor so it stays in
				// proportion to the main composition.
				Entity.Composition.ForEach(x => x.AmountAbsolute *= factor);
				var concentrate = Entity.IncludedSubRecipes.FirstOrDefault(x => x.IsConcentrate);
				if (concentrate != null) concentrate.Composition.ForEach(x => x.AmountAbsolute *= factor);

				var formulaHelper = new FormulaHelper(BusinessServices);
				var formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(BusinessServices, formulaHelper);
				var unitConverter = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
				// Visual amounts are recomputed after scaling so they match the new AmountAbsolute
				// values.
				formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsFormulaAbsolutePercentage(Entity, Entity, unitConverter);
				if (concentrate != null) formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsFormulaAbsolutePercentage(Entity, concentrate, unitConverter);
				// AfterChangedComposition receives the two automatic-run flags, so the equation
				// runs come from this call.
				await formulaHelper.AfterChangedComposition(Entity, false, automaticRunEvaluationEquation, automaticRunFinancialEquation);
				executedEvaluationEquation = Entity.EvaluationEquationId.HasValue && automaticRunEvaluationEquation;
			}
		}
		return new ExecutedFormulaFunctionResult(executedEvaluationEquation);
	}
}
