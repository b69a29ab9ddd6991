/*
 * Login server for the legacy cloud environment. Its URL comes from the LoginUrl app setting, and
 * its Velopack configuration is read from the app settings file once, at construction. Compared
 * with CloudLoginServer, it also lists the cloud tenants. Its Logon first stores the chosen
 * tenant's server URL in the shared client context and only then calls the login API.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Authentication;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Session;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Startup.Authentication;

public class CloudLoginServerLegacy : ILoginServerLegacy
{
    private readonly ILoginApiClient _loginApiClient;
    private readonly INorrorelClientContext _clientContext;
    private readonly IConfiguration _configuration;

    public CloudLoginServerLegacy(ILoginApiClient loginApiClient, INorrorelClientContext clientContext, IConfiguration configuration)
    {
        _loginApiClient = loginApiClient;
        _clientContext = clientContext;
        _configuration = configuration;
        Url = ConfigurationAppSettings.Get("LoginUrl");
        VelopackConfiguration = VelopackConfiguration.ReadFromAppSettingsFile();
    }

    public string Url { get; }
    public VelopackConfiguration VelopackConfiguration { get; }

    public async Task<IAuthenticationClient> CreateAuthenticationClient()
    {
        return await NorrorelAzureB2CClient.CreateInstance(_loginApiClient, _configuration);
    }

    public async Task<GetTenantsResult?> GetTenants()
    {
        // The API result is converted to a string and then deserialized as JSON into
        // GetTenantsResult, which may give null.
        return (await _loginApiClient.GetCloudTenants()).ToString().FromJson<GetTenantsResult>();
    }

    public async Task<NorrorelSession> Logon(TenantServerSettings tenantServerSettings, string subscriptionPlanName)
    {
        // This assignment changes shared client context state before the logon call, and the
        // change lasts beyond this method.
        _clientContext.LoginServerUrl = tenantServerSettings.ServerUrl;
        return await _loginApiClient.Logon(new LoginContext(tenantServerSettings.TenantDescription, tenantServerSettings.TenantGuid, subscriptionPlanName, Environment.UserName));
    }

    public async Task Logoff()
    {
        await _loginApiClient.Logoff();
    }
}
