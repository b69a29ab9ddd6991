namespace Bestmix.Domain.Enums;

/// <summary>
/// Constraints and EntireProject share the value 1; Forecast is 8 and Prices is 16.
/// </summary>
public enum FormulaProjectChanges
{
	None = 0,
	Constraints = 1,
	EntireProject = 1,
	Formulas = 2,
	GlobalConstraints = 4,
	Consumption = 32,
	Forecast = 8,
	Prices = 16,
	// Names the business layer uses for these members (aliases of the members above) and its further kinds.
	PricelistAndStockChanged = 17,
	IngredientPrices = Prices,
	MaterialPrice = Prices,
}
