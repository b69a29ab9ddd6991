/*
 * Declares authentication by user name, refresh, an expiry check, and read-only bearer token and
 * provider values.
 */
using System.Threading.Tasks;

namespace Norrorel.Framework.Authentication;

public interface IAuthenticationClient
{
    Task Authenticate(string loginSettingsUserName);
    Task RefreshAuthentication();
    bool IsTokenExpired();
    string BearerToken { get; }
    string Provider { get; }
}
