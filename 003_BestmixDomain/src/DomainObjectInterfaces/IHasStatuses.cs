/*
 * One settable StatusSelectionValueCollection, which can only be replaced as a whole through its
 * setter.
 */
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasStatuses
    {
        StatusSelectionValueCollection Statuses { get; set; }
    }
}
