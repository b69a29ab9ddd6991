/*
 * Contract for a domain object that holds a settable, non-nullable collection of library values.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Blobs;

#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasLibraryValues : IDomainObject
    {
        LibraryValueCollection LibraryValues { get; set; }
    }
}
