/*
 * Read-only holder that pairs an identity token and an access token with a set of claims; the
 * two-argument constructor supplies an empty claim list, so Claims is not null by default.
 */
using System.Collections.Generic;
using System.Security.Claims;

namespace Norrorel.Framework.Authentication;

public class AuthenticationResult
{
    public string IdentityToken { get; }
    public string AccessToken { get; }
    public IEnumerable<Claim> Claims { get; }

    public AuthenticationResult(string identityToken, string accessToken)
        : this(identityToken, accessToken, new List<Claim>())
    {
    }

    public AuthenticationResult(string identityToken, string accessToken, IEnumerable<Claim> claims)
    {
        IdentityToken = identityToken;
        AccessToken = accessToken;
        Claims = claims;
    }
}
