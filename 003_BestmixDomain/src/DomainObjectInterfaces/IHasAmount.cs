/*
 * Exposes an optional, read-only amount that may be null.
 */
namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasAmount
{
    double? Amount { get; }
}
