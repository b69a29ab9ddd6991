/*
 * Holds the allowed folders, set asynchronously depending on a copy-to-existing flag.
 */
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Interfaces;

public interface IHasEntityWithPermissionVersion
{
    List<ListFolder> AllowedFolders { get; set; }

    Task SetAllowedFolders(bool isCopyToExisting);
}
