/*
 * Detail pane for a single web-request event. The constructor sets the event, and the private
 * setter means nothing outside this class can replace it later.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Tracking.Monitor.Events;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Monitor;

[NorrorelNoFeatureRequired]
public class WebRequestInformationViewModel : Screen
{
    public MonitorWebRequestEvent? MonitorEvent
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

    public WebRequestInformationViewModel(MonitorWebRequestEvent monitorEvent) => MonitorEvent = monitorEvent;
}
