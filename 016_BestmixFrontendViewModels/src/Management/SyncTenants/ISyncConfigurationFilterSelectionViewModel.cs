/*
 * Sync configuration filter selection with change tracking, a boolean save-preparation step and a
 * close hook.
 */
namespace Bestmix.Frontend.ViewModels.Management.SyncTenants;

public interface ISyncConfigurationFilterSelectionViewModel
{
    bool HasChanges { get; }
    void ResetChanges();
    bool SetupFiltersForSave();

    void OnViewClosed();
}
