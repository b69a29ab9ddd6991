using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Dtos;
using PropertyChanged;

namespace Norrorel.Framework.Delete;

// Diese Klasse wird für Suchvorgänge verwendet, welche im Hintergrund laufen
// Aus dem Frontend werden diese entsprechend gestartet
// Der Client muss in Intervallen den Server nach Ergebnissen fragen

[AddINotifyPropertyChangedInterface]
public class SearchWhereReferencedProgressInfo
{
    public SearchWhereReferencedProgressInfo()
    {
    }

    public SearchWhereReferencedProgressInfo(IDomainObject domainObject) :
        this(domainObject.GetMappedDomainType(), domainObject.Id)
    {
    }

    public SearchWhereReferencedProgressInfo(NorrorelDomainType domaintType, int entityId)
    {
        DomainTypeName = domaintType.Name;
        EntityId = entityId;
        StartTime = DateTime.UtcNow;
        NumberOfBackendCalls = 0;
        // Only this constructor creates the list; the parameterless one used for deserialization
        // leaves it null until set.
        RefMapRelations = new List<RefMapRelationDto>();
    }

    public string DomainTypeName { get; set; }

    /// <summary>
    /// Only the name is serialized; the type is resolved by name on each access.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public NorrorelDomainType DomainType => NorrorelDomainType.GetByName(DomainTypeName);

    public int EntityId { get; set; }

    public int NumberOfBackendCalls { get; set; }
    public bool IsFinished { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }

    /// <summary>
    /// Uses the current time, not EndTime, so polling after completion still reports a growing
    /// value.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public double DurationInSeconds => (DateTime.UtcNow - StartTime).TotalSeconds;

    public string LongRunningTaskId { get; set; }
    /// <summary>
    /// Paired with LastProcessedSourceId to resume a search. When that id is not 0, this names the
    /// domain type of the next RefMap to process.
    /// </summary>
    public string LastProcessedSourceDomainTypeName { get; set; } // ist die Tabelle, in der wir zuletzt einen RefMap mit dem FK in der TargetTable gefunden haben. Performanceoptimierung. D.h. ist der LastProcessedSourceId-Value ungleich 0 dann entspricht, die Tabelle der DomainType des nächsten zu verarbeitenden RefMaps
    /// <summary>
    /// 0 means no resume point. Otherwise earlier relations are skipped until the row with this
    /// type and id is reached, so an already found row is not iterated again for every standalone
    /// foreign key.
    /// </summary>
    public int LastProcessedSourceId { get; set; } // dient zur Performanceoptimierung. Es gibt tausende RefMaps mit dem FK in der TargetDomainType. In ReferentialOutput.Relations sind sie sortiert nach ihrem Vorkommen in der DB. Damit das einmal gefundene EntityRow nicht erneut für alle StandaloneForeignKeys iteriert wird, merkt sich die Methode den letzten gefundenen Row.Item-Type und Row.Item.Id. Wenn diese gesetzt sind, dann können die vorherigen Relations übersprungen werden bis wir zum letzten gefundenen Item kommen. Das erlaubt effizientere Suchen

    public int TotalNumberOfReferences { get; set; }
    public int RemainingNumberOfReferences { get; set; }
    public int NumberOfBlockingReferences { get; set; }
    public int NumberOfNonBlockingReferences { get; set; }

    public List<RefMapRelationDto> RefMapRelations { get; set; }
}
