/*
 * Requests a constraint type change, by type name, on one constraint of a formula. The formula is
 * a typed id, and the constraint is addressed by its int id rather than by material.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class FormulaDataSetExternalMaterialConstraintTypeArg : CustomFunctionArgument
{
	public FormulaDataSetExternalMaterialConstraintTypeArg(
		NorrorelTypedId formulaTypedId,
		int constraintId,
		string constraintTypeName)
	{
		FormulaTypedId = formulaTypedId;
		ConstraintId = constraintId;
		ConstraintTypeName = constraintTypeName;
	}

	public NorrorelTypedId FormulaTypedId { get; }
	public int ConstraintId { get; }
	public string ConstraintTypeName { get; }
}
