using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Notifications;

/// <summary>
/// Common fields of every notice sent through the notification hub: who sent it from which session
/// and tenant, and to whom it goes. IsSelfOriginated is set by the receiver.
/// </summary>
public abstract class NotificationBase : IHasDisplayValue
{
    public DateTime CreatedOn { get; set; }

    public string CreatedBy { get; set; }

    public string SourceSessionToken { get; set; }

    public string SourceTenantName { get; set; }

    public NotificationTargetType TargetType { get; set; }

    public string TargetName { get; set; }

    public bool IsSelfOriginated { get; set; }

    [Newtonsoft.Json.JsonIgnore]
    public abstract string DisplayValue { get; }
}
