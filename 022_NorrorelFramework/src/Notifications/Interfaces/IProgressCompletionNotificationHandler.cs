/*
 * Adds to the progress handler a Handle overload that takes the completion report.
 */
using System.Threading.Tasks;

namespace Norrorel.Framework.Notifications.Interfaces;
public interface IProgressCompletionNotificationHandler : IProgressNotificationHandler
{
    Task Handle(ICompletedNotification notification);
}
