using System.Net;
using System.Net.Sockets;
using Norrorel.Framework.ApiClient.ApiClients;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Session;
using Xunit;

namespace Bestmix.Tests.ApiClient;

/// <summary>
/// The notification client retries a lost hub connection every 2 seconds while a user is logged on,
/// and stops once it is disconnected at log-off.
/// </summary>
[Collection("NorrorelCatalogues")]
public class NotificationApiClientTests
{
    /// <summary>Counts the connection states the client reports, as the client's manager shows them.</summary>
    class StateCounter : INotificationManager
    {
        int _reports;
        public int Reports => Volatile.Read(ref _reports);
        public bool IsForceDisconnected => false;
        public void SetNotificationState(bool connectionState) => Interlocked.Increment(ref _reports);
        public void NotificationReceived(EntityNotification notification) { }
    }

    static int UnusedPort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public async Task AfterDisconnect_TheClientNoLongerReconnects()
    {
        NorrorelApiClientTests.EnsureCurrentApplication();
        var client = new NotificationApiClient(null, null, null);
        var manager = new StateCounter();
        client.SetNotificationManager(manager);
        var context = new NorrorelClientContext { Session = new NorrorelSession { SessionToken = "S1", Username = "ann" } };

        // No hub listens on this port, so each connect fails and the timer tries again.
        await client.Connect($"http://127.0.0.1:{UnusedPort()}/notifications", context);
        var afterConnect = manager.Reports;
        for (var waited = 0; manager.Reports == afterConnect && waited < 10000; waited += 50)
            await Task.Delay(50);
        Assert.True(manager.Reports > afterConnect);
        // The retry fails at once; its report comes last.
        await Task.Delay(500);

        await client.Disconnect();
        var afterLogOff = manager.Reports;
        await Task.Delay(3000);

        Assert.Equal(afterLogOff, manager.Reports);
    }
}
