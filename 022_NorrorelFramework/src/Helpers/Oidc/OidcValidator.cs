/*
 * Base class for token validators, with a process-wide Instance chosen by Initialize from the
 * OidcProvider setting, compared after ToUpper. Initialize must complete before Instance is read.
 * An unknown provider throws ArgumentOutOfRangeException.
 */
using System;
using System.Security.Claims;
using System.Threading.Tasks;
using Norrorel.Framework.Core;

namespace Norrorel.Framework.Helpers.Oidc;

public abstract class OidcValidator
{
    public const string B2C = "B2C";
    public const string ADFS = "ADFS";

    public abstract string Provider { get; }

    public abstract ClaimsPrincipal ValidateTokenRsaSignature(string bearer);

    public string ClientId { get; protected set; }

    public static async Task Initialize()
    {
        var provider = ConfigurationAppSettings.Get("OidcProvider");

        Instance = provider.ToUpper() switch
        {
            B2C => new B2CValidator(provider),
            ADFS => await AdfsValidator.CreateInstance(provider),
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    public static OidcValidator Instance { get; private set; }
}
