/*
 * SiteId is get-only here and OriginalSiteId is settable; this interface does not derive from
 * IHasSiteId.
 */
namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasSiteIdAndOriginalSiteId
    {
        int SiteId { get; }

        int OriginalSiteId { get; set; }
    }
}
