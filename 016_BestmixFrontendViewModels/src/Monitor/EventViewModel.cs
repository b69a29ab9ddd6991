/*
 * Events tab of the monitor, showing the events held by a shared MonitorLogger. Selecting an event
 * sets SelectedEvent, which builds a detail view model that matches the event's runtime type. The
 * tab can export all events to CSV, copy them to the clipboard as an indented parent/child tree,
 * and clear all or the selected events. Events is the logger's own collection and clearing goes
 * through the logger, so any other view over that logger sees the same changes.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Text;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Tracking.Monitor;
using Norrorel.Framework.Tracking.Monitor.Events;
using Caliburn.Micro;
using CsvHelper;
using WF = System.Windows.Forms;

namespace Bestmix.Frontend.ViewModels.Monitor;

[NorrorelNoFeatureRequired]
public class EventViewModel : Screen, ITelemetryViewModel
{
    private readonly MonitorLogger _monitorLogger;
    private MonitorEvent? selectedEvent;
    private Screen? informationViewModel;
    /// <summary>
    /// The default token carries both the button text and its tooltip.
    /// </summary>
    public NorrorelTranslateToken ButtonOpenAzurePortal
    {
        get => field;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            NotifyOfPropertyChange(() => ButtonOpenAzurePortal);
        }
    } = NorrorelTranslateToken.FromTextAndToolTip("Open Azure Portal", "Open Azure Portal Transaction Search");

    public string Header => "Events";
    public IReadOnlyCollection<MonitorEvent> Events => _monitorLogger.Events;
    public ObservableCollection<MonitorEvent> SelectedEvents { get; } = [];
    public MonitorEvent? SelectedEvent
    {
        get => selectedEvent;
        set
        {
            if (Equals(selectedEvent, value))
            {
                return;
            }

            selectedEvent = value;
            NotifyOfPropertyChange(() => SelectedEvent);

            // Rebuilt on every change of selection, and a null selection clears the detail pane.
            InformationViewModel = CreateInformationViewModel(selectedEvent);
        }
    }

    public Screen? InformationViewModel
    {
        get => informationViewModel;
        private set
        {
            if (Equals(informationViewModel, value))
            {
                return;
            }

            informationViewModel = value;
            NotifyOfPropertyChange(() => InformationViewModel);
        }
    }

    public EventViewModel(MonitorLogger monitorLogger) => _monitorLogger = monitorLogger;

    private Screen? CreateInformationViewModel(MonitorEvent? selectedEvent)
    {
        if (selectedEvent is null)
        {
            return null;
        }

        if (selectedEvent is MonitorWebRequestEvent monitorWebRequestEvent)
        {
            return new WebRequestInformationViewModel(monitorWebRequestEvent);
        }

        if (selectedEvent is MonitorUserInterfaceEvent monitorUserInterfaceEvent)
        {
            return new UserInterfaceInformationViewModel(monitorUserInterfaceEvent);
        }

        // Any event type other than the two handled above makes the SelectedEvent setter throw.
        throw new NotImplementedException("This type of event does not have a matching InformationViewModel yet.");
    }

    public void ExportAsCSV()
    {
        WF.SaveFileDialog saveFileDialog = new()
        {
            Filter = "CSV (Comma delimited)|*.csv",
            Title = "Save a CSV file",
            FileName = "BestmixMonitorEvents.csv",
        };

        var dialogResult = saveFileDialog.ShowDialog();

        // Writes only when the dialog returns OK with a non-empty path. Values are formatted using
        // the current culture.
        if (dialogResult == WF.DialogResult.OK && saveFileDialog.FileName is not "")
        {
            using StreamWriter sw = new(saveFileDialog.FileName);
            using CsvWriter wr = new(sw, CultureInfo.CurrentCulture);

            // Exports every event held by the logger, not just the selected ones.
            wr.WriteRecords(_monitorLogger.Events);
        }
    }

    /// <summary>
    /// Depth-first: each event's line is followed at once by its children, recursively. Level 0 has
    /// no prefix, level 1 gets "[ ", and level 3 gets four spaces and then "[ ".
    /// </summary>
    private void BuildCopyToClipboard(
        StringBuilder sb,
        Dictionary<string, List<MonitorEvent>> eventsByParentId,
        List<MonitorEvent> events, int level = 0)
    {
        var indentation = level > 0 ? new string(' ', 2 * (level - 1)) + "[ " : string.Empty;
        foreach (var monitorEvent in events)
        {
            // Columns are tab-separated. The timestamp uses a colon before the milliseconds, e.g.
            // 14:05:09:123.
            sb.AppendLine($"{monitorEvent.Timestamp.ToString("HH:mm:ss:fff")}\t{monitorEvent.Duration}\t{indentation}{monitorEvent.Name}");

            if (eventsByParentId.TryGetValue(monitorEvent.Id, out var childEvents))
            {
                BuildCopyToClipboard(sb, eventsByParentId, childEvents, level + 1);
            }
        }
    }

    /// <summary>
    /// Roots are events with no ParentId or with a ParentId equal to their own Id. All other events
    /// are grouped by ParentId, each group sorted by timestamp. A child whose ParentId matches no
    /// event's Id is never reached, so it is left out of the copied text.
    /// </summary>
    public void CopyToClipboard()
    {
        var rootEvents = Events
            .Where(x => x.Id == x.ParentId || string.IsNullOrEmpty(x.ParentId))
            .OrderBy(e => e.Timestamp)
            .ToList();

        var childEventsByParent = Events
            .Where(x => x.Id != x.ParentId && !string.IsNullOrEmpty(x.ParentId))
            .GroupBy(x => x.ParentId!)
            .ToDictionary(
                g => g.Key,
                g => g.OrderBy(e => e.Timestamp).ToList());

        var sb = new StringBuilder();
        sb.AppendLine("Timestamp\tDuration\tName");

        BuildCopyToClipboard(sb, childEventsByParent, rootEvents);

        WF.Clipboard.SetText(sb.ToString());
    }

    public void ClearEvents() => _monitorLogger.ClearEvents();

    /// <summary>
    /// Copies the selection into a new list before handing it to the logger.
    /// </summary>
    public void ClearSelectedEvents() => _monitorLogger.ClearEvents(SelectedEvents.ToList());
    /// <summary>
    /// Starts the fixed portal address through NorrorelProcess.
    /// </summary>
    public void OpenAzurePortalTransactionSearch() => NorrorelProcess.Start("https://portal.azure.com/#@tenant.example/resource/subscriptions/00000000-0000-0000-0000-000000000000/resourceGroups/dev-eu/providers/microsoft.insights/components/example-insights-component/searchV1");
}
