/*
 * Asks for a material's composition rows under a given parent formula, updated for every
 * occurrence of that parent within a main formula. All three typed ids are stored unchecked, so a
 * null parent id is not rejected here, unlike in the material argument.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend.Rows;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class RecipeMultiblendGetUpdatedMaterialRowsForAllOccurrencesOfParentArg : CustomFunctionArgument
{
	public RecipeMultiblendGetUpdatedMaterialRowsForAllOccurrencesOfParentArg(
		NorrorelTypedId mainFormulaTypedId,
		NorrorelTypedId parentFormulaTypedId,
		NorrorelTypedId materialTypedId)
	{
		MainFormulaTypedId = mainFormulaTypedId;
		ParentFormulaTypedId = parentFormulaTypedId;
		MaterialTypedId = materialTypedId;
	}

	public NorrorelTypedId MainFormulaTypedId { get; }
	public NorrorelTypedId ParentFormulaTypedId { get; }
	public NorrorelTypedId MaterialTypedId { get; }
}
