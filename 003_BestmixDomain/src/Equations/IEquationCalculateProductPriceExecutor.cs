namespace Bestmix.Domain.Equations
{
	/// <summary>
	/// Calculates the ProductPrice
	///
	/// Title        : Calculate ProductPrice
	/// Suffix       : .CalculateProductPrice
	/// ConnectionOn :
	/// Expects      : Ingredient.PricelistId
	/// Overwrites   :
	/// Leads to     : Productprice
	/// Description  : Includes outgoing price overlay.
	///
	/// Context?     : No
	/// Variables    :
	/// </summary>
	public interface IEquationCalculateProductPriceExecutor
	{
		/// <summary>
		/// Null means no price; unlike the complete variant, only the outgoing overlay applies.
		/// </summary>
		double? CalculateProductPrice(int ingredientPricelistId);
	}
}
