/*
 * Holds one filter row: the table chosen in the UI, the last table OnTableChanged accepted, a tick
 * for deleting the row, and that table's query editor. ConfirmedTable lets a cancelled table
 * change restore the previous choice.
 */
using System.ComponentModel;
using Bestmix.Frontend.ViewModels.Management.SyncTenants;
using PropertyChanged;

namespace Bestmix.Frontend.ViewModels.Management.SyncTenants;

public class SyncConfigurationFilterTableViewModel : INotifyPropertyChanged
{
    public SyncConfigurationFilterTableViewModel(string selectedTableGroup,
        SyncConfigurationFilterQueryDefinitionViewModel filterQueryDefinitionViewModel)
    {
        SelectedTable = selectedTableGroup;
        ConfirmedTable = selectedTableGroup;
        FilterQueryDefinitionViewModel = filterQueryDefinitionViewModel;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public bool IsSelected { get; set; }

    public string SelectedTable { get; set; }

    public string ConfirmedTable { get; set; }

    public List<string> AvailableTables { get; set; } = new();

    public SyncConfigurationFilterQueryDefinitionViewModel FilterQueryDefinitionViewModel { get; }
}
