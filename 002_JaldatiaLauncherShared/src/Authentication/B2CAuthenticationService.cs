using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Broker;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Jaldatia.Launcher.Shared.Authentication;

/// <summary>
/// Service for interactive authentication against Azure AD B2C
/// </summary>
public class B2CAuthenticationService : IB2CAuthenticationService
{
    private readonly IPublicClientApplication _app;
    /// <summary>
    /// The account is fixed when the instance is built. Every silent call targets this one account,
    /// so switching users means building a new instance.
    /// </summary>
    private readonly IAccount _account;
    private readonly B2CConfiguration _config;
    private readonly InMemoryTokenCache _tokenCache;

    /// <summary>
    /// Private constructor - use CreateAsync or CreateInteractiveAsync
    /// </summary>
    private B2CAuthenticationService(
        IPublicClientApplication app,
        IAccount account,
        B2CConfiguration config,
        InMemoryTokenCache tokenCache)
    {
        _app = app;
        _account = account;
        _config = config;
        _tokenCache = tokenCache;
    }

    public string Username => _account.Username;
    public string AccountId => _account.HomeAccountId.Identifier;

    /// <summary>
    /// Creates an instance using cached tokens (for Services/ClaimsExport).
    /// Reads cache and account info from environment variables set by LaunchConfiguration.
    /// </summary>
    public static async Task<B2CAuthenticationService> CreateAsync(
        IConfiguration configuration,
        ILogger<B2CAuthenticationService>? logger = null)
    {
        // Read cache from environment variables
        var cacheConfig = TokenCacheConfig.FromEnvironmentVariables();

        // Clear env vars immediately to avoid leaking to child processes
        TokenCacheConfig.ClearEnvironmentVariables();

        // Load B2C config
        var b2cConfig = B2CConfiguration.FromConfiguration(configuration);

        // Create in-memory token cache
        var cacheBytes = Convert.FromBase64String(cacheConfig.CacheBase64);
        // Only lengths are logged, never the cache contents. Base64 takes four characters for
        // every three bytes, so 4000 characters decode to at most 3000 bytes.
        logger?.LogDebug("Received cache: Base64 length: {Base64Length} characters, decoded size: {DecodedSize} bytes",
            cacheConfig.CacheBase64.Length, cacheBytes.Length);

        var tokenCache = new InMemoryTokenCache();
        // The bytes must be loaded before the cache is registered and accounts are queried,
        // because the before-access hook copies them into MSAL on first access.
        tokenCache.Deserialize(cacheBytes);

        // Build PublicClientApplication
        var builder = PublicClientApplicationBuilder
            .Create(b2cConfig.ClientId)
            .WithB2CAuthority(b2cConfig.Authority)
            .WithRedirectUri(b2cConfig.RedirectUri)
            .WithExtraQueryParameters(b2cConfig.QueryParameters);

        if (logger != null)
        {
            builder.WithLogging((level, message, containsPii) => LogMsal(logger, level, message));
        }

        var app = builder.Build();

        // Register in-memory cache
        tokenCache.Register(app.UserTokenCache);

        // Find account
        var accounts = await app.GetAccountsAsync(b2cConfig.SignInPolicy);
        // Matches on HomeAccountId.Identifier, the same value exposed as AccountId, among the
        // accounts returned for the sign-in policy.
        var account = accounts.FirstOrDefault(a => a.HomeAccountId.Identifier == cacheConfig.AccountId);
        // An empty cache, or one holding a different account, stops here rather than at the first
        // token request.
        if (account is null)
        {
            throw new InvalidOperationException("Account not found in cache. Please sign in via the Launcher first.");
        }

        return new B2CAuthenticationService(app, account, b2cConfig, tokenCache);
    }

    /// <summary>
    /// Creates an instance with interactive sign-in (for Launcher login).
    /// Performs the initial interactive authentication and populates the cache.
    /// </summary>
    /// <param name="configuration">Configuration containing B2C settings</param>
    /// <param name="loginHint">Username to prefill in login dialog</param>
    /// <param name="logger">Optional logger</param>
    public static async Task<B2CAuthenticationService> CreateInteractiveAsync(
        IConfiguration configuration,
        string loginHint,
        ILogger<B2CAuthenticationService>? logger = null)
    {
        var b2cConfig = B2CConfiguration.FromConfiguration(configuration);

        // Add login_hint to query parameters
        var queryParams = b2cConfig.QueryParameters;
        if (!string.IsNullOrEmpty(loginHint))
        {
            // The hint is appended to the configured parameters so both reach the sign-in page. A
            // null or empty hint adds nothing.
            queryParams += "&login_hint=" + loginHint;
        }

        // Starts empty, so this sign-in does not build on tokens from any earlier run.
        var tokenCache = new InMemoryTokenCache();

        // Only the interactive path enables the Windows broker. Child processes build a client
        // without it and rely on the cache passed to them.
        var builder = PublicClientApplicationBuilder
            .Create(b2cConfig.ClientId)
            .WithBroker(new BrokerOptions(BrokerOptions.OperatingSystems.Windows))
            .WithB2CAuthority(b2cConfig.Authority)
            .WithRedirectUri(b2cConfig.RedirectUri)
            .WithExtraQueryParameters(queryParams);

        if (logger != null)
        {
            builder.WithLogging((level, message, containsPii) => LogMsal(logger, level, message));
        }

        var app = builder.Build();
        // Registered before the interactive call so the tokens it returns land in the bytes handed
        // out by GetSerializedTokenCache. Prompt.ForceLogin makes the user enter credentials even
        // when a session already exists.
        tokenCache.Register(app.UserTokenCache);

        // Perform interactive authentication
        var interactiveResult = await app.AcquireTokenInteractive(b2cConfig.Scopes)
            .WithPrompt(Prompt.ForceLogin)
            .ExecuteAsync();

        // A result without an account cannot back later silent calls, so it is rejected.
        if (interactiveResult.Account is null)
        {
            throw new InvalidOperationException("Account not found in cache. Please sign in via the Launcher first.");
        }

        return new B2CAuthenticationService(app, interactiveResult.Account, b2cConfig, tokenCache);
    }

    /// <summary>
    /// Gets an authentication token silently (without user interaction)
    /// </summary>
    /// <returns>Authentication token</returns>
    public async Task<AuthenticationToken> GetAuthenticationTokenAsync()
    {
        // Uses cached or refreshable tokens for the stored account. MSAL throws
        // MsalUiRequiredException when none fit, and this method does not catch it.
        var result = await _app.AcquireTokenSilent(_config.Scopes, _account)
            .ExecuteAsync();

        return new AuthenticationToken(
            result.IdToken,
            result.AccessToken,
            result.ExpiresOn);
    }

    /// <summary>
    /// Refreshes the authentication token silently (forces a token refresh from Azure AD)
    /// </summary>
    /// <returns>New authentication token</returns>
    public async Task<AuthenticationToken> RefreshAuthenticationTokenAsync()
    {
        // Force refresh skips any cached access token and goes to the token endpoint, so it needs
        // the network even while the current token is still valid.
        var result = await _app.AcquireTokenSilent(_config.Scopes, _account)
            .WithForceRefresh(true)
            .ExecuteAsync();

        return new AuthenticationToken(
            result.IdToken,
            result.AccessToken,
            result.ExpiresOn);
    }

    /// <summary>
    /// Forwards an MSAL log message to the logger at the matching level
    /// </summary>
    private static void LogMsal(ILogger logger, Microsoft.Identity.Client.LogLevel level, string message)
    {
        // Any other MSAL level, such as Always, maps to Trace.
        var logLevel = level switch
        {
            Microsoft.Identity.Client.LogLevel.Error => Microsoft.Extensions.Logging.LogLevel.Error,
            Microsoft.Identity.Client.LogLevel.Warning => Microsoft.Extensions.Logging.LogLevel.Warning,
            Microsoft.Identity.Client.LogLevel.Info => Microsoft.Extensions.Logging.LogLevel.Information,
            Microsoft.Identity.Client.LogLevel.Verbose => Microsoft.Extensions.Logging.LogLevel.Debug,
            _ => Microsoft.Extensions.Logging.LogLevel.Trace
        };

        // The MSAL text is passed as a template argument, so braces inside it are not read as
        // placeholders.
        logger.Log(logLevel, "[MSAL] {Message}", message);
    }

    /// <summary>
    /// Called by Launcher to get serialized cache for passing to services/ClaimsExport
    /// </summary>
    public byte[] GetSerializedTokenCache() => _tokenCache.Serialize();
}
