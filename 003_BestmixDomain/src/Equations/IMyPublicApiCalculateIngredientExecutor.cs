namespace Bestmix.Domain.Equations
{
	/// <summary>
	/// Title        : MyPublicAPI - CalculateIngredient
	/// Suffix       : .MyPublicAPICalculateIngredient
	/// ConnectionOn : Site
	/// Context?     : YES
	/// </summary>
	public interface IMyPublicApiCalculateIngredientExecutor
	{
		/// <summary>
		/// Runs with a context on a site; the method string picks the operation.
		/// </summary>
		bool ExecuteMyPublicApiCalculateIngredient(string method);
	}
}
