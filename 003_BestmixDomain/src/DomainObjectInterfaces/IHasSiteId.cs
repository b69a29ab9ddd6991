/*
 * A single settable int SiteId, which as a value type can never hold null.
 */
namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasSiteId
    {
        int SiteId { get; set; }
    }
}
