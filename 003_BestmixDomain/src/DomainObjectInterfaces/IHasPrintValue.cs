/*
 * Contract for a read-only flag that says whether to print the value.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasPrintValue
    {
        bool PrintValue { get; }
    }
}
