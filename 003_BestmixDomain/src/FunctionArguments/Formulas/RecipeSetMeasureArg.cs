/*
 * Identifies a material within a parent formula by typed ids, along with the measure id to set,
 * where null means no measure. All three are fixed at construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class RecipeSetMeasureArg : CustomFunctionArgument
	{
		public RecipeSetMeasureArg(NorrorelTypedId parentFormulaTypedId, NorrorelTypedId materialTypedId, int? measureId)
		{
			ParentFormulaTypedId = parentFormulaTypedId;
			MaterialTypedId = materialTypedId;
			MeasureId = measureId;
		}

		public NorrorelTypedId ParentFormulaTypedId { get; }

		public NorrorelTypedId MaterialTypedId { get; }
		
		public int? MeasureId { get; }
	}
}
