/*
 * A single get-only boolean, HasValue, with no setter.
 */
namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasValue
    {
        bool HasValue { get; }
    }
}
