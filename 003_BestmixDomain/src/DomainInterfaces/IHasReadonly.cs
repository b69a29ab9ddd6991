/*
 * Lets callers ask whether an object is read-only; there is no setter.
 */
namespace Bestmix.Domain.DomainInterfaces;

public interface IHasReadonly
{
    bool IsReadOnly { get; }
}
