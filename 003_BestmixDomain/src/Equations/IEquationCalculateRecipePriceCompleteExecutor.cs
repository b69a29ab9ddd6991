namespace Bestmix.Domain.Equations
{
	/// <summary>
	/// Calculates the RecipePrice
	///
	/// Title        : Calculate RecipePriceComplete
	/// Suffix       : .CalculateRecipePriceComplete
	/// ConnectionOn :
	/// Expects      : Recipe.PricelistId
	/// Overwrites   :
	/// Leads to     : Recipe
	/// Description  : Includes Overlay, Margins and AddedCost
	///
	/// Context?     : No
	/// Variables    :
	/// </summary>
	public interface IEquationCalculateRecipePriceCompleteExecutor
	{
		/// <summary>
		/// The argument is named as an ingredient pricelist id while the header expects the recipe
		/// pricelist id; null means no price.
		/// </summary>
		double? CalculateRecipePriceComplete(int ingredientPricelistId);
	}
}
