/*
 * Byte lock modes; the default value 0 is Uninitialized.
 */
namespace Bestmix.Domain.Enums;

public enum MultiblendLockMode : byte
{
	Uninitialized,
	RecipeAndDimension,
	DimensionOnly,
	NoLocks
}
