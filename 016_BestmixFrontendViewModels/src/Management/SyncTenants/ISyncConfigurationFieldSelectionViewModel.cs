/*
 * Exposes an observable collection of field-selection rows for sync configuration, with a change
 * flag and a reset.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.SyncTenants;

namespace Bestmix.Frontend.ViewModels.Management.SyncTenants;

public interface ISyncConfigurationFieldSelectionViewModel
{
    bool HasChanges { get; }

    void ResetChanges();

    NorrorelObservableCollection<SyncConfigurationFieldSelectionRow> SyncConfigurationSelectionRows { get; }
}
