/*
 * Carries the formula id for a customer-specific check and a flag about customer base materials.
 * The flag starts false, and the parameterless constructor leaves the id unset.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class FormulaCheckForCustomerSpecificArg : CustomFunctionArgument
	{
		public FormulaCheckForCustomerSpecificArg() { }

		public FormulaCheckForCustomerSpecificArg(NorrorelTypedId norrorelTypedId)
		{
			FormulaTypedId = norrorelTypedId;
		}

		public NorrorelTypedId FormulaTypedId { get; set; }

		public bool ContainsOnlyCustomerBaseMaterials { get; set; } = false;
	}
}
