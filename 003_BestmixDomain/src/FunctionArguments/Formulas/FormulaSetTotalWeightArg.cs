/*
 * Carries a new total weight for a formula, together with flags for running the evaluation and
 * financial equations, recalculating the total, and the optimization type.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class FormulaSetTotalWeightArg : CustomFunctionArgument
	{
		/// <summary>
		/// TotalWeight is nullable and is stored as given, so null reaches the consumer unchanged.
		/// </summary>
		public FormulaSetTotalWeightArg(double? totalWeight, bool automaticRunEvaluationEquation, bool automaticRunFinancialEquation, bool recalculateTotal, OptimizationType optimizationType)
		{
			TotalWeight = totalWeight;
			AutomaticRunEvaluationEquation = automaticRunEvaluationEquation;
			AutomaticRunFinancialEquation = automaticRunFinancialEquation;
			RecalculateTotal = recalculateTotal;
			OptimizationType = optimizationType;
		}

		/// <summary>
		/// Private setters mean the values are fixed after construction from outside the class.
		/// </summary>
		public double? TotalWeight { get; private set; }
		public bool AutomaticRunEvaluationEquation { get; private set; }
		public bool AutomaticRunFinancialEquation { get; private set; }
		public bool RecalculateTotal { get; private set; }
		public OptimizationType OptimizationType { get; private set; }
	}
}
