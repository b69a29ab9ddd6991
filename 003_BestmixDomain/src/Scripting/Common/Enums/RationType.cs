/*
 * Absolute ration is 1 and percentual ration is 2, the reverse order of RecipeType.
 */
namespace Bestmix.Domain.Scripting.Common.Enums
{
	public enum RationType
	{
		AbsoluteRation = 1,
		PercentualRation = 2
	}
}
