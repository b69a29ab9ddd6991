/*
 * Contract for a settable flag that says whether the product is active.
 */
namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasIsActiveProduct
{
    bool IsActiveProduct { get; set; }
}
