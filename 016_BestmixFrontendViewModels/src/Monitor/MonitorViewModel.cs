/*
 * Conductor with one active tab at a time: the events and notifications tabs share the injected
 * logger, while the cache tab takes none.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Tracking.Monitor;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Monitor;

[NorrorelNoFeatureRequired]
public class MonitorViewModel : Conductor<IScreen>.Collection.OneActive
{
    public MonitorViewModel(MonitorLogger monitorLogger)
    {
        Items.Add(new EventViewModel(monitorLogger));
        Items.Add(new NotificationViewModel(monitorLogger));
        Items.Add(new CacheViewModel());
    }
}
