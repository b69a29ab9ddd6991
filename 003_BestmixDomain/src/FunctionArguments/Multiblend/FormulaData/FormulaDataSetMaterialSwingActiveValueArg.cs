/*
 * Sets the swing-active value of a material in a main formula. Unlike the external variant, the
 * target is a material typed id instead of an int constraint id.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class FormulaDataSetMaterialSwingActiveValueArg : CustomFunctionArgument
{
	public FormulaDataSetMaterialSwingActiveValueArg(NorrorelTypedId mainFormulaTypedId, NorrorelTypedId materialTypedId, object newValue)
	{
		MainFormulaTypedId = mainFormulaTypedId;
		MaterialTypedId = materialTypedId;
		NewValue = newValue;
	}

	public NorrorelTypedId MainFormulaTypedId { get; }
	public NorrorelTypedId MaterialTypedId { get; }
	public object NewValue { get; }
}
