/*
 * Names the recipes whose product master descriptions should be updated, with flags for forcing
 * the update and for post-processing.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class FormulaUpdateProductMasterDescriptionsArg : CustomFunctionArgument
	{
		/// <summary>
		/// Both flags default to false, and the recipe list is kept by reference.
		/// </summary>
		public FormulaUpdateProductMasterDescriptionsArg(List<Recipe> recipes, bool alwaysUpdate = false, bool isPostProcessing = false)
		{
			Recipes = recipes;
			AlwaysUpdate = alwaysUpdate;
			IsPostProcessing = isPostProcessing;
		}

		public List<Recipe> Recipes { get; private set; }
		public bool AlwaysUpdate { get; private set; }
		public bool IsPostProcessing { get; private set; }
	}
}
