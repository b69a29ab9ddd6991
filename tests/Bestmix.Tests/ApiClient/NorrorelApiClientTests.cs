/*
 * Checks logon, logoff and tenant calls of NorrorelApiClientBase through a small subclass that
 * supplies the Test domain. EnsureCurrentApplication, which other test classes also call, fills
 * the framework enums and sets the current application once per process. CreateClient points a
 * client at a LoopbackApiServer. Each test checks what the client sent in the recorded request,
 * together with how it turns the answer (a session, a gzipped body or an error status) into a
 * result or a NorrorelException.
 */
using System.IO.Compression;
using Jaldatia.Shared.Environment;
using Newtonsoft.Json.Linq;
using Norrorel.Framework.ApiClient.ApiClients;
using Norrorel.Framework.ApiClient.Proxies;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Session;
using Norrorel.Framework.Tracking;
using Xunit;

namespace Bestmix.Tests.ApiClient;

/// <summary>
/// Logon, logoff and tenant calls of the API client base, against a listener on 127.0.0.1.
/// </summary>
// The framework's catalogues and meta model are process-wide and filled once, as at program
// start; the classes that fill them run one after another.
[Collection("NorrorelCatalogues")]
public class NorrorelApiClientTests
{
    /// <summary>The client base with the domain a program supplies.</summary>
    class LoginClient(INorrorelClientContext context, EnvironmentTarget target) : NorrorelApiClientBase(context, target)
    {
        protected override NorrorelDomain Domain => NorrorelDomain.Test;
    }

    /// <summary>
    /// Gate serialises callers from different test classes; _applicationSet makes the tracker and
    /// application set-up run only once per process.
    /// </summary>
    static readonly object Gate = new();
    static bool _applicationSet;

    /// <summary>
    /// The enum registration runs on every call, but the current application is set only on the
    /// first one.
    /// </summary>
    internal static void EnsureCurrentApplication()
    {
        lock (Gate)
        {
            NorrorelEnumInitializer.InitEnum<NorrorelDomain, NorrorelDomain>("Framework");
            NorrorelEnumInitializer.InitEnum<NorrorelApplication, NorrorelApplication>("Framework");
            NorrorelEnumInitializer.InitEnum<NorrorelExceptionCode, NorrorelExceptionCode>("Framework");
            NorrorelEnumInitializer.InitEnum<NorrorelUserSettingCategory, NorrorelUserSettingCategory>("Framework");
            NorrorelEnumInitializer.InitEnum<NorrorelUserSettingKey, NorrorelUserSettingKey>("Framework");
            NorrorelEnumInitializer.InitEnum<NorrorelWorkingDatasetKey, NorrorelWorkingDatasetKey>("Framework");
            if (_applicationSet) return;
            // The tracker is put in its test mode before the application is set.
            NorrorelTracker.InitializeForTesting();
            var environment = new JaldatiaEnvironmentConfiguration
            {
                Environment = new JaldatiaEnvironment { Code = "TST01", Location = "EU", Purpose = "DEVTST", Scope = "INT", Variant = "01" },
                IsLegacyEnvironment = false,
                LegacyEnvironmentName = "",
                LegacyEnvironmentLocation = ""
            };
            // Makes TestApp in the Test domain the current application, with environment TST01 as
            // a non-legacy environment.
            NorrorelApplication.SetCurrentApplication(NorrorelApplication.TestApp, NorrorelDomain.Test, environment, null, null);
            _applicationSet = true;
        }
    }

    /// <summary>
    /// Without a token the session holds null, which the logon test expects to be sent as an empty
    /// SessionToken header.
    /// </summary>
    static LoginClient CreateClient(LoopbackApiServer server, string? sessionToken = null)
    {
        EnsureCurrentApplication();
        var context = new NorrorelClientContext
        {
            Session = new NorrorelSession { SessionToken = sessionToken },
            WorkingDataset = new() { [NorrorelWorkingDatasetKey.CurrentDataLanguageId] = 3 },
            CurrentTimeZoneId = "UTC"
        };
        return new LoginClient(context, new EnvironmentTarget(server.Url, "TST01", isLegacy: false));
    }

    [Fact]
    public async Task Logon_PostsZippedLoginContext_AndReturnsSessionWithApiUrls()
    {
        var answer = new JObject
        {
            ["SessionToken"] = "token-1",
            ["Username"] = "anna",
            ["ApiUrls"] = new JObject { ["Bestmix"] = "http://127.0.0.1:1/bestmix", ["Notification"] = "http://127.0.0.1:1/hub" }
        };
        using var server = new LoopbackApiServer(_ => new(200, answer.ToString()));
        var client = CreateClient(server);

        // Any object can serve as the login context; it is serialised into the request body.
        NorrorelSession session = await client.Logon(new { Username = "anna", Password = "secret" });

        var request = Assert.Single(server.Requests);
        Assert.Equal("POST", request.Method);
        Assert.Equal("/api/logon", request.Path);
        // The client zips the body and marks it "bestmixzip"; BodyText unzips it for the check
        // below.
        Assert.Equal("bestmixzip", request.Headers["Content-Encoding"]);
        Assert.Equal("anna", JObject.Parse(request.BodyText)["Username"]!.ToString());
        Assert.Equal("Test", request.Headers["Domain"]);
        Assert.Equal("TST01", request.Headers["EnvironmentCode"]);
        // For a non-legacy target only EnvironmentCode is sent, not an Environment header.
        Assert.False(request.Headers.ContainsKey("Environment"));
        Assert.Equal("", request.Headers["SessionToken"]);
        // LanguageId comes from CurrentDataLanguageId in the working dataset, 3 here.
        Assert.Equal("3", request.Headers["LanguageId"]);

        Assert.Equal("token-1", session.SessionToken);
        Assert.Equal("anna", session.Username);
        Assert.Equal("http://127.0.0.1:1/bestmix", session.ApiUrls["Bestmix"]);
        Assert.Equal("http://127.0.0.1:1/hub", session.ApiUrls["Notification"]);
    }

    [Fact]
    public async Task GzipAnswer_IsUnzippedBeforeTheCallerSeesIt()
    {
        // Gzip: true makes the server compress the body and set Content-Encoding to gzip.
        using var server = new LoopbackApiServer(_ => new(200, "[{\"Code\":\"T1\"}]", Gzip: true));
        var client = CreateClient(server);

        var tenants = await client.GetCloudTenants();

        Assert.Equal("[{\"Code\":\"T1\"}]", tenants);
        // The client advertises gzip on its own, and the caller still gets the plain JSON text.
        Assert.Contains("gzip", server.Requests[0].Headers["Accept-Encoding"]);
    }

    [Fact]
    public async Task FailedCall_ThrowsTheServersWebError()
    {
        // The server's error object: Code maps to the exception code, ExceptionMessage goes into
        // the message, and ExtraInfo is passed through.
        var error = new JObject { ["Code"] = "ApiFunction", ["ExceptionMessage"] = "Recipe is locked", ["ExtraInfo"] = "id 7" };
        using var server = new LoopbackApiServer(_ => new(500, error.ToString()));
        var client = CreateClient(server, sessionToken: "token-1");

        var ex = await Assert.ThrowsAsync<NorrorelException>(() => client.Logoff());

        Assert.Equal(NorrorelExceptionCode.ApiFunction, ex.Code);
        Assert.Contains("Recipe is locked", ex.Message);
        Assert.Equal("id 7", ex.ExtraInfo);
        // The failing URL is kept on the exception; logoff is addressed as /logoff, without the
        // /api prefix that logon uses.
        Assert.Equal(server.Url + "/logoff", ex.Url);
        Assert.Equal("token-1", server.Requests[0].Headers["SessionToken"]);
    }

    [Fact]
    public async Task UnauthorizedAnswer_IsReportedAsSessionExpired()
    {
        // A 401 is turned into SessionExpired even when its body is not JSON, and the raw body
        // text is kept as ExtraInfo.
        using var server = new LoopbackApiServer(_ => new(401, "not json"));
        var client = CreateClient(server);

        var ex = await Assert.ThrowsAsync<NorrorelException>(() => client.GetOnPremiseTenants());

        Assert.Equal(NorrorelExceptionCode.SessionExpired, ex.Code);
        Assert.Equal("not json", ex.ExtraInfo);
    }
}
