/*
 * Azure AD B2C authentication client that wraps a B2CAuthenticationService and keeps the token it
 * returns. Authenticate may first replace the sign-in policy in configuration with the
 * subscriber's login profile. It then creates the service, either interactively or from a token
 * cache, and fetches a token. RefreshAuthentication reuses that service, so Authenticate must come
 * before any refresh or any read of BearerToken.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Authentication;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Tracking;
using Jaldatia.Launcher.Shared.Authentication;
using Microsoft.Extensions.Configuration;
using Microsoft.Identity.Client;
using System.Net.Http;

namespace Bestmix.Frontend.ViewModels.Startup.Authentication;

public class NorrorelAzureB2CClient : IAuthenticationClient
{
    private readonly ILoginApiClient _loginApiClient;
    private readonly IConfiguration _configuration;
    private B2CAuthenticationService _authenticationService;
    private AuthenticationToken _authenticationToken;

    public static Task<NorrorelAzureB2CClient> CreateInstance(ILoginApiClient loginApiClient, IConfiguration configuration)
    {
        return Task.FromResult(new NorrorelAzureB2CClient(loginApiClient, configuration));
    }

    public bool IsTokenExpired()
    {
        return _authenticationToken == null || _authenticationToken.ExpiresOn <= DateTimeOffset.UtcNow;
    }

    /// <summary>
    /// Throws instead of returning null while no token is held.
    /// </summary>
    public string BearerToken => _authenticationToken?.IdToken ?? throw new InvalidOperationException("Authentication token not set yet.");

    public string Provider => "B2C";

    private NorrorelAzureB2CClient(ILoginApiClient loginApiClient, IConfiguration configuration)
    {
        _loginApiClient = loginApiClient;
        _configuration = configuration;
    }

    public async Task Authenticate(string? loginHint = null)
    {
        // Once an ID token is held, later calls return at once and ignore the login hint, so an
        // existing client can be reused without signing in again.
        if (_authenticationToken?.IdToken != null)
        {
            return;
        }

        // Runs before the service is created, and the service receives the same configuration
        // object this method may change.
        await OverrideSignInPolicy();

        try
        {
            // A missing or empty TokenCache setting means interactive sign-in with the hint.
            // Otherwise the service is created from configuration alone, without the hint.
            if (string.IsNullOrEmpty(_configuration["TokenCache"]))
            {
                _authenticationService = await B2CAuthenticationService.CreateInteractiveAsync(_configuration, loginHint);
            }
            else
            {
                _authenticationService = await B2CAuthenticationService.CreateAsync(_configuration);
            }

            _authenticationToken = await _authenticationService.GetAuthenticationTokenAsync();
        }
        catch (MsalException ex)
        {
            // Only MSAL errors are converted to UnauthorizedException; all other exceptions
            // propagate.
            throw new UnauthorizedException(ex.Message);
        }
    }

    public async Task RefreshAuthentication()
    {
        // The service only exists after Authenticate, so refreshing before that fails here.
        Ensure.NotNull(_authenticationService, $"{nameof(_authenticationService)} should be defined before calling {nameof(RefreshAuthentication)}.");

        try
        {
            _authenticationToken = await _authenticationService.RefreshAuthenticationTokenAsync();
        }
        catch (HttpRequestException ex)
        {
            // A network failure is logged as a warning, and the previous token is kept.
            NorrorelTracker.TrackTrace(NorrorelTrackCategory.Backend_AWS, $"{nameof(NorrorelAzureB2CClient)}: {ex.InnerException?.Message}", NorrorelTrackSeverity.Warning);
        }
    }

    private async Task OverrideSignInPolicy()
    {
        // The login API must already have a server URL, because it may be asked for the
        // subscriber's login profile.
        Ensure.That(_loginApiClient.LoginServerUrlIsSet, "Login api should be set. API might be needed to fetch the sign in policy.");

        var bestmixArguments = BestmixLaunchArguments.CreateFromArgs();

        // If the launch arguments carry no subscriber GUID, or the returned profile name is blank,
        // the configured policy stays unchanged.
        if (bestmixArguments.SubscriberGuid.HasValue)
        {
            var loginProfileNameForSubscriber = await _loginApiClient.GetSubscriberLoginProfileById(bestmixArguments.SubscriberGuid.Value);
            if (!string.IsNullOrWhiteSpace(loginProfileNameForSubscriber))
            {
                // The write goes into the shared IConfiguration, so the override stays in place
                // for later readers of that key.
                _configuration["B2C.SignInPolicy"] = loginProfileNameForSubscriber;
            }
        }
    }
}
