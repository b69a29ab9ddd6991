/*
 * Recipe claim states share values 1, 3 and 4 with IngredientEquation.ClaimStatus but have no
 * value 2.
 */
namespace Bestmix.Domain.Scripting.RecipeEquation
{
	public enum ClaimStatus
	{
		Yes = 1,
		No = 3,
		Unknown = 4,
	}
}
