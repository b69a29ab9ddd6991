namespace Bestmix.Domain.Equations
{
	/// <summary>
	/// Title        : Opteinics NutritionFootprintPlanetAPI - Only feedonly LCIA
	/// Suffix       : .LCIAPlanetAPIfeedonlyLCIA
	/// ConnectionOn : SupplyChainMeasurement
	/// Context?     : LCIA
	/// </summary>
	public interface IEquationCalveTixLCIAfeedonlyExecutor
	{
		/// <summary>
		/// Runs in the LCIA context on a supply chain measurement and reports success as a boolean.
		/// </summary>
		bool ExecuteOpteinicsLCIAfeedonly();
	}
}
