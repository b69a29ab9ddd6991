/*
 * Asks where a production minimum or step value of one material in a main formula comes from.
 * FieldName names the field in question, and the concentrate flag travels with the material typed
 * id.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class RecipeMultiblendGetSourceForProductionMinimumOrStepValueArg : CustomFunctionArgument
{
	public RecipeMultiblendGetSourceForProductionMinimumOrStepValueArg(
		NorrorelTypedId mainFormulaTypedId,
		NorrorelTypedId materialTypedId,
		bool isConcentrate,
		string fieldName)
	{
		MainFormulaTypedId = mainFormulaTypedId;
		FieldName = fieldName;
		MaterialTypedId = materialTypedId;
		IsConcentrate = isConcentrate;
	}

	public NorrorelTypedId MainFormulaTypedId { get; }
	public NorrorelTypedId MaterialTypedId { get; }
	public bool IsConcentrate { get; }		
	public string FieldName { get; }
}
