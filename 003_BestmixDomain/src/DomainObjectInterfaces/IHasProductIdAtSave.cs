/*
 * Contract for a settable nullable product id recorded at save.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasProductIdAtSave
    {
        int? ProductIdAtSave { get; set; }
    }
}
