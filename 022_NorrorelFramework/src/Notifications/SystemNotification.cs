/*
 * Notification carrying a system message, stamped with its creator, source session, tenant and UTC
 * creation time. Unlike the progress notifications, its constructor sets no target type.
 */
using Norrorel.Framework.Core;

namespace Norrorel.Framework.Notifications;

public class SystemNotification : NotificationBase
{
    [Newtonsoft.Json.JsonIgnore]
    public override string DisplayValue => "System: " + Message;

    public string Message { get; set; } = null!;

    public SystemNotification()
    {
    } // default constructor for serialization.

    public SystemNotification(string message, string createdBy, string session, string? sourceTenantName)
    {
        Message = message;
        CreatedOn = NorrorelDateTime.UtcNow;
        CreatedBy = createdBy;
        SourceSessionToken = session;
        // The tenant may be null, in which case ToString shows it as empty.
        SourceTenantName = sourceTenantName;
    }

    public override string ToString()
    {
        return $"SystemNotification: {Message} ({CreatedBy} @ {SourceTenantName} @ {CreatedOn.ToShortTimeString()} {CreatedOn.ToShortDateString()}) ";
    }
}
