/*
 * Read-only, non-nullable customer and site ids.
 */
namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasCustomerIdAndSiteId
{
    public int CustomerId { get; }
    public int SiteId { get; }
}
