/*
 * Login server for an on-premise backend whose URL the user chose. FetchConfigurations must run
 * first. It points the client context at that URL, derives the Velopack download location, and
 * loads the OIDC configuration that CreateAuthenticationClient uses to choose between a B2C and an
 * ADFS client. GetTenants keeps the server's full tenant list but returns only the tenants on this
 * URL. Logon checks that the chosen tenant belongs to this URL. After a successful logon, it saves
 * the full list and the last used tenant into local application settings.
 */
using Norrorel.Framework;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Authentication;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Helpers.Oidc.FrontendConfiguration;
using Norrorel.Framework.Session;
using Norrorel.Framework.UserSettings;
using Bestmix.Frontend.ViewModels.Helpers;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using NorrorelEnums = Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Startup.Authentication;

public class OnPremiseLoginServer : ILoginServerLegacy
{
    private readonly ILoginApiClient _loginApiClient;
    private readonly INorrorelClientContext _clientContext;
    private readonly IUserSettingsService _userSettingsService;
    private readonly IConfiguration _configuration;
    private OidcFrontendConfiguration _oidcConfiguration;
    private List<TenantServerSettings> _tenantServerSettingsList;

    public OnPremiseLoginServer(string onPremiseUrl,
                                ILoginApiClient loginApiClient, 
                                INorrorelClientContext clientContext,
                                IUserSettingsService userSettingsService,
                                IConfiguration configuration)
    {
        _loginApiClient = loginApiClient;
        _clientContext = clientContext;
        _userSettingsService = userSettingsService;
        _configuration = configuration;
        Url = onPremiseUrl;
    }

    public async Task FetchConfigurations()
    {
        // Set before the OIDC configuration call below; GetTenants sets it the same way.
        _clientContext.LoginServerUrl = Url;

        // The onPremise url seems only to hold the path. So we have to set the domain url too.
        var domainUri = new Uri(Url + "/");
        // The trailing slash added above makes "downloads" go under the last path segment. For
        // example, a Url ending in "/app" gives "…/app/downloads" instead of replacing "app" with
        // "downloads".
        var resulting = new Uri(domainUri, "downloads");

        VelopackConfiguration = new VelopackConfiguration(resulting.ToString());
        _oidcConfiguration = await _loginApiClient.GetOidcFrontendConfiguration();
    }

    public string Url { get; }
    public VelopackConfiguration VelopackConfiguration { get; private set; }

    public async Task<IAuthenticationClient> CreateAuthenticationClient()
    {
        // The existing client is reused only when both it and the server configuration are B2C; an
        // ADFS client is always created anew. This reads _oidcConfiguration, so
        // FetchConfigurations must already have run.
        if (_clientContext.AuthenticationClient?.Provider == "B2C"
            && _clientContext.AuthenticationClient.Provider == _oidcConfiguration.Provider)
        {
             return _clientContext.AuthenticationClient;
        }

        // Any provider other than "B2C" or "ADFS" throws ArgumentOutOfRangeException.
        var authenticationClient = _oidcConfiguration.Provider switch
                                   {
                                       "B2C" => await NorrorelAzureB2CClient.CreateInstance(_loginApiClient, _configuration),
                                       "ADFS" => await AdfsClient.CreateInstance(_oidcConfiguration.AdfsFrontendConfiguration),
                                       _      => throw new ArgumentOutOfRangeException()
                                   };

        return authenticationClient;
    }

    public async Task<GetTenantsResult?> GetTenants()
    {
        _clientContext.LoginServerUrl = Url;
        // The result and its list are assumed to be present. The full list is kept for
        // CacheInLocalAppData before the returned list is narrowed to the tenants on this server.
        var result = (await _loginApiClient.GetOnPremiseTenants()).ToString().FromJson<GetTenantsResult>()!;

        // Cache list.
        _tenantServerSettingsList = result.TenantServerSettingsList!;

        // Only display data from the selected on premise server.
        result.TenantServerSettingsList = result.TenantServerSettingsList!.Where(EqualUrl).ToList();

        return result;
    }

    private bool EqualUrl(TenantServerSettings x)
    {
        // Both sides are trimmed of whitespace and trailing slashes and compared
        // case-insensitively, so " HOST/App/ " matches "host/app".
        return x.ServerUrl.Trim().TrimEnd('/').Equals(Url.Trim().TrimEnd('/'), StringComparison.InvariantCultureIgnoreCase);
    }


    public async Task<NorrorelSession> Logon(TenantServerSettings tenantServerSettings, string subscriptionPlanName)
    {
        // Rejects any tenant whose ServerUrl does not match this server's URL.
        Ensure.That(EqualUrl(tenantServerSettings), $"The user should only be able to select a tenant available on the selected 'on premise' server.");

        var norrorelSession = await _loginApiClient.Logon(new LoginContext(tenantServerSettings.TenantDescription,
                                                                        tenantServerSettings.TenantGuid,
                                                                        subscriptionPlanName,
                                                                        Environment.UserName));

        // Runs only after a successful logon, because a failed logon throws before this line. The
        // cached list is null if GetTenants was never called.
        CacheInLocalAppData(tenantServerSettings);
        return norrorelSession;
    }

    public async Task Logoff()
    {
        await _loginApiClient.Logoff();
    }

    private void CacheInLocalAppData(TenantServerSettings tenantServerSettings)
    {
        var cache = new TenantsCacheDto
        {
            TenantServerSettingsList = _tenantServerSettingsList,
            LastUsedTenantGuid = tenantServerSettings.TenantGuid,
            LastUsedTenantServerUrl = tenantServerSettings.ServerUrl
        };

        // The cache is stored as JSON under the tenants cache key, and the flush that follows
        // writes the settings out.
        _userSettingsService.LocalApplication.SetValueForKey(NorrorelEnums.NorrorelUserSettingKey.ApplicationSettings_TenantsCache.Name, cache.ToJson(), false);
        LocalAppDataHelper.FlushLocalApplicationSettings(_userSettingsService);
    }
}
