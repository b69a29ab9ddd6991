/*
 * Builds the client-side OIDC settings: the provider name from OidcProvider, upper-cased, plus the
 * nested ADFS settings when the provider is ADFS. A missing OidcProvider yields null; B2C or any
 * other value yields an object with only Provider set.
 */
using Norrorel.Framework.Core;

namespace Norrorel.Framework.Helpers.Oidc.FrontendConfiguration;

public class OidcFrontendConfiguration
{
    public const string Adfs = "ADFS";
    public const string B2C = "B2C";

    public static OidcFrontendConfiguration ReadFromAppSettingsFile()
    {
        var configuration = new OidcFrontendConfiguration();

        configuration.Provider = ConfigurationAppSettings.Get("OidcProvider")?.ToUpper();
        if (configuration.Provider == null)
        {
            return null;
        }

        if (configuration.Provider == Adfs)
        {
            configuration.AdfsFrontendConfiguration = AdfsFrontendConfiguration.ReadFromAppSettingsFile();
        }

        return configuration;
    }

    public AdfsFrontendConfiguration AdfsFrontendConfiguration { get; set; }

    public string Provider { get; set; }
}
