/*
 * Provides logon, logoff, tenant and OIDC configuration calls by forwarding each to a logon or
 * logoff proxy inside a StopWatchTimer tracked under the ApiClient category, returning the proxy's
 * result unchanged. Both proxies get the CreateLoginRequestVars delegate, which builds request
 * variables from the derived class's Domain, the client context and an environment target. A
 * target given at construction replaces the login target that would otherwise be resolved from the
 * context.
 */
using Norrorel.Framework.ApiClient.Proxies;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Session;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.ApiClient.ProxyInterfaces;

namespace Norrorel.Framework.ApiClient.ApiClients;

public abstract class NorrorelApiClientBase
{
    protected NorrorelApiClientBase(INorrorelClientContext norrorelClientContext, EnvironmentTarget environmentTargetOverride = null)
    {
        NorrorelClientContext = norrorelClientContext;
        EnvironmentTargetOverride = environmentTargetOverride;
        // The proxies are given the method group rather than built request variables, so this base
        // constructor does not itself read Domain, which is abstract and supplied by the derived
        // class.
        LogonServiceProxy = new NorrorelApiLogonProxy(CreateLoginRequestVars);
        LogoffServiceProxy = new NorrorelApiLogoffProxy(CreateLoginRequestVars);
    }

    protected readonly INorrorelClientContext NorrorelClientContext;

    protected EnvironmentTarget EnvironmentTargetOverride { get; }
    /// <summary>
    /// Supplied by each derived client and read by every request-vars factory in this hierarchy,
    /// including the login one.
    /// </summary>
    protected abstract NorrorelDomain Domain { get; }
    INorrorelApiLogonProxy LogonServiceProxy { get; }
    INorrorelApiLogoffProxy LogoffServiceProxy { get; }

    NorrorelApiRequestVars CreateLoginRequestVars()
    {
        // Without an override, the login target is resolved from the client context each time this
        // runs. An override replaces it here and also in the derived classes' factories.
        var environmentTarget = EnvironmentTargetOverride ?? EnvironmentTargets.ForLogin(NorrorelClientContext);
        return new NorrorelApiRequestVars(Domain, NorrorelClientContext, environmentTarget);
    }

    /// <summary>
    /// This sets a static flag on NorrorelApiProxyBase, so changing it on one client changes
    /// compression for every proxy in the process.
    /// </summary>
    public bool CompressRequest { get => NorrorelApiProxyBase.CompressRequest; set => NorrorelApiProxyBase.CompressRequest = value; }

    public virtual async Task<NorrorelSession> Logon(object loginContext)
    {
        // The using block encloses the await, so the timer is disposed only after the proxy call
        // completes and the span covers the full round trip.
        using (new StopWatchTimer("LoginApiCLient: Logon", NorrorelTrackCategory.ApiClient))
        {
            var session = await LogonServiceProxy.Login(loginContext);
            return session;
        }
    }

    public virtual async Task<string> GetSubscriberLoginProfileById(Guid subscriberId)
    {
        using (new StopWatchTimer("LoginApiCLient: GetSubscriberLoginProfileById", NorrorelTrackCategory.ApiClient))
        {
            return await LogonServiceProxy.GetSubscriberLoginProfileById(subscriberId);
        }
    }

    public async Task<Helpers.Oidc.FrontendConfiguration.OidcFrontendConfiguration> GetOidcFrontendConfiguration()
    {
        using (new StopWatchTimer("LoginApiCLient: GetOidcFrontendConfiguration", NorrorelTrackCategory.ApiClient))
        {
            return await LogonServiceProxy.GetOidcFrontendConfiguration();
        }
    }

    /// <summary>Get Tenants for Cloud Instance (from logon service)</summary>
    public virtual async Task<object> GetCloudTenants()
    {
        using (new StopWatchTimer("LoginApiCLient: GetTenants", NorrorelTrackCategory.ApiClient))
        {
            var tenants = await LogonServiceProxy.GetTenants();
            return tenants;
        }
    }

    /// <summary>Get Tenants for On Premise Instance</summary>
    public virtual async Task<object> GetOnPremiseTenants()
    {
        using (new StopWatchTimer("LoginApiClient: GetOnPremiseTenants", NorrorelTrackCategory.ApiClient))
        {
            var tenants = await LogonServiceProxy.GetOnPremiseTenants();
            return tenants;
        }
    }

    /// <summary>
    /// Logoff has its own proxy but builds requests through the same login factory as Logon.
    /// </summary>
    public virtual async Task Logoff()
    {
        using (new StopWatchTimer("LoginApiCLient: Logoff ", NorrorelTrackCategory.ApiClient))
        {
            await LogoffServiceProxy.Logoff();
        }
    }
}
