/*
 * Rescales a formula's composition so its dry-matter total matches the requested weight. The ratio
 * of the requested weight to the sum of VisualAmountAbsoluteDMMain multiplies each AmountAbsolute,
 * including those of a concentrate sub-recipe. Visual amounts are then recomputed and
 * AfterChangedComposition runs, and the response reports whether the evaluation equation ran.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.FunctionArguments.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunctionAttribute("FormulaSetTotalWeightDM", false)]
public class FormulaSetTotalWeightDM : BestmixSharedFunctionExecutor<Domain.DomainObjects.Formulas.Formula>
{
	public async override Task<FunctionResponse> Execute(FunctionArgument args)
	{
		var argument = args.Json.FromJson<FormulaSetTotalWeightArg>();
		// A null weight becomes 0, which gives factor 0 and scales every amount to zero.
		var totalWeight = argument.TotalWeight ?? 0;
		var automaticRunEvaluationEquation = argument.AutomaticRunEvaluationEquation;
		var automaticRunFinancialEquation = argument.AutomaticRunFinancialEquation;
		var executedEvaluationEquation = false;

		var totalComposition = Entity.Composition.Sum(x => x.VisualAmountAbsoluteDMMain.GetValueOrDefault());
		// A zero dry-matter total would divide by zero, so the composition is then left unchanged.
		if (totalComposition != 0)
		{
			var factor = totalWeight / totalComposition;
			// E.g. a dry-matter total of 400 and a weight of 800 give factor 2; factors within
			// 1e-5 of 1 skip all work.
			if (Math.Abs(factor - 1d) > 1e-05)
			{
				Entity.Composition.ForEach(x => x.AmountAbsolute *= factor);
				var concentrate = Entity.IncludedSubRecipes.FirstOrDefault(x => x.IsConcentrate);
				if (concentrate != null) concentrate.Composition.ForEach(x => x.AmountAbsolute *= factor);

				var formulaHelper = new FormulaHelper(BusinessServices);
				var formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(BusinessServices, formulaHelper);
				var unitConverter = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
				formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsFormulaAbsolutePercentage(Entity, Entity, unitConverter);
				if (concentrate != null) formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsFormulaAbsolutePercentage(Entity, concentrate, unitConverter);
				await formulaHelper.AfterChangedComposition(Entity, false, automaticRunEvaluationEquation, automaticRunFinancialEquation);
				executedEvaluationEquation = Entity.EvaluationEquationId.HasValue && automaticRunEvaluationEquation;
			}
		}
		return FunctionResponse.Ok(new ExecutedFormulaFunctionResult(executedEvaluationEquation));
	}
}
