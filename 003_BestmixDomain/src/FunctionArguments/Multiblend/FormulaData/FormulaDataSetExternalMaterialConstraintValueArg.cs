/*
 * Sets one named field of a formula's constraint to a nullable number. It pairs with the external
 * type argument, which addresses the constraint by the same formula typed id and constraint id.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class FormulaDataSetExternalMaterialConstraintValueArg : CustomFunctionArgument
{
	public FormulaDataSetExternalMaterialConstraintValueArg(
		NorrorelTypedId formulaTypedId,
		int constraintId,
		string fieldName,
		double? newValue)
	{
		FormulaTypedId = formulaTypedId;
		ConstraintId = constraintId;
		FieldName = fieldName;
		NewValue = newValue;
	}

	public NorrorelTypedId FormulaTypedId { get; }
	public int ConstraintId { get; }
	public string FieldName { get; }
	public double? NewValue { get; }
}
