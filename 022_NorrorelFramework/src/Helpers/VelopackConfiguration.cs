/*
 * Reads the UpdatePathOrUrl app setting, looked up by the property's name, into an immutable
 * object, and returns null instead when the setting is missing.
 */
using Norrorel.Framework.Core;

namespace Norrorel.Framework.Helpers;

public class VelopackConfiguration
{
    public static VelopackConfiguration ReadFromAppSettingsFile()
    {
        var velopackConfiguration = new VelopackConfiguration(
            updatePathOrUrl: ConfigurationAppSettings.Get(nameof(UpdatePathOrUrl)));

        if (velopackConfiguration.UpdatePathOrUrl == null)
            return null;

        return velopackConfiguration;
    }

    public VelopackConfiguration(string updatePathOrUrl)
    {
        UpdatePathOrUrl = updatePathOrUrl;
    }

    public string UpdatePathOrUrl { get; }
}
