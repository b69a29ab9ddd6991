/*
 * Describes a client for a notification server together with the manager that tracks its
 * connection state. A handler and a manager are set on the client, and Connect takes the server
 * URL and a client context. The client can also reconnect, disconnect, and send single or batched
 * entity notifications.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Notifications;

namespace Norrorel.Framework.ApiInterfaces;

public interface INotificationApiClient
{
    bool IsConnected { get; }

    void SetNotificationHandler(IHandleEntityNotifications handler);

    void SetNotificationManager(INotificationManager manager);
    Task Connect(string notificationServerUrl, INorrorelClientContext context);

    Task ReconnectIfNeeded();

    Task Disconnect();


    /// <summary>
    /// Write-only: the callback can be assigned but not read back through this interface.
    /// </summary>
    Func<Task> SystemNotificationHandler { set; }

    Task CancelLongRunningTask(string longRunningTaskId);

    Task FinishLongRunningTask(string longRunningTaskId);

    void SendEntityNotification(EntityNotification notification);

    void SendEntityNotificationBatch(IEnumerable<EntityNotification> notifications);
}
public interface INotificationManager
{
    public bool IsForceDisconnected { get; }
    public void SetNotificationState(bool connectionState);
    public void NotificationReceived(EntityNotification notification);
}
