/*
 * Lists save modes with values 1, 2 and 4; the bulk Save overloads take it as an argument.
 */
namespace Norrorel.Framework.Backend.Repositories;

public enum EntityFieldSaveMode
{
	Default=1,
	SpecifiedFields=2,
	OnlyAlwaysAvailableFields=4
}
