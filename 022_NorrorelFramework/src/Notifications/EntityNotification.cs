using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Notifications;

/// <summary>
/// Tells the clients of a tenant that a record was added, changed or deleted; the list object is
/// carried as zipped JSON so the client caches can update without a server fetch.
/// </summary>
public class EntityNotification : NotificationBase
{
    [Newtonsoft.Json.JsonIgnore]
    public override string DisplayValue => $"{Action} {DomainObjectType} {EntityId}";

    public EntityAction Action { get; set; }

    public string DomainObjectType { get; set; }

    public int EntityId { get; set; }

    public string EntityJson { get; set; }

    public uint Sequence { get; set; }

    /// <summary>
    /// The target folder of a MovedToFolder notification.
    /// </summary>
    public int? FolderId { get; set; }

    /// <summary>
    /// Set on notifications the client fetches again itself (not received through the hub).
    /// </summary>
    public bool IsBackup { get; set; }

    public EntityNotification()
    {
    } // default constructor for serialization.

    public EntityNotification(EntityAction action, IListObject entity, string createdBy, string sessionToken, string sourceTenantName)
    {
        Action = action;
        DomainObjectType = entity.GetMappedDomainType().Name;
        EntityId = entity.Id;
        EntityJson = entity.ToJson().Zip();
        CreatedBy = createdBy;
        SourceSessionToken = sessionToken;
        SourceTenantName = sourceTenantName;
        CreatedOn = NorrorelDateTime.UtcNow;
        TargetType = NotificationTargetType.Tenant;
    }

    public Type GetListObjectType()
    {
        return NorrorelDomainType.GetByName(DomainObjectType).ListObjectType;
    }

    public string ToDebugString()
    {
        return $"{ToString()}\n";
    }

    public override string ToString()
    {
        return $"EntityNotification: {Action} {DomainObjectType} {EntityId} seq {Sequence} ({CreatedBy} @ {SourceTenantName} @ {CreatedOn.ToShortTimeString()} {CreatedOn.ToShortDateString()}) ";
    }
}
