/*
 * Holds three flags for a run that calculates analysis and prices, including whether to run the
 * evaluation and financial equations automatically. The setters are private, so only this class's
 * constructor assigns the values. RefreshActiveProduct is false unless the caller passes true.
 */
using Norrorel.Framework.Core;


namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class FormulaCalculateAnalysisAndPricesArg : CustomFunctionArgument
	{
		public FormulaCalculateAnalysisAndPricesArg(bool automaticRunEvaluationEquation, bool automaticRunFinancialEquation, bool refreshActiveProduct = false)
		{
			AutomaticRunEvaluationEquation = automaticRunEvaluationEquation;
			AutomaticRunFinancialEquation = automaticRunFinancialEquation;
			RefreshActiveProduct = refreshActiveProduct;
		}

		public bool AutomaticRunEvaluationEquation { get; private set; }
		public bool AutomaticRunFinancialEquation { get; private set; }
		public bool RefreshActiveProduct { get; private set; }
	}
}
