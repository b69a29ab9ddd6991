namespace Bestmix.Domain.Equations
{
	/// <summary>
	/// Calculates the ProductPriceComplete
	///
	/// Title        : Calculate ProductPriceComplete
	/// Suffix       : .CalculateProductPriceComplete
	/// ConnectionOn :
	/// Expects      : Ingredient.PricelistId
	/// Overwrites   :
	/// Leads to     : Productprice
	/// Description  : Includes Overlay, Margins and AddedCost
	///
	/// Context?     : No
	/// Variables    :
	/// </summary>
	public interface IEquationCalculateProductPriceCompleteExecutor
	{
		/// <summary>
		/// Returns null when no price can be produced; the argument is an ingredient pricelist id.
		/// </summary>
		double? CalculateProductPriceComplete(int ingredientPricelistId);
	}
}
