using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Notifications;
using PropertyChanged;

namespace Norrorel.Framework.Delete;

// Diese Klasse wird für Löschvorgänge verwendet
// Bei Löschvorgängen hat man meist lange Wartezeiten im Client. Hier kann die Klasse ein Live-Update vom Delete-Prozess anzeigen.

[AddINotifyPropertyChangedInterface]
public class DeleteProgressInfo
{
    public DeleteProgressInfo()
    {
    }

    public DeleteProgressInfo(IDomainObject domainObject) :
        this(domainObject.GetMappedDomainType(), domainObject.Id)
    {
    }

    /// <summary>
    /// StartTime is set here only; the parameterless constructor leaves it at DateTime.MinValue, so
    /// DurationInSeconds is meaningless until it is assigned.
    /// </summary>
    public DeleteProgressInfo(NorrorelDomainType domaintType, int entityId)
    {
        DomainTypeName = domaintType.Name;
        EntityId = entityId;
        StartTime = DateTime.UtcNow;
        NumberOfBackendCalls = 0;
    }

    public string DomainTypeName { get; set; }

    /// <summary>
    /// Only the name is serialized; the domain type is looked up by name on every read, so
    /// DomainTypeName must hold a name GetByName accepts.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public NorrorelDomainType DomainType => NorrorelDomainType.GetByName(DomainTypeName);

    public int EntityId { get; set; }

    public int NumberOfBackendCalls { get; set; }
    public bool IsFinished { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }

    /// <summary>
    /// Measured against the current UTC time, not EndTime, so it keeps growing after IsFinished is
    /// set.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public double DurationInSeconds => (DateTime.UtcNow - StartTime).TotalSeconds;

    public int TotalNumberOfReferences { get; set; }
    public int RemainingNumberOfReferences { get; set; }
    public string LongRunningTaskId { get; set; }

    /// <summary>
    /// Set to suppress the notification and avoid a sync loop.
    /// </summary>
    public bool BlockNotification { get; set; } // blockiert die Notification, um einen Sync-Loop zu vermeiden

    public List<EntityNotification> Notifications { get; set; } // verwendet, um z.B. MasterDataServer-Loeschungen zu synchronisieren
}
