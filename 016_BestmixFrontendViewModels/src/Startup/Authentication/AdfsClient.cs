/*
 * Signs a desktop user in against an ADFS authority through MSAL with the Windows broker, and
 * exposes the ID token from that sign-in as the bearer token. The private constructor builds one
 * public client application from the ADFS configuration. Authenticate runs an interactive sign-in
 * parented to the main WPF window and stores the result. RefreshAuthentication later forces a
 * silent renewal for the account in that stored result. IsTokenExpired, BearerToken and
 * RefreshAuthentication all rely on that same stored result, so a successful Authenticate has to
 * come first.
 */
using Norrorel.Framework.Authentication;
using Norrorel.Framework.Core;
using Norrorel.Framework.Helpers.Oidc.FrontendConfiguration;
using Norrorel.Framework.Tracking;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Broker;
using System.IdentityModel.Tokens.Jwt;
using System.Windows;
using System.Windows.Interop;
using System.Net.Http;
using AuthenticationResult = Microsoft.Identity.Client.AuthenticationResult;

namespace Bestmix.Frontend.ViewModels.Startup.Authentication;

public class AdfsClient : IAuthenticationClient
{
    private readonly IPublicClientApplication _client;
    private AuthenticationResult _authenticationResult;

    public static Task<IAuthenticationClient> CreateInstance(AdfsFrontendConfiguration configuration)
    {
        // Construction does no asynchronous work; the Task wrapper only gives it the same factory
        // shape as NorrorelAzureB2CClient.CreateInstance.
        return Task.FromResult((IAuthenticationClient)new AdfsClient(configuration));
    }

    private AdfsClient(AdfsFrontendConfiguration configuration)
    {
        var clientId = configuration.ClientId;
        var redirectUri = configuration.RedirectUri;
        var authenticationUri = configuration.AuthenticationUri;

        _client = PublicClientApplicationBuilder.Create(clientId)
                                                .WithBroker(new BrokerOptions(BrokerOptions.OperatingSystems.Windows))
                                                .WithAdfsAuthority(authenticationUri, false)
                                                .WithRedirectUri(redirectUri)
                                                .WithLogging(Log)
                                                .Build();
    }

    public bool IsTokenExpired()
    {
        // Having no result yet counts as expired, so this returns true before the first successful
        // Authenticate.
        return _authenticationResult == null || _authenticationResult.ExpiresOn <= NorrorelDateTime.UtcNow;
    }

    /// <summary>
    /// Logging callback handed to MSAL; its body is empty, so MSAL log messages are dropped here.
    /// </summary>
    void Log(LogLevel level, string message, bool containsPii)
    {
    }

    public string BearerToken { get; set; }
    public string Provider => "ADFS";

    public async Task Authenticate(string? loginHint = null)
    {
        // No scopes are requested. With a login hint, ForceLogin makes the user enter credentials
        // again for that account; without one, the default prompt behaviour applies. Both branches
        // need Application.Current.MainWindow to exist, because its handle becomes the parent of
        // the sign-in window.
        var acquireToken = string.IsNullOrEmpty(loginHint)
                               ? _client.AcquireTokenInteractive(Array.Empty<string>())
                                        .WithParentActivityOrWindow(new WindowInteropHelper(Application.Current.MainWindow!).Handle)
                               : _client.AcquireTokenInteractive(Array.Empty<string>())
                                        .WithPrompt(Prompt.ForceLogin) // To be more secure
                                        .WithLoginHint(loginHint)
                                        .WithParentActivityOrWindow(new WindowInteropHelper(Application.Current.MainWindow!).Handle);

        try
        {
            // With ConfigureAwait(false), the rest of this method may run off the UI thread.
            _authenticationResult = await acquireToken.ExecuteAsync().ConfigureAwait(false);

            // Check that the token can be parsed.
            var token = new JwtSecurityTokenHandler().ReadToken(_authenticationResult.AccessToken);

            // The access token is only parsed as a check, and ReadToken throws if it is not a
            // readable JWT. The ID token, not the access token, becomes BearerToken.
            BearerToken = _authenticationResult.IdToken;
        }
        catch (MsalException ex)
        {
            // Only MSAL failures become UnauthorizedException, and only their message is kept;
            // other exceptions, such as a failed token parse, propagate unchanged.
            throw new UnauthorizedException(ex.Message);
        }
    }

    public async Task RefreshAuthentication()
    {
        try
        {
            // Needs _authenticationResult from an earlier Authenticate, since its Account is the
            // one renewed. WithForceRefresh skips any cached token.
            _authenticationResult = await _client.AcquireTokenSilent(Array.Empty<string>(), _authenticationResult.Account).WithForceRefresh(true).ExecuteAsync();
        }
        catch (HttpRequestException ex)
        {
            // A network failure is logged as a warning and swallowed, and the previous result
            // stays in place.
            NorrorelTracker.TrackTrace(NorrorelTrackCategory.Backend_AWS, $"AdfsClient: {ex.InnerException?.Message}", NorrorelTrackSeverity.Warning);
        }

        // This also runs after a swallowed network error, so BearerToken is then set to the old ID
        // token again.
        BearerToken = _authenticationResult.IdToken;
    }
}
