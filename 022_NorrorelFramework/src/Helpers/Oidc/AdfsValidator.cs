/*
 * Validates bearer JWTs against an ADFS authority. CreateInstance reads the client id and
 * authority from app settings, downloads the OpenID Connect discovery document once, and keeps its
 * signing keys. ValidateTokenRsaSignature checks signature, audience, issuer and lifetime, then
 * returns the principal or lets the handler's exception propagate. The constructor is private, so
 * instances come only from the async factory.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Core;

namespace Norrorel.Framework.Helpers.Oidc;

public class AdfsValidator : OidcValidator
{
    readonly OpenIdConnectConfiguration _openIdConnectConfiguration;

    public override string Provider { get; }
    public string AuthenticationUri { get; }

    private AdfsValidator(string provider, string clientId, string authenticationUri, OpenIdConnectConfiguration openIdConfig)
    {
        Provider = provider;
        ClientId = clientId;
        AuthenticationUri = authenticationUri;
        _openIdConnectConfiguration = openIdConfig;
    }

    public static async Task<OidcValidator> CreateInstance(string provider)
    {
        var clientId = Get("ADFS.ClientId");
        var authenticationUri = Get("ADFS.AuthenticationUri");

        var configurationManager = new ConfigurationManager<OpenIdConnectConfiguration>(
            $"{authenticationUri}/.well-known/openid-configuration",
            new OpenIdConnectConfigurationRetriever());
        // Awaited once at creation; the configuration stored in the field is a snapshot that this
        // class never refreshes.
        var openIdConfig = await configurationManager.GetConfigurationAsync();

        return new AdfsValidator(provider, clientId, authenticationUri, openIdConfig);
    }

    public override ClaimsPrincipal ValidateTokenRsaSignature(string bearer)
    {
        var handler = new JwtSecurityTokenHandler();

        // The audience must equal ClientId, and the issuer claim must equal the configured
        // authentication URI string exactly.
        var validationParameters = new TokenValidationParameters
        {
            IssuerSigningKeys = _openIdConnectConfiguration.SigningKeys,
            ValidAudience = ClientId,
            ValidIssuer = AuthenticationUri,
            ValidateLifetime = true // Check if the token has expired; can be disabled for debugging purpose
        };

        return handler.ValidateToken(bearer, validationParameters, out _);
    }

    static string Get(string key)
    {
        var result = ConfigurationAppSettings.Get(key);
        // Ensure.NotNull checks that the setting exists, and its message names the key.
        Ensure.NotNull(result, $"Missing configuration setting: {key}");
        return result;
    }
}
