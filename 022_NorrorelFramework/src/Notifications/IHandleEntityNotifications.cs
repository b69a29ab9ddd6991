/*
 * Receives entity notifications in batches, and exposes a settable async callback that a caller
 * can invoke to reconnect.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Norrorel.Framework.Notifications
{
    public interface IHandleEntityNotifications
    {
        Task UpdateForNotification(List<EntityNotification> notifications);

        System.Func<Task> ReconnectIfNeeded { get; set; }
    }
}
