/*
 * Groups the asynchronous calls around sign-in: creating a session from an untyped login context,
 * logging off, and fetching login configuration and tenants, plus a flag for whether the login
 * server URL is set.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Helpers.Oidc.FrontendConfiguration;
using Norrorel.Framework.Session;

namespace Norrorel.Framework.ApiInterfaces;
public interface ILoginApiClient
{
    bool LoginServerUrlIsSet { get; }

    Task<NorrorelSession> Logon(object loginContext);

    Task<string> GetSubscriberLoginProfileById(System.Guid relaySubscriberId);


    Task<OidcFrontendConfiguration> GetOidcFrontendConfiguration();


    Task<object> GetCloudTenants();
    Task<object> GetOnPremiseTenants();

    Task Logoff();
}
