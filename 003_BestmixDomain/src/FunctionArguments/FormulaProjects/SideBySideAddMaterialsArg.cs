/*
 * Carries material ids, target formula ids, a material type name and changed prices for adding
 * materials. The empty constructor leaves all four null for the setters to fill.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.FunctionArguments.FormulaProjects
{
	public class SideBySideAddMaterialsArg : CustomFunctionArgument
	{
		public SideBySideAddMaterialsArg()
		{
			
		}

		/// <summary>
		/// Keeps references to the passed lists rather than copies, so later changes a caller makes
		/// to them show up here.
		/// </summary>
		public SideBySideAddMaterialsArg(List<int> materialIds, List<int> formulaIds, string materialTypeName, List<FormulaProjectIngredientPrice> changedPrices)
		{
			MaterialIds = materialIds;
			FormulaIds = formulaIds;
			MaterialTypeName = materialTypeName;
			ChangedPrices = changedPrices;
		}

		public List<int> MaterialIds { get; set; }

		public List<int> FormulaIds { get; set; }

		public string MaterialTypeName { get; set; }

		public List<FormulaProjectIngredientPrice> ChangedPrices { get; set; }
	}
}
