/*
 * Addressing scope for hub sends; the default value, 0, is All.
 */
namespace Norrorel.Framework.Notifications;

public enum NotificationTargetType
{
    All,
    Tenant,
    User
}
