/*
 * Adds a read-only nullable ListFolder to the framework's folder id contract.
 */
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasFolder: Norrorel.Framework.DomainObjectInterfaces.IHasFolderId
{
    ListFolder? Folder { get; }
}
