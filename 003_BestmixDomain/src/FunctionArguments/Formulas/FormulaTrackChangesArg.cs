/*
 * Wraps a SingleFormulaChanges value for tracking changes on one formula.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class FormulaTrackChangesArg : CustomFunctionArgument
	{
		public FormulaTrackChangesArg(SingleFormulaChanges singleFormulaChanges)
		{
			SingleFormulaChanges = singleFormulaChanges;
		}

		public SingleFormulaChanges SingleFormulaChanges { get; set; }
	}
}
