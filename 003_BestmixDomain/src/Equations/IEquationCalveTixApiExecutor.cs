namespace Bestmix.Domain.Equations
{
	/// <summary>
	/// Title        : Opteinics NutritionFootprintPlanetAPI - Only floatsetup ingredient
	/// Suffix       : .LCIAPlanetAPIfloatsetupingredient
	/// ConnectionOn : Ingredient
	/// Context?     : Floatsetup
	/// </summary>
	public interface IEquationCalveTixApiExecutor
	{
		/// <summary>
		/// The method string is passed through as given; the result reports success.
		/// </summary>
		bool ExecuteOpteinicsAPI(string method);
	}
}
