/*
 * Claim states 1 to 4, including NotApplicable at 2, which RecipeEquation.ClaimStatus lacks.
 */
namespace Bestmix.Domain.Scripting.IngredientEquation
{
	public enum ClaimStatus
	{
		Yes = 1,
		NotApplicable = 2,
		No = 3,
		Unknown = 4,
	}
}
