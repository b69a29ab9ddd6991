/*
 * Settable inputs for a swing reference calculation: a recipe, an optional reference recipe,
 * product source flags, an optional product master id, a type name and an optional period.
 */
using Norrorel.Framework.Core;
using System;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class SwingCalculateReferencesArg : CustomFunctionArgument
	{
		public int RecipeId { get; set; }

		public int? ReferenceRecipeId { get; set; }

		public bool UseProductFromReferenceRecipe { get; set; }
		
		public bool FetchActiveProductProductMasterIdFromDb { get; set; }
		
		public int? ActiveProductProductMasterId { get; set; }

		public string SwingBasedOnTypeName { get; set; }

		/// <summary>
		/// Null means no bound was given for that end of the period.
		/// </summary>
		public DateTime? PeriodStart { get; set; }

		public DateTime? PeriodEnd { get; set; }
	}
}
