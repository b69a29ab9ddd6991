/*
 * Carries a composition value type name and changed prices. The empty constructor leaves both
 * null, and the other assigns them unchanged.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.FormulaProjects
{
	public class SideBySideSetCompositionValueTypeArg : CustomFunctionArgument
	{
		public SideBySideSetCompositionValueTypeArg() {}

		public SideBySideSetCompositionValueTypeArg(string compositionValueTypeName, List<FormulaProjectIngredientPrice> changedPrices)
		{
			CompositionValueTypeName = compositionValueTypeName;
			ChangedPrices = changedPrices;
		}

		/// <summary>
		/// A plain string, and nothing in this class checks that it names an existing type.
		/// </summary>
		public string CompositionValueTypeName { get; set; }

		public List<FormulaProjectIngredientPrice> ChangedPrices { get; set; }
	}
}
