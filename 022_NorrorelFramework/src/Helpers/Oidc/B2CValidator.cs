/*
 * Validates bearer JWTs for the B2C provider using one RSA public key whose modulus and exponent
 * come from app settings as base64url strings. The constructor reads all four settings eagerly.
 * Each ValidateTokenRsaSignature call rebuilds the RSA key, accepts ClientId or either entry of
 * TemporaryAudiences as audience, and requires the configured issuer and an unexpired token.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;

namespace Norrorel.Framework.Helpers.Oidc;

public class B2CValidator : OidcValidator
{
    // Temporary custom setting to allow to consume API by code from different B2C tenant during migration
    private static readonly string[] TemporaryAudiences =
    [
        "<B2C_TEMPORARY_AUDIENCE_1>",
        "<B2C_TEMPORARY_AUDIENCE_2>"
    ];

    public B2CValidator(string provider)
    {
        Provider = provider;

        ClientId = Get("B2C.ClientId");
        AuthenticationUri = Get("B2C.AuthenticationUri");
        Modulus = Get("B2C.Modulus");
        Exponent = Get("B2C.Exponent");
    }

    public override string Provider { get; }

    public string AuthenticationUri { get; }

    public string Modulus { get; }

    public string Exponent { get; }

    public override ClaimsPrincipal ValidateTokenRsaSignature(string bearer)
    {
        var handler = new JwtSecurityTokenHandler();

        // The RSA provider is disposed when the method returns, after ValidateToken has used it,
        // so no key is cached between calls.
        using var provider = new RSACryptoServiceProvider();

        provider.ImportParameters(new RSAParameters
        {
            Modulus = Base64UrlEncoder.DecodeBytes(Modulus),
            Exponent = Base64UrlEncoder.DecodeBytes(Exponent)
        });

        var validationParameters = new TokenValidationParameters
        {
            IssuerSigningKey = new RsaSecurityKey(provider),
            ValidAudiences = [ClientId, .. TemporaryAudiences],
            ValidIssuer = AuthenticationUri,
            ValidateLifetime = true // Check if the token has expired; can be disabled for debugging purpose
        };

        return handler.ValidateToken(bearer, validationParameters, out _);
    }

    static string Get(string key)
    {
        var result = ConfigurationAppSettings.Get(key);
        Ensure.NotNull(result, $"Missing configuration setting: {key}");
        return result;
    }
}
