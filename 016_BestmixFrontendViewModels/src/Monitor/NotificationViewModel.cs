/*
 * Notifications tab over the same MonitorLogger as the events tab. Selecting an entry builds a
 * detail view model from the event's runtime type, just as the events tab does.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Tracking.Monitor;
using Norrorel.Framework.Tracking.Monitor.Events;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Monitor;

[NorrorelNoFeatureRequired]
public class NotificationViewModel : Screen, ITelemetryViewModel
{
    private readonly MonitorLogger _monitorLogger;
    private MonitorEvent? selectedNotification;
    private Screen? informationViewModel;

    public string Header => "Notifications";
    /// <summary>
    /// Shows the logger's full Events collection without filtering, so it lists the same entries as
    /// EventViewModel.
    /// </summary>
    public IReadOnlyCollection<MonitorEvent> Notifications => _monitorLogger.Events;
    public MonitorEvent? SelectedEvent
    {
        get => selectedNotification;
        set
        {
            if (Equals(selectedNotification, value))
            {
                return;
            }

            selectedNotification = value;
            NotifyOfPropertyChange(() => SelectedEvent);

            // Swapped on every selection change, and cleared when the selection is null.
            InformationViewModel = CreateInformationViewModel(selectedNotification);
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

    public NotificationViewModel(MonitorLogger monitorLogger) => _monitorLogger = monitorLogger;

    private Screen? CreateInformationViewModel(MonitorEvent? selectedNotification)
    {
        if (selectedNotification is null)
        {
            return null;
        }

        if (selectedNotification is MonitorWebRequestEvent monitorWebRequestEvent)
        {
            return new WebRequestInformationViewModel(monitorWebRequestEvent);
        }

        if (selectedNotification is MonitorUserInterfaceEvent monitorUserInterfaceEvent)
        {
            return new UserInterfaceInformationViewModel(monitorUserInterfaceEvent);
        }

        // Any event type other than web request or user interface makes the SelectedEvent setter
        // throw.
        throw new NotImplementedException("This type of event does not have a matching InformationViewModel yet.");
    }
}
