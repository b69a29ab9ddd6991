/*
 * Login server for the cloud backend. It takes its URL from the JaldatiaEnvironmentUrl app
 * setting, creates a new Azure B2C authentication client on each request, and forwards logon and
 * logoff to the login API. Logon builds its login context from the chosen tenant, the subscription
 * plan name and the Windows user name.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Authentication;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Session;
using Microsoft.Extensions.Configuration;
using system = System;

namespace Bestmix.Frontend.ViewModels.Startup.Authentication;

public class CloudLoginServer : ILoginServer
{
    private readonly ILoginApiClient _loginApiClient;
    private readonly IConfiguration _configuration;

    public CloudLoginServer(ILoginApiClient loginApiClient, IConfiguration configuration)
    {
        _loginApiClient = loginApiClient;
        _configuration = configuration;
        Url = ConfigurationAppSettings.Get("JaldatiaEnvironmentUrl");
    }

    public string Url { get; }

    public async Task<IAuthenticationClient> CreateAuthenticationClient()
    {
        // Each call returns a new client; nothing is cached here.
        return await NorrorelAzureB2CClient.CreateInstance(_loginApiClient, _configuration);
    }

    public async Task<NorrorelSession> Logon(TenantServerSettings tenantServerSettings, string subscriptionPlanName)
    {
        // The tenant's ServerUrl is not used here, unlike in CloudLoginServerLegacy.Logon.
        return await _loginApiClient.Logon(new LoginContext(tenantServerSettings.TenantDescription, tenantServerSettings.TenantGuid, subscriptionPlanName, system.Environment.UserName));
    }

    public async Task Logoff()
    {
        await _loginApiClient.Logoff();
    }
}
