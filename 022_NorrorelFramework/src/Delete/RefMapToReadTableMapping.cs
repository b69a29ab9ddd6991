/*
 * Describes how a reference from a source domain type to a target domain type maps onto a read
 * table. It names the read table's entity type, the columns holding the parent id and the foreign
 * key, and the action to take on delete. Mappings is one static dictionary shared by the whole
 * process and keyed by string.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Newtonsoft.Json;

namespace Norrorel.Framework.Delete;

public class RefMapToReadTableMapping
{
    public RefMapToReadTableMapping(NorrorelDomainType sourceDomainType, short sourceBlobRefMapId,
        NorrorelDomainType targetDomainType, Type readTableEntityType, string readTableParentIdFieldName,
        string readTableFkIdFieldName,
        NorrorelForeignKeyDeleteAction deleteAction)
    {
        SourceDomainType = sourceDomainType;
        SourceBlobRefMapId = sourceBlobRefMapId;
        TargetDomainType = targetDomainType;
        DeleteAction = deleteAction;
        ReadTableEntityType = readTableEntityType;
        ReadTableParentIdFieldName = readTableParentIdFieldName;
        ReadTableFkIdFieldName = readTableFkIdFieldName;
    }

    public NorrorelDomainType SourceDomainType { get; set; }
    public short SourceBlobRefMapId { get; set; }
    public NorrorelDomainType TargetDomainType { get; set; }
    public NorrorelForeignKeyDeleteAction DeleteAction { get; set; } // Entweder Nullify oder CaseByCase
    public Type ReadTableEntityType { get; set; } // prio 1: entspricht der Source-Domaintype
    public string ReadTableFkIdFieldName { get; set; } // prio 1
    public string ReadTableParentIdFieldName { get; set; } // prio 1

    [JsonIgnore]
    public string RefMapKey => @$"{SourceDomainType.RefMapId}_{SourceBlobRefMapId}_{TargetDomainType.RefMapId}";

    public static Dictionary<string, RefMapToReadTableMapping> Mappings { get; } = new();
}
