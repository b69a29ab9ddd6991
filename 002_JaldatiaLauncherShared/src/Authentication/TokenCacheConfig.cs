using System;

namespace Jaldatia.Launcher.Shared.Authentication;

/// <summary>
/// Configuration for token cache passed from Launcher to child processes via environment variables.
/// </summary>
/// <param name="CacheBase64">Base64-encoded MSAL token cache blob.</param>
/// <param name="AccountId">MSAL account identifier (HomeAccountId.Identifier).</param>
public record TokenCacheConfig(string CacheBase64, string AccountId)
{
    /// <summary>
    /// Constructs instance from current environment variables
    /// </summary>
    public static TokenCacheConfig FromEnvironmentVariables()
    {
        // Both variables are required, and a missing one throws naming the full variable, such as
        // JaldatiaLauncher_TokenCache. An empty value is not rejected here.
        var cache = Environment.GetEnvironmentVariable(LauncherConstants.EnvironmentVariablePrefix + LauncherConstants.TokenCache)
            ?? throw new InvalidOperationException($"Missing {LauncherConstants.EnvironmentVariablePrefix}{LauncherConstants.TokenCache}");
        var accountId = Environment.GetEnvironmentVariable(LauncherConstants.EnvironmentVariablePrefix + LauncherConstants.AccountId)
            ?? throw new InvalidOperationException($"Missing {LauncherConstants.EnvironmentVariablePrefix}{LauncherConstants.AccountId}");

        return new TokenCacheConfig(cache, accountId);
    }

    /// <summary>
    /// Clears sensitive cache environment variables after startup
    /// </summary>
    public static void ClearEnvironmentVariables()
    {
        // Setting a variable to null removes it from this process's environment only. Processes
        // started afterwards do not inherit it, and the parent is unaffected.
        Environment.SetEnvironmentVariable(LauncherConstants.EnvironmentVariablePrefix + LauncherConstants.TokenCache, null);
        Environment.SetEnvironmentVariable(LauncherConstants.EnvironmentVariablePrefix + LauncherConstants.AccountId, null);
    }
}
