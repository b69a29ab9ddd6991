/*
 * Six material constraint kinds: absolute or amount, each plain, DM or Ref.
 */
namespace Bestmix.Domain.Scripting.Common.Enums
{
	public enum FeedingSheetMaterialConstraint
	{
		Absolute = 1,
		AbsoluteDM = 2,
		AbsoluteRef = 3,
		Amount = 4,
		AmountDM = 5,
		AmountRef = 6,
	}
}
