/*
 * Reads the ADFS client id, redirect URI and authentication URI from app settings into a settable
 * object. Each key goes through Ensure.NotNull, whose message names the missing key. Unlike the
 * validator, this class also needs ADFS.RedirectUri.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;

namespace Norrorel.Framework.Helpers.Oidc.FrontendConfiguration;

public class AdfsFrontendConfiguration
{
    public static AdfsFrontendConfiguration ReadFromAppSettingsFile()
    {
        var clientId = Get("ADFS.ClientId");
        var redirectUri = Get("ADFS.RedirectUri");
        var authenticationUri = Get("ADFS.AuthenticationUri");

        return new AdfsFrontendConfiguration
        {
            ClientId = clientId,
            RedirectUri = redirectUri,
            AuthenticationUri = authenticationUri
        };
    }

    public string ClientId { get; set; }
    
    public string RedirectUri { get; set; }
    
    public string AuthenticationUri { get; set; }
    
    static string Get(string key)
    {
        var result = ConfigurationAppSettings.Get(key);
        Ensure.NotNull(result, $"Missing configuration setting: {key}");
        return result;
    }
}
