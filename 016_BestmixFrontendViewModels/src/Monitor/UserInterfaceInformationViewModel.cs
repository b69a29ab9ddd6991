/*
 * Detail pane for a single user-interface event. The constructor sets the event, and the private
 * setter means nothing outside this class can replace it later.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Tracking.Monitor.Events;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Monitor;

[NorrorelNoFeatureRequired]
public class UserInterfaceInformationViewModel : Screen
{
    public MonitorUserInterfaceEvent? MonitorEvent
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            NotifyOfPropertyChange(() => MonitorEvent);
        }
    }


    public UserInterfaceInformationViewModel(MonitorUserInterfaceEvent monitorEvent) => MonitorEvent = monitorEvent;
}
