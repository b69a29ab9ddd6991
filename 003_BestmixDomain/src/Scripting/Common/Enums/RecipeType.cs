/*
 * Percentual recipe is 1 and absolute recipe is 2, the reverse order of RationType.
 */
namespace Bestmix.Domain.Scripting.Common.Enums
{
	public enum RecipeType
	{
		PercentualRecipe = 1,
		AbsoluteRecipe = 2
	}
}
