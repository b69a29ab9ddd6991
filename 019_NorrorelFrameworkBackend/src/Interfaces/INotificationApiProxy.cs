/*
 * Client for a notification service. It connects, reports logon and logoff, and pushes entity,
 * collaboration, system, maintenance-mode and progress notifications, and it supports asynchronous
 * disposal. Most sends return nothing, progress sends return a bool, and queued-function
 * completion returns an awaitable bool.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Session;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Norrorel.Framework.Backend.Interfaces
{
    public interface INotificationApiProxy : IAsyncDisposable
    {
        bool IsConnected { get; }
        string NotificationServiceUrl { get; }

        Task ConnectAsync(CancellationToken cancellationToken);
        Task OnUserLoggedOnOff(NorrorelSession session, bool logon);
        void SendEntityNotification(INorrorelServerContext context, EntityAction action, IListObject entity);
        void SendEntityNotificationBatch(INorrorelServerContext context, IEnumerable<EntityNotification> notifications);
        void SendCollaborationNotification(INorrorelServerContext context, string message, NotificationTargetType targetType, string targetName = null);
        void SendSystemNotification(string message, NotificationTargetType targetType, string targetName = null); // used for server messages, no context
        
        void SendMaintenanceModeNotification(bool maintenanceModeEnabled, string tenantGuid); // used for server messages, no context
        /// <summary>
        /// ProgressNotifier hands this bool back as the result of its NotifyProgress methods.
        /// There, elapsedSeconds counts from that notifier's first update.
        /// </summary>
        bool SendProgressNotification(INorrorelServerContext context, int progressAmount, int progressTotal, double elapsedSeconds);
        bool SendProgressNotification(INorrorelServerContext context, string message, int progressPercentage, double elapsedSeconds);
        bool SendQueuedFunctionProgress(string queuedFunctionName, INorrorelServerContext context, object message, int progressPercentage, double elapsedSeconds);

        Task<bool> SendQueuedFunctionCompleted(string queuedFunctionName, INorrorelServerContext context, object message, double elapsedSeconds);
    }
}
