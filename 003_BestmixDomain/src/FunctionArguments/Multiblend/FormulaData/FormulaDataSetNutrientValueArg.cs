/*
 * Sets one named field of a nutrient in a main formula, together with a constraint type name. The
 * new value is an object, and every input is stored as given, with no null or range check.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class FormulaDataSetNutrientValueArg : CustomFunctionArgument
{
	public FormulaDataSetNutrientValueArg(
		NorrorelTypedId mainFormulaTypedId,
		int nutrientId,
		string fieldName,
		string constraintTypeName,
		object newValue)
	{
		MainFormulaTypedId = mainFormulaTypedId;
		NutrientId = nutrientId;
		FieldName = fieldName;
		ConstraintTypeName = constraintTypeName;
		NewValue = newValue;
	}

	public NorrorelTypedId MainFormulaTypedId { get; }
	public int NutrientId { get; }
	public string FieldName { get; }
	public string ConstraintTypeName { get; }
	public object NewValue { get; }
}
