/*
 * Immutable argument that bundles a formula project material, a site id used as a filter, a
 * customer-pricelist flag, a client context and an optional changed value. The constructor stores
 * each parameter unchanged, and every property is get-only, so none can be reassigned after
 * creation.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.FunctionArguments.FormulaProjects
{
	public class FormulaProjectChangeIngredientPriceArg : CustomFunctionArgument
	{
		public FormulaProjectChangeIngredientPriceArg(FormulaProjectMaterial formulaProjectMaterial, int formulaSiteIdForFilter, bool isCustomerPricelist, INorrorelClientContext clientContext, double? changedValue)
		{
			FormulaProjectMaterial = formulaProjectMaterial;
			FormulaSiteIdForFilter = formulaSiteIdForFilter;
			IsCustomerPricelist = isCustomerPricelist;
			ClientContext = clientContext;
			ChangedValue = changedValue;
		}

		public FormulaProjectMaterial FormulaProjectMaterial { get; }

		public int FormulaSiteIdForFilter { get; }

		public bool IsCustomerPricelist { get; }

		public INorrorelClientContext ClientContext { get; }

		/// <summary>
		/// Null means no value was supplied, and the constructor stores whatever the caller passes
		/// without checking it.
		/// </summary>
		public double? ChangedValue { get; }
    }
}
