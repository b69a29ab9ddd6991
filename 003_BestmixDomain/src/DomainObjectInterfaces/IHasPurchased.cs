/*
 * Contract for a read-only nullable purchased amount and its Visual counterpart.
 */
namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasPurchased
{
    double? Purchased { get; }

    double? VisualPurchased { get; }
}
