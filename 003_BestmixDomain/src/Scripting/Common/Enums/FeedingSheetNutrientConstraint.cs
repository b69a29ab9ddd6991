/*
 * Target priorities 1 to 4 carry their priority number as their value; MinimumMaximum is 5.
 */
namespace Bestmix.Domain.Scripting.Common.Enums
{
	public enum FeedingSheetNutrientConstraint
	{
		TargetPriority1 = 1,
		TargetPriority2 = 2,
		TargetPriority3 = 3,
		TargetPriority4 = 4,
		MinimumMaximum  = 5,
	}
}
