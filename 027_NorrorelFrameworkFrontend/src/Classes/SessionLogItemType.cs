/*
 * Session log entry kinds, numbered 0 to 3 from UserAction.
 */
namespace Norrorel.Framework.Frontend.Classes;

public enum SessionLogItemType
{
    UserAction,
    ApiAccess,
    Exception,
    Notification,
}
