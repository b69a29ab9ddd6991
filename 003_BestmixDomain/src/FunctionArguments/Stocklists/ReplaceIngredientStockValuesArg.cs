/*
 * Same shape as the forecast replacement argument, but it targets ingredient ids at one site;
 * unlike the other properties, SiteId keeps a public setter.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Stocklists
{
	public class ReplaceIngredientStockValuesArg : CustomFunctionArgument
	{
		public ReplaceIngredientStockValuesArg(string selectedReplaceOptionName, double? numericDoubleInput, double? numericDoubleOldValue, List<int> ingredientIds, int siteId)
		{
			SelectedReplaceOptionName = selectedReplaceOptionName;
			NumericDoubleInput = numericDoubleInput;
			NumericDoubleOldValue = numericDoubleOldValue;
			IngredientIds = ingredientIds;
			SiteId = siteId;
		}

		public string SelectedReplaceOptionName { get; }

		/// <summary>
		/// Nullable, so a replacement can arrive without an input value, and this class does not
		/// decide what that means.
		/// </summary>
		public double? NumericDoubleInput { get; }

		public double? NumericDoubleOldValue { get; }

		public List<int> IngredientIds { get; }

		public int SiteId { get; set; }
	}
}
