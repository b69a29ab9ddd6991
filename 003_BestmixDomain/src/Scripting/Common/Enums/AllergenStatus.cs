/*
 * Four allergen states with explicit values 1 to 4; no member equals 0.
 */
namespace Bestmix.Domain.Scripting.Common.Enums
{
	public enum AllergenStatus
	{
		Present = 1,
		CrossContamination = 2,
		Absent = 3,
		Unknown = 4,
	}
}
