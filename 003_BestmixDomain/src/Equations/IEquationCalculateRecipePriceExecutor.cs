namespace Bestmix.Domain.Equations
{
	/// <summary>
	/// Calculates the RecipePrice
	///
	/// Title        : Calculate RecipePrice
	/// Suffix       : .CalculateRecipePrice
	/// ConnectionOn :
	/// Expects      : Recipe.PricelistId
	/// Overwrites   :
	/// Leads to     : Recipe
	/// Description  : Includes outgoing price overlay.
	///
	/// Context?     : No
	/// Variables    :
	/// </summary>
	public interface IEquationCalculateRecipePriceExecutor
	{
		/// <summary>
		/// Returns null when no recipe price results; only the outgoing price overlay is included.
		/// </summary>
		double? CalculateRecipePrice(int ingredientPricelistId);
	}
}
