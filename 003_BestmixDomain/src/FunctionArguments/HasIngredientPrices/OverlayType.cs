/*
 * Two overlay kinds, Site (0) and Customer (1); Site is the default value.
 */
namespace Bestmix.Domain.FunctionArguments.HasIngredientPrices
{
	public enum OverlayType
	{
		Site,

		Customer
	}
}
