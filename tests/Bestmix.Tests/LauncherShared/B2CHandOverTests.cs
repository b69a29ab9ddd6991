/*
 * Checks the launcher's B2C setup. B2C builds an in-memory configuration with client id, tenant,
 * policy and scope. From it, B2CConfiguration must compose the authority URL, split the scope
 * string into scopes, hand the original string on to the client, and refuse a configuration
 * without a scope. The second test drives B2CAuthenticationService.CreateAsync through the token
 * cache and account environment variables: a missing cache fails, and an account absent from the
 * cache fails and leaves both variables cleared.
 */
using Jaldatia.Launcher.Shared;
using Jaldatia.Launcher.Shared.Authentication;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace Bestmix.Tests.LauncherShared;

public class B2CHandOverTests
{
    /// <summary>
    /// The variable names are the shared prefix followed by the constant's name; the test reports
    /// the full name in its expected message.
    /// </summary>
    static readonly string CacheVariable = LauncherConstants.EnvironmentVariablePrefix + LauncherConstants.TokenCache;
    static readonly string AccountVariable = LauncherConstants.EnvironmentVariablePrefix + LauncherConstants.AccountId;

    /// <summary>
    /// The scope value holds two scopes separated by a semicolon.
    /// </summary>
    static IConfiguration B2C(string scope = "api://x/read;openid") => new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
    {
        ["B2C.ClientId"] = "00000000-0000-0000-0000-000000000001",
        ["B2C.TenantName"] = "contoso",
        ["B2C.SignInPolicy"] = "B2C_1_signin",
        ["B2C.Scope"] = scope,
    }).Build();

    [Fact]
    public void Configuration_gives_the_authority_and_the_settings_handed_to_the_client()
    {
        var config = B2CConfiguration.FromConfiguration(B2C());

        // Tenant contoso gives the host contoso.b2clogin.com and the directory
        // contoso.onmicrosoft.com, with the policy as the last path segment.
        Assert.Equal("https://contoso.b2clogin.com/tfp/contoso.onmicrosoft.com/B2C_1_signin", config.Authority);
        Assert.Equal(new[] { "api://x/read", "openid" }, config.Scopes);
        // The launch configuration hands on the scope string unsplit.
        Assert.Equal("api://x/read;openid", config.ToLaunchConfiguration()["B2C.Scope"]);
        // The message names the key that is missing.
        Assert.Equal("Missing B2C.Scope", Assert.Throws<InvalidOperationException>(() => B2CConfiguration.FromConfiguration(
            new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["B2C.ClientId"] = "a", ["B2C.TenantName"] = "b", ["B2C.SignInPolicy"] = "c" }).Build())).Message);
    }

    [Fact]
    public async Task Silent_sign_in_reads_and_clears_the_token_cache_the_launcher_passed()
    {
        // Environment variables are process-wide, so both are cleared first to test the
        // missing-cache case.
        Environment.SetEnvironmentVariable(CacheVariable, null);
        Environment.SetEnvironmentVariable(AccountVariable, null);
        var missing = await Assert.ThrowsAsync<InvalidOperationException>(() => B2CAuthenticationService.CreateAsync(B2C()));
        Assert.Equal("Missing " + CacheVariable, missing.Message);

        Environment.SetEnvironmentVariable(CacheVariable, Convert.ToBase64String([]));
        Environment.SetEnvironmentVariable(AccountVariable, "someone");
        var noAccount = await Assert.ThrowsAsync<InvalidOperationException>(() => B2CAuthenticationService.CreateAsync(B2C()));
        Assert.StartsWith("Account not found in cache", noAccount.Message);
        // Both variables are gone after the failed attempt, so the hand-over is read only once.
        Assert.Null(Environment.GetEnvironmentVariable(CacheVariable));
        Assert.Null(Environment.GetEnvironmentVariable(AccountVariable));
    }
}
