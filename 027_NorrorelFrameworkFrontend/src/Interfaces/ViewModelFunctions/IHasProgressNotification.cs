/*
 * Declares a view model that receives progress notifications through Caliburn.Micro's IHandle and
 * lets handlers for them be added and removed.
 */
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Notifications.Interfaces;
using Caliburn.Micro;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

public interface IHasProgressNotification : IHandle<IProgressNotification>
{
    void AddProgressNotificationHandler(IProgressNotificationHandler handler);
    void RemoveProgressNotificationHandler(IProgressNotificationHandler handler);
}
