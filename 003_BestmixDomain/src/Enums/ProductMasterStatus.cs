/*
 * Product master link states; ExistingLink is 0 and so is the default.
 */
namespace Bestmix.Domain.Enums;

public enum ProductMasterStatus
{
	ExistingLink,
	NewlyLinked,
	NewlyCreated
}
