/*
 * Holds the inputs for evaluating materials against a formula: the sub-optimal data, the
 * ingredient rows to add, the optimization type and optional overrides for currency and price
 * weight unit. Every property is get-only and set once by the constructor. Both overrides stay
 * null when the caller omits them.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class FormulaEvaluateMaterialsArg : CustomFunctionArgument
	{
		public FormulaEvaluateMaterialsArg(SubOptimal subOptimal, List<IngredientEvaluationInputRow> ingredientsToAdd, OptimizationType optimizationType, int? overrideCurrencyId = null, int? overridePriceWeightUnitId = null)
		{
			SubOptimal = subOptimal;
			IngredientsToAdd = ingredientsToAdd;
			OptimizationType = optimizationType;
			OverrideCurrencyId = overrideCurrencyId;
			OverridePriceWeightUnitId = overridePriceWeightUnitId;
		}

		public SubOptimal SubOptimal { get; }
		/// <summary>
		/// The list is stored by reference, so changes made to it elsewhere are visible here.
		/// </summary>
		public List<IngredientEvaluationInputRow> IngredientsToAdd { get; }
		public OptimizationType OptimizationType { get; }
		public int? OverrideCurrencyId { get; }
		public int? OverridePriceWeightUnitId { get; }
	}
}
