/*
 * Pairs the settable SiteId from IHasSiteId with a get-only ListSite Site property.
 */
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasSite : IHasSiteId
    {
        ListSite Site { get; }
    }
}
