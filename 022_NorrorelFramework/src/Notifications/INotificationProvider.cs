/*
 * Shows a notification with a header, text and image; the click callback is optional and defaults
 * to null.
 */
using System.Threading.Tasks;

namespace Norrorel.Framework.Notifications
{
    public interface INotificationProvider
    {
        Task ShowNotification(string header, string text, NorrorelEnums.NorrorelImage image, System.Func<Task> onClick = null);
    }
}
