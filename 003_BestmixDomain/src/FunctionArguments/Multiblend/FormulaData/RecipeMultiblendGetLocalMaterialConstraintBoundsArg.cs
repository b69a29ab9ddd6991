/*
 * Asks for the local constraint bounds of one material in a main formula. A concentrate flag is
 * passed along with the two typed ids, and nothing is checked for null.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class RecipeMultiblendGetLocalMaterialConstraintBoundsArg : CustomFunctionArgument
{
	public RecipeMultiblendGetLocalMaterialConstraintBoundsArg(NorrorelTypedId mainFormulaTypedId, NorrorelTypedId materialTypedId, bool isConcentrate)
	{
		MainFormulaTypedId = mainFormulaTypedId;
		MaterialTypedId = materialTypedId;
		IsConcentrate = isConcentrate;
	}

	public NorrorelTypedId MainFormulaTypedId { get; }
	public NorrorelTypedId MaterialTypedId { get; }
	public bool IsConcentrate { get; }
}
