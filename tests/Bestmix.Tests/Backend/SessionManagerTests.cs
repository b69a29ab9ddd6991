using Norrorel.Framework.Backend.Managers;
using Norrorel.Framework.Core;
using Norrorel.Framework.KeyValueStore;
using Norrorel.Framework.Session;
using Xunit;

namespace Bestmix.Tests.Backend;

/// <summary>
/// Sessions kept by the session manager in the memory key-value store (one store per process, so
/// each test uses its own tokens).
/// </summary>
public class SessionManagerTests
{
    // The host reads SESSION_TTL_HOURS through ConfigurationAppSettings; not set here.
    public SessionManagerTests() => ConfigurationAppSettings.Initialize(_ => null);

    [Fact]
    public async Task CreatedSession_IsReadBackByItsToken_WithAnExpiry()
    {
        var manager = new SessionManager<NorrorelSession>(new MemoryKeyValueStore());
        var token = Guid.NewGuid().ToString();
        var before = DateTime.UtcNow;

        await manager.CreateSession(new NorrorelSession { SessionToken = token, Username = "anna", TenantGuid = "tenant-1" });
        var session = await manager.GetSession(token);

        Assert.NotNull(session);
        Assert.Equal("anna", session.Username);
        Assert.Equal(token, session.SessionToken);
        Assert.True(session.ExpirationTime >= before.AddHours(23));
        Assert.Contains(token, await manager.GetAllTokens());
    }

    [Fact]
    public async Task UnknownOrDeletedToken_GivesNoSession()
    {
        var manager = new SessionManager<NorrorelSession>(new MemoryKeyValueStore());
        var token = Guid.NewGuid().ToString();
        await manager.CreateSession(new NorrorelSession { SessionToken = token, Username = "anna", TenantGuid = "tenant-1" });

        await manager.DeleteSession(token);

        Assert.Null(await manager.GetSession(token));
        Assert.Null(await manager.GetSession("never-issued"));
    }
}
