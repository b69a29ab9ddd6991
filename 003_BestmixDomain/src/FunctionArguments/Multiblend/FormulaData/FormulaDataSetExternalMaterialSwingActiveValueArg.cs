/*
 * Sets the swing-active value of one constraint, found by int id, in a main formula. The new value
 * is an untyped object and is stored without any check.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class FormulaDataSetExternalMaterialSwingActiveValueArg : CustomFunctionArgument
{
	public FormulaDataSetExternalMaterialSwingActiveValueArg(NorrorelTypedId mainFormulaTypedId, int constraintId, object newValue)
	{
		MainFormulaTypedId = mainFormulaTypedId;
		ConstraintId = constraintId;
		NewValue = newValue;
	}

	public NorrorelTypedId MainFormulaTypedId { get; }
	public int ConstraintId { get; }
	public object NewValue { get; }
}
