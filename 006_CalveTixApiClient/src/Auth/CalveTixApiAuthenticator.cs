using RestSharp;
using RestSharp.Authenticators;

namespace CalveTix.ApiClient.Auth;

/// <summary>
/// The token is sent unchanged as the whole Authorization header value, with no scheme prefix, so
/// it must already be in the form the service expects.
/// </summary>
internal sealed class CalveTixApiAuthenticator : AuthenticatorBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CalveTixApiAuthenticator"/> class.
    /// </summary>
    /// <param name="token">The authentication token to use for API requests.</param>
    public CalveTixApiAuthenticator(string token) : base(token)
    {
    }

    /// <inheritdoc />
    protected override ValueTask<Parameter> GetAuthenticationParameter(string accessToken) => ValueTask.FromResult<Parameter>(new HeaderParameter("Authorization", accessToken, false));
}
