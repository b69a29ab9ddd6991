/*
 * Lot kinds are ingredient lot (1) and product lot (2).
 */
namespace Bestmix.Domain.Scripting.Common.Enums
{
	public enum LotType
	{
		IngredientLot = 1,
		ProductLot = 2,
	}
}
