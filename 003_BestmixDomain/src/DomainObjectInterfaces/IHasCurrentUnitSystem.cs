/*
 * A settable current unit system id with its read-only unit system.
 */
namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasCurrentUnitSystem
{
    int CurrentUnitSystemId { get; set; }
    IUnitSystem CurrentUnitSystem { get; }
}
