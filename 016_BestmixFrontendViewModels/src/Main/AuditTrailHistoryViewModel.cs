/*
 * Holds the list of audit trail history entries and passes the chosen one to the parent view
 * model's detail screen. SetHistoryScreen replaces the list, selects the first entry and shows it,
 * or clears the detail screen when there are no entries. OnHistorySelectionChanged is a handler
 * for a WPF list selection event and forwards later picks to the same detail screen.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Frontend.ViewModels.Dtos.AuditTrail;
using Bestmix.Frontend.ViewModels.Interfaces;

namespace Bestmix.Frontend.ViewModels.Main;

public class AuditTrailHistoryViewModel : ViewModelBase
{
    private List<AuditTrailHistoryEntry> _historyEntries;
    private int? _historySelectedIndex;
    private readonly IAuditTrailViewModel _parentViewModel;
    
    public AuditTrailHistoryViewModel(IAuditTrailViewModel parentViewModel, INorrorelApiClient apiClient)
    {
        _parentViewModel = parentViewModel;
    }

    public List<AuditTrailHistoryEntry> HistoryEntries
    {
        get => _historyEntries;
        private set
        {
            if (_historyEntries == value) return;
            _historyEntries = value;
            NotifyOfPropertyChange();
        }
    }
    
    
    public int? HistorySelectedIndex
    {
        get => _historySelectedIndex;
        set
        {
            if (_historySelectedIndex == value) return;
            _historySelectedIndex = value;
            NotifyOfPropertyChange();
        }
    }
    
    /// <summary>
    /// The entries are copied into a list before use. When the list is empty, the detail is cleared
    /// with null so it does not keep showing a previous entry.
    /// </summary>
    public void SetHistoryScreen(IEnumerable<AuditTrailHistoryEntry> entries)
    {
        HistoryEntries = entries.ToList();

        if (HistoryEntries.Any())
        {
            HistorySelectedIndex = 0;
            _parentViewModel.SetDetailScreen(HistoryEntries[0]);
        }
        else
        {
            _parentViewModel.SetDetailScreen(null);
        }
    }
    
    public void OnHistorySelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only the first newly selected item is forwarded. A change that only deselects rows adds
        // no items and leaves the detail screen as it is.
        if (e.AddedItems.Count > 0 && e.AddedItems[0] is AuditTrailHistoryEntry detailEntry)
        {
            _parentViewModel.SetDetailScreen(detailEntry);
        }
    }
}
