/*
 * Holds one tenant as the user management service returns it in UserInformation.
 * GetPropertiesAsDictionary maps each property name to its value as a string, the logging string
 * joins those pairs as "Key: Value" lines, and ToString gives the label a user sees.
 */
namespace Jaldatia.Launcher.Bum;

/// <summary>
/// A tenant the signed-in user may open, with the environment and client build it runs on.
/// </summary>
public class Tenant
{
    public Guid TenantId { get; set; }
    public string TenantCode { get; set; } = string.Empty;
    public string TenantName { get; set; } = string.Empty;
    public string TenantPurpose { get; set; } = string.Empty;
    public string BuildVersion { get; set; } = string.Empty;
    public string EnvironmentCode { get; set; } = string.Empty;
    public string EnvironmentLocation { get; set; } = string.Empty;
    public string EnvironmentVariant { get; set; } = string.Empty;
    public string EnvironmentUrl { get; set; } = string.Empty;

    public Dictionary<string, string> GetPropertiesAsDictionary() => new()
    {
        [nameof(TenantId)] = TenantId.ToString(),
        [nameof(TenantCode)] = TenantCode,
        [nameof(TenantName)] = TenantName,
        [nameof(TenantPurpose)] = TenantPurpose,
        [nameof(BuildVersion)] = BuildVersion,
        [nameof(EnvironmentCode)] = EnvironmentCode,
        [nameof(EnvironmentLocation)] = EnvironmentLocation,
        [nameof(EnvironmentVariant)] = EnvironmentVariant,
        [nameof(EnvironmentUrl)] = EnvironmentUrl,
    };

    /// <summary>
    /// The "\n " separator starts every line after the first with a space, e.g. "TenantId: …\n
    /// TenantCode: …".
    /// </summary>
    public string GetPropertiesAsFormattedStringForLogging() =>
        string.Join("\n ", GetPropertiesAsDictionary().Select(x => $"{x.Key}: {x.Value}"));

    /// <summary>
    /// Name "North" with code "N1" gives "North (N1)"; an empty or null name gives just "N1".
    /// </summary>
    public override string ToString() => string.IsNullOrEmpty(TenantName) ? TenantCode : $"{TenantName} ({TenantCode})";
}
