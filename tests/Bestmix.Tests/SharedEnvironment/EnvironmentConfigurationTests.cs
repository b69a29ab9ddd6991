/*
 * Checks how environment settings are read from configuration: a complete set of five-part keys is
 * used ahead of the legacy Environment name, a partial set is refused, and tenant connection
 * strings are built from parts or from a given string. Each test builds its own configuration, so
 * no state is shared between tests.
 */
using Jaldatia.Shared.Environment;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace Bestmix.Tests.SharedEnvironment;

public class EnvironmentConfigurationTests
{
    /// <summary>
    /// Builds configuration from in-memory pairs, so each test decides exactly which keys exist.
    /// </summary>
    static IConfiguration Config(params (string key, string value)[] values) =>
        new ConfigurationBuilder().AddInMemoryCollection(values.Select(v => new KeyValuePair<string, string?>(v.key, v.value))).Build();

    [Fact]
    public void Five_part_environment_wins_over_the_legacy_name()
    {
        var cfg = JaldatiaEnvironmentConfigurationFactory.CreateFromConfiguration(Config(
            ("JaldatiaEnvironmentCode", "C"), ("JaldatiaEnvironmentLocation", "L"), ("JaldatiaEnvironmentPurpose", "P"),
            ("JaldatiaEnvironmentScope", "int"), ("JaldatiaEnvironmentVariant", "V"), ("Environment", "Prd")));

        Assert.False(cfg.IsLegacyEnvironment);
        Assert.Equal("L", cfg.Environment.Location);
        // The legacy name is still kept even though the five-part values take precedence.
        Assert.Equal("Prd", cfg.LegacyEnvironmentName);
        Assert.True(cfg.IsInternalScope);
        Assert.Contains("  Scope: int", cfg.GetDiagnosticsString());
    }

    [Fact]
    public void Legacy_environment_is_taken_when_no_five_part_key_is_set()
    {
        var cfg = JaldatiaEnvironmentConfigurationFactory.CreateFromConfiguration(Config(("Environment", "devtst"), ("EnvironmentLocation", "WE")));

        Assert.True(cfg.IsLegacyEnvironment);
        Assert.Null(cfg.Environment);
        Assert.True(cfg.IsInternalScope);
        // A legacy name of "Prd" gives a non-internal scope, unlike "devtst" above.
        Assert.False(JaldatiaEnvironmentConfigurationFactory.CreateFromConfiguration(Config(("Environment", "Prd"))).IsInternalScope);
    }

    [Fact]
    public void Partial_five_part_environment_is_refused_naming_what_is_missing()
    {
        var ex = Assert.Throws<InvalidOperationException>(() => JaldatiaEnvironmentConfigurationFactory.CreateFromConfiguration(
            Config(("JaldatiaEnvironmentCode", "C"), ("JaldatiaEnvironmentScope", "INT"), ("Environment", "Prd"))));

        // Only Code and Scope are set, so the other three parts are listed in this order.
        Assert.EndsWith("Missing properties: Location, Purpose, Variant", ex.Message);
    }

    [Fact]
    public void Tenant_connection_string_is_built_from_parts_or_from_the_given_string()
    {
        // With server and database given, the parts are used and the "Server=other" string is
        // ignored.
        var fromParts = new SqlConnectionStringBuilder(TenantConnectionStringFactory.Create("srv", "db", "user", "pw", "Server=other"));
        Assert.Equal(("srv", "db", "user", "pw", true), (fromParts.DataSource, fromParts.InitialCatalog, fromParts.UserID, fromParts.Password, fromParts.MultipleActiveResultSets));

        // With a null database, the given string supplies server and database, yet
        // MultipleActiveResultSets comes out true despite "False".
        var fromString = new SqlConnectionStringBuilder(TenantConnectionStringFactory.Create("srv", null, "user", "pw", "Server=other;Database=x;MultipleActiveResultSets=False"));
        Assert.Equal(("other", "x", true), (fromString.DataSource, fromString.InitialCatalog, fromString.MultipleActiveResultSets));

        // A null user with no fallback string is refused.
        Assert.Throws<InvalidOperationException>(() => TenantConnectionStringFactory.Create("srv", "db", null, "pw", null));
    }
}
