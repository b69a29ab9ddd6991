using System.Threading.Tasks;

namespace Jaldatia.Launcher.Shared.Authentication;

/// <summary>
/// Service for B2C authentication operations. Implementations may use cached
/// tokens (child processes) or interactive authentication (launcher).
/// </summary>
public interface IB2CAuthenticationService
{
    /// <summary>
    /// Username of the authenticated account, e.g. "user@example.com".
    /// </summary>
    string Username { get; }

    /// <summary>
    /// MSAL account identifier (HomeAccountId).
    /// </summary>
    string AccountId { get; }

    /// <summary>
    /// Gets an authentication token silently (without user interaction)
    /// </summary>
    /// <returns>Authentication token</returns>
    Task<AuthenticationToken> GetAuthenticationTokenAsync();

    /// <summary>
    /// Refreshes the authentication token silently (forces a token refresh from Azure AD)
    /// </summary>
    /// <returns>New authentication token</returns>
    Task<AuthenticationToken> RefreshAuthenticationTokenAsync();
}
