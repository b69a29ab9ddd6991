/*
 * Identifies a material within a parent formula by typed ids, along with the quantity unit id to
 * set, where null means no unit. All three are fixed at construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class RecipeSetQuantityUnitArg : CustomFunctionArgument
	{
		public RecipeSetQuantityUnitArg(NorrorelTypedId parentFormulaTypedId, NorrorelTypedId materialTypedId, int? quantityUnitId)
		{
			ParentFormulaTypedId = parentFormulaTypedId;
			MaterialTypedId = materialTypedId;
			QuantityUnitId = quantityUnitId;
		}

		public NorrorelTypedId ParentFormulaTypedId { get; }

		public NorrorelTypedId MaterialTypedId { get; }

		public int? QuantityUnitId { get; }
	}
}
