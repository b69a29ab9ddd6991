/*
 * Outgoing notification channel. Entity, system and collaboration messages are addressed by a
 * NotificationTargetType plus a target name, and maintenance-mode messages by a tenant guid.
 * Progress and queued-function messages take no address parameter. Callers can also cancel or
 * finish a long-running task by its id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Norrorel.Framework.Notifications.Interfaces;

public interface INotificationHub
{
    Task SendEntityNotification(EntityNotification notification, NotificationTargetType targetType, string targetName);
    /// <summary>
    /// Batch form of SendEntityNotification, in which every notification in the sequence goes to
    /// one shared target.
    /// </summary>
    Task SendEntityNotificationBatch(IEnumerable<EntityNotification> notifications, NotificationTargetType targetType, string targetName);
    Task SendSystemNotification(SystemNotification notification, NotificationTargetType targetType, string targetName);
    Task SendCollaborationNotification(CollaborationNotification notification, NotificationTargetType targetType, string targetName);
    Task SendQueuedFunctionProgress(QueuedBackendProgressNotification notification);
    Task SendQueuedFunctionCompleted(QueuedBackendCompletedNotification notification);
    Task SendProgressNotification(ProgressNotification notification);
    Task SendMaintenanceModeNotification(MaintenanceModeNotification notification, string tenantGuid);

    Task CancelLongRunningTask(string longRunningTaskId);
    Task FinishLongRunningTask(string longRunningTaskId);
}
