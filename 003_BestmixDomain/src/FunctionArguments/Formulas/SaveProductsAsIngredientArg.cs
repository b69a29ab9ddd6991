/*
 * Bundles the analysis and price arguments for saving products as an ingredient, with optional
 * product and working copy ids, a save-price flag and a reason for the change.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.FunctionArguments.Ingredients;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class SaveProductsAsIngredientArg : CustomFunctionArgument
	{
		public SaveProductsAsIngredientArg(SaveAsIngredientAnalysisArg saveAsIngredientAnalysisArg, SaveAsIngredientPriceArg saveAsIngredientPriceArg, int? productId, int? ingredientWorkingCopyId, bool savePrice, string reasonForChange)
		{
			SaveAsIngredientAnalysisArg = saveAsIngredientAnalysisArg;
			SaveAsIngredientPriceArg = saveAsIngredientPriceArg;
			ProductId = productId;
			IngredientWorkingCopyId = ingredientWorkingCopyId;
			SavePrice = savePrice;
			ReasonForChange = reasonForChange;
		}

		/// <summary>
		/// Both ids are nullable and get-only, and the constructor does not require either one to
		/// be set.
		/// </summary>
		public int? ProductId { get; }

		public int? IngredientWorkingCopyId { get; }

		/// <summary>
		/// This flag is stored independently of whether a price argument was passed.
		/// </summary>
		public bool SavePrice { get; set; }

		public string ReasonForChange { get; set; }

		public SaveAsIngredientAnalysisArg SaveAsIngredientAnalysisArg { get; set; }

		public SaveAsIngredientPriceArg SaveAsIngredientPriceArg { get; set; }
    }
}
