/*
 * Combinable bit flags for batch changes to ingredient details; the values 1 to 16 are distinct
 * powers of two.
 */
using System;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing.IngredientDetail
{
	[Flags]
	public enum BatchProcessingIngredientDetailChanges
	{
		None = 0,
		ChangeTemplate = 1,
		ChangeAnalysisBase = 2,
		ChangePriceBase = 4,
		ChangeEquation = 8,
		ChangeStatus = 16
	}
}
