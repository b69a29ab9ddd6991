using Bestmix.ApiClient;
using Bestmix.Tests.ApiClient;
using Norrorel.Framework.ApiClient.Cache;
using Norrorel.Framework.ApiClient.Proxies;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Session;
using Xunit;

namespace Bestmix.Tests.BestmixClient;

/// <summary>
/// The program's API client, used through the login contract the sign-in screen takes.
/// </summary>
// The framework's catalogues and meta model are process-wide and filled once, as at program
// start; the classes that fill them run one after another.
[Collection("NorrorelCatalogues")]
public class BestmixApiClientTests
{
    [Fact]
    public async Task SignInScreen_ReadsTheServersOidcConfiguration_AsTheBestmixDomain()
    {
        NorrorelApiClientTests.EnsureCurrentApplication();
        using var server = new LoopbackApiServer(_ => new(200, "{\"Provider\":\"B2C\"}"));
        var context = new NorrorelClientContext
        {
            Session = new NorrorelSession(),
            WorkingDataset = new() { [NorrorelWorkingDatasetKey.CurrentDataLanguageId] = 1 },
            CurrentTimeZoneId = "UTC"
        };
        ILoginApiClient client = new BestmixApiClient(context, new ApiClientSharedState(), new ClientCacheSharedState(), null, null,
            new EnvironmentTarget(server.Url, "TST01", isLegacy: false));

        var configuration = await client.GetOidcFrontendConfiguration();

        Assert.Equal("B2C", configuration.Provider);
        var request = Assert.Single(server.Requests);
        Assert.Equal("/api/GetOidcFrontendConfiguration", request.Path);
        Assert.Equal("Bestmix", request.Headers["Domain"]);
    }
}
