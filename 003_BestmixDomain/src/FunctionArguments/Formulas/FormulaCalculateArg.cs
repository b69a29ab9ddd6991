/*
 * Holds two flags for a formula calculation. Both are set once by the constructor because the
 * setters are private.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class FormulaCalculateArg : CustomFunctionArgument
	{
		public FormulaCalculateArg(bool setOptimizationInvalid, bool recalculateTotal)
		{
			SetOptimizationInvalid = setOptimizationInvalid;
			RecalculateTotal = recalculateTotal;
		}

		public bool SetOptimizationInvalid { get; private set; }
		public bool RecalculateTotal { get; private set; }
	}

}
