/*
 * Marks an entity that can be flagged as archived through a settable boolean.
 */
namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IArchive
{
    bool IsArchived { get; set; }
}
