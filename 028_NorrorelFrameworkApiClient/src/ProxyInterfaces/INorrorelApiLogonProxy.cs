/*
 * Contract for the calls around signing in: subscriber login profile, OIDC frontend configuration,
 * login with an untyped context returning a session, and tenant lists.
 */
using Norrorel.Framework.Helpers.Oidc.FrontendConfiguration;
using Norrorel.Framework.Session;

namespace Norrorel.Framework.ApiClient.ProxyInterfaces;

public interface INorrorelApiLogonProxy
{
    Task<string> GetSubscriberLoginProfileById(Guid relaySubscriberId);

    Task<OidcFrontendConfiguration> GetOidcFrontendConfiguration();

    Task<NorrorelSession> Login(object loginContext);

    Task<object> GetTenants();

    Task<object> GetOnPremiseTenants();
}
