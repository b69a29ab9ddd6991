/*
 * Follows one queued backend job. The constructor registers the handler with the queued backend
 * client under the job id. Each progress or completion notification goes first to an optional
 * caller delegate and is then stored in ProgressPercentage and ExtraInfo. Neither property raises
 * change notifications, so callers either read them or react inside the delegates.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Notifications.Interfaces;

namespace Norrorel.Framework.Frontend.Classes
{
    /// <summary>
    /// This handler is used to process updates from queued backend functions
    /// </summary>
    public class QueuedFunctionProgressNotificationHandler : IProgressCompletionNotificationHandler
    {
        public string LongRunningTaskId { get; private set; }

        public double ProgressPercentage { get; private set; }

        public string ExtraInfo { get; private set; }

        private readonly Func<QueuedBackendProgressNotification, Task> _progressHandleDelegate;

        private readonly Func<QueuedBackendCompletedNotification, Task> _completionHandleDelegate;

        public QueuedFunctionProgressNotificationHandler(IQueuedBackendClient queuedBackendClient, Guid jobId, Func<QueuedBackendProgressNotification, Task> progressHandleDelegate = null, Func<QueuedBackendCompletedNotification, Task> completionHandleDelegate = null)
        {
            _progressHandleDelegate = progressHandleDelegate;
            _completionHandleDelegate = completionHandleDelegate;
            LongRunningTaskId = jobId.ToString();
            queuedBackendClient.RegisterProgressNotificationHandler(this, LongRunningTaskId);
        }

        /// <summary>
        /// The explicit interface entry points cast to the queued backend notification types, and
        /// any other notification type throws InvalidCastException.
        /// </summary>
        Task IProgressNotificationHandler.Handle(IProgressNotification notification)
        {
            return Handle((QueuedBackendProgressNotification)notification);
        }

        /// <summary>
        /// The delegate is awaited before the properties change, so inside it they still hold the
        /// previous values. If the delegate throws, the update is skipped.
        /// </summary>
        public async Task Handle(QueuedBackendProgressNotification notification)
        {
            if (_progressHandleDelegate != null)
            {
                await _progressHandleDelegate(notification);
            }

            ProgressPercentage = notification.ProgressPercentage;
            ExtraInfo = notification.ExtraInfo;
        }

        Task IProgressCompletionNotificationHandler.Handle(ICompletedNotification notification)
        {
            return Handle((QueuedBackendCompletedNotification)notification);
        }

        /// <summary>
        /// Completion sets ProgressPercentage to 100 whatever the last progress notification said.
        /// </summary>
        public async Task Handle(QueuedBackendCompletedNotification notification)
        {
            if (_completionHandleDelegate != null)
            {
                await _completionHandleDelegate(notification);
            }

            ProgressPercentage = 100;
            ExtraInfo = notification.ExtraInfo;
        }
    }
}
