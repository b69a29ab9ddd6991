namespace Jaldatia.Launcher.Shared;

/// <summary>
/// Constants shared between Launcher and its child processes.
/// </summary>
public static class LauncherConstants
{
    // Environment variable naming convention for child processes
    // Format: JaldatiaLauncher_<key>, e.g., JaldatiaLauncher_B2C.ClientId
    public const string EnvironmentVariablePrefix = "JaldatiaLauncher_";

    // B2C configuration keys
    public const string B2CClientId = "B2C.ClientId";
    /// <summary>
    /// These values must equal the keys read by B2CConfiguration.FromConfiguration. The plural
    /// B2CScopes maps to the singular key "B2C.Scope".
    /// </summary>
    public const string B2CTenantName = "B2C.TenantName";
    public const string B2CSignInPolicy = "B2C.SignInPolicy";
    public const string B2CScopes = "B2C.Scope";
    public const string B2CQueryParameters = "B2C.QueryParameters";

    // Token cache keys (passed as environment variables only)
    public const string TokenCache = "TokenCache";
    /// <summary>
    /// With the prefix these become JaldatiaLauncher_TokenCache and JaldatiaLauncher_AccountId.
    /// TokenCacheConfig reads them and then removes them.
    /// </summary>
    public const string AccountId = "AccountId";

    // Jaldatia context keys
    public const string JaldatiaTenantCode = "JaldatiaTenantCode";
    public const string JaldatiaTenantGuid = "JaldatiaTenantGuid";
    public const string JaldatiaEnvironmentLocation = "JaldatiaEnvironmentLocation";
    public const string JaldatiaBuildVersion = "JaldatiaBuildVersion";
    public const string JaldatiaEnvironmentUrl = "JaldatiaEnvironmentUrl";
    public const string JaldatiaEnvironmentPurpose = "JaldatiaEnvironmentPurpose";
    public const string JaldatiaEnvironmentCode = "JaldatiaEnvironmentCode";
    public const string JaldatiaEnvironmentScope = "JaldatiaEnvironmentScope";
    public const string JaldatiaEnvironmentVariant = "JaldatiaEnvironmentVariant";
}
