/*
 * Two flags for automatic evaluation and financial equation runs, set once by the constructor; the
 * private setters stop outside code from changing them.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class RecipeRoundProductsArg : CustomFunctionArgument
	{
		public RecipeRoundProductsArg(bool automaticRunEvaluationEquation, bool automaticRunFinancialEquation)
		{
			AutomaticRunEvaluationEquation = automaticRunEvaluationEquation;
			AutomaticRunFinancialEquation = automaticRunFinancialEquation;
		}

		public bool AutomaticRunEvaluationEquation { get; private set; }

		public bool AutomaticRunFinancialEquation { get; private set; }
	}
}
