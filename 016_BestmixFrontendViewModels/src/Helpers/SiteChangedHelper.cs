/*
 * Resets the site selection of an entity when the working site changes to one the entity is not
 * available for. The constructor subscribes to working-dataset key events on the UI thread.
 * `HandleAsync` reacts only to the site key, and `Dispose` unsubscribes and drops both delegates.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Caliburn.Micro;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Helpers;

public class SiteChangedHelper : IHandle<NorrorelWorkingDatasetKey>, IDisposable
{
    private readonly IEventAggregator _eventAgregator;
    private Action? _resetSiteId;
    private Func<IHasSiteAvailabilityFlag?>? _getHasSiteAvailabilityEntity;

    public SiteChangedHelper(IEventAggregator eventAgregator, Action resetSiteId, Func<IHasSiteAvailabilityFlag?> getHasSiteAvailabilityEntity)
    {
        _eventAgregator = eventAgregator;
        _resetSiteId = resetSiteId;
        _getHasSiteAvailabilityEntity = getHasSiteAvailabilityEntity;
        _eventAgregator.SubscribeOnUIThread(this);
    }

    public Task HandleAsync(NorrorelWorkingDatasetKey key, CancellationToken cancellationToken)
    {
        // A disposed helper has a null getter, so events that still arrive are ignored.
        if (key == BestmixWorkingDatasetKey.SiteId && _getHasSiteAvailabilityEntity != null)
        {
            var entity = _getHasSiteAvailabilityEntity();
            // A null entity, or one that is available for the selected site, leaves the site
            // unchanged.
            if (entity is { IsAvailableForSelectedSite: false })
            {
                _resetSiteId?.Invoke();
            }
        }

        return Task.CompletedTask;
    }

    public void Dispose()
    {
        _eventAgregator.Unsubscribe(this);
        _resetSiteId = null;
        _getHasSiteAvailabilityEntity = null;
    }
}
