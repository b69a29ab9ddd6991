/*
 * Handles progress reports, and exposes the LongRunningTaskId alongside Handle.
 */
using System.Threading.Tasks;

namespace Norrorel.Framework.Notifications.Interfaces;

public interface IProgressNotificationHandler
{
    string LongRunningTaskId { get; }
    Task Handle(IProgressNotification notification);
}
