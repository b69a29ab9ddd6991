/*
 * Returns four nullable bounds for a material: a visual minimum and maximum, and a visual root
 * minimum and maximum. Any of them may be null, and the constructor stores them as given without
 * comparing minimum to maximum.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Trackers.Multiblend;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class RecipeMultiblendGetLocalMaterialConstraintBoundsResult : CustomFunctionArgument
{
	public RecipeMultiblendGetLocalMaterialConstraintBoundsResult(
		double? visualMinimum,
		double? visualMaximum,
		double? visualRootMinimum,
		double? visualRootMaximum)
	{
		VisualMinimum = visualMinimum;
		VisualMaximum = visualMaximum;
		VisualRootMinimum = visualRootMinimum;
		VisualRootMaximum = visualRootMaximum;
	}

	public double? VisualMinimum { get; }
	public double? VisualMaximum { get; }
	public double? VisualRootMinimum { get; }
	public double? VisualRootMaximum { get; }
}
