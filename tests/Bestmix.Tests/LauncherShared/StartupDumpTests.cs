/*
 * Checks StartupDump on a log file in a fresh temporary directory. Initializing twice still leaves
 * a single start header. Configuration is logged as indented "key = value" lines without the token
 * cache value, and an exception is written under the name of the place it came from.
 */
using Jaldatia.Launcher.Shared;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace Bestmix.Tests.LauncherShared;

public class StartupDumpTests
{
    [Fact]
    public void Dump_starts_anew_and_logs_configuration_without_the_handed_over_token_cache()
    {
        // A new directory per run, so no earlier file is read.
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "startup-dump.log");
        var dump = new StartupDump(path);
        dump.Initialize();
        dump.Initialize();

        dump.LogConfiguration(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["B2C.ClientId"] = "client-1",
            [LauncherConstants.TokenCache] = "c2VjcmV0",
            [LauncherConstants.JaldatiaTenantCode] = "T1",
        }).Build());
        dump.LogException(new InvalidOperationException("boom"), "Program.Main");

        var text = File.ReadAllText(path);
        // The second Initialize starts the file anew, not a second section.
        Assert.Single(text.Split('\n'), l => l.Contains("Start of"));
        Assert.Contains("  B2C.ClientId = client-1", text);
        Assert.Contains("  JaldatiaTenantCode = T1", text);
        // The token cache value never reaches the file.
        Assert.DoesNotContain("c2VjcmV0", text);
        Assert.Contains("Exception in Program.Main:\nSystem.InvalidOperationException: boom", text);
    }
}
