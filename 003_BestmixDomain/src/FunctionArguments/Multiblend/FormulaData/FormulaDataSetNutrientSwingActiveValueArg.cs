/*
 * Sets the swing-active value of a nutrient, addressed by int id inside a main formula, to an
 * untyped object value that is stored without any check.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;

public class FormulaDataSetNutrientSwingActiveValueArg : CustomFunctionArgument
{
	public FormulaDataSetNutrientSwingActiveValueArg(NorrorelTypedId mainFormulaTypedId, int nutrientId, object newValue)
	{
		MainFormulaTypedId = mainFormulaTypedId;
		NutrientId = nutrientId;
		NewValue = newValue;
	}

	public NorrorelTypedId MainFormulaTypedId { get; }
	public int NutrientId { get; }
	public object NewValue { get; }
}
