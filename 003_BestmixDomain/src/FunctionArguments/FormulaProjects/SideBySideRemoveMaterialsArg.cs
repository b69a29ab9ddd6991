/*
 * Carries typed material ids, a list of nullable per-entry flags, formula ids, a nullable
 * concentrate flag and changed prices for removing materials. Neither constructor checks any of
 * its inputs.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.FunctionArguments.FormulaProjects
{
	public class SideBySideRemoveMaterialsArg : CustomFunctionArgument
	{
		public SideBySideRemoveMaterialsArg()
		{
			
		}

		public SideBySideRemoveMaterialsArg(List<NorrorelTypedId> materialTypedIds, List<bool?> automaticRunEquations, List<int> formulaIds, bool? isConcentrate, List<FormulaProjectIngredientPrice> changedPrices)
		{
			MaterialTypedIds = materialTypedIds;
			AutomaticRunEquations = automaticRunEquations;
			FormulaIds = formulaIds;
			IsConcentrate = isConcentrate;
			ChangedPrices = changedPrices;
		}

		public List<NorrorelTypedId> MaterialTypedIds { get; set; }

		/// <summary>
		/// Each entry can be true, false or unset, and nothing in this class ties the list's length
		/// to MaterialTypedIds.
		/// </summary>
		public List<bool?> AutomaticRunEquations { get; set; }

		public List<int> FormulaIds { get; set; }

		/// <summary>
		/// Null means the caller gave neither true nor false.
		/// </summary>
		public bool? IsConcentrate { get; set; }

		public List<FormulaProjectIngredientPrice> ChangedPrices { get; set; }
	}
}
