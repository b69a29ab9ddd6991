/*
 * Adds bulk import to the base client through an import proxy whose request variables target the
 * current application for the client's domain instead of the login target. Import times the whole
 * proxy call, labelled with the entity type name and the list count.
 */
using Norrorel.Framework.ApiClient.Proxies;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.ApiClient.ProxyInterfaces;

namespace Norrorel.Framework.ApiClient.ApiClients;

public abstract class NorrorelImportApiClient : NorrorelApiClientBase
{
    INorrorelApiImportProxy ImportServiceProxy { get; }

    protected NorrorelImportApiClient(INorrorelClientContext norrorelClientContext,
        NorrorelApiSessionExpirationData sessionExpirationData, EnvironmentTarget environmentTargetOverride = null)
        : base(norrorelClientContext, environmentTargetOverride)
    {
        // NorrorelRestApiClient passes this same session expiration data instance to its entity
        // proxy as well.
        ImportServiceProxy = new NorrorelApiImportProxy(CreateImportRequestVars, sessionExpirationData);
    }

    NorrorelApiRequestVars CreateImportRequestVars()
    {
        var environmentTarget = EnvironmentTargetOverride ?? EnvironmentTargets.ForCurrentApplication(Domain, NorrorelClientContext);
        return new NorrorelApiRequestVars(Domain, NorrorelClientContext, environmentTarget);
    }

    public async Task Import<T>(IList<T> domainobjects, IProgressNotificationHandler handler = null) where T : class, IDomainObject
    {
        // domainobjects.Count is read to build the timer label, so a null list throws here before
        // the proxy is called.
        using (new StopWatchTimer($"ImportApiClient: Import(list) {typeof(T).Name}:{domainobjects.Count} entities.", NorrorelTrackCategory.ApiClient))
        {
            await ImportServiceProxy.Import(domainobjects, handler);
        }
    }
}
