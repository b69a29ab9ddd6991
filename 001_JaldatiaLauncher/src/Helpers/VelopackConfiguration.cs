namespace Jaldatia.Launcher.Helpers;

/// <summary>
/// Where the launcher looks for its own updates; without the setting no update check is made.
/// </summary>
public class VelopackConfiguration
{
    public string UpdatePathOrUrl { get; init; } = string.Empty;

    public static VelopackConfiguration? ReadFromConfig()
    {
        var updatePathOrUrl = ConfigSettings.GetOptional("Launcher.UpdatePathOrUrl");
        return string.IsNullOrWhiteSpace(updatePathOrUrl) ? null : new VelopackConfiguration { UpdatePathOrUrl = updatePathOrUrl };
    }
}
