/*
 * Payload for an edited global internal material constraint, identified by id, domain sub type
 * name, site and optional dimension, plus the name of the event source. The sub type is stored as
 * a string; the typed enum value and the domain key are both derived from the stored fields on
 * each read.
 */
using System;
using System.Text.Json.Serialization;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

public class GlobalInternalMaterialConstraintValueChangedEventArgs : EventArgs
{
    public GlobalInternalMaterialConstraintValueChangedEventArgs(
        int id,
        string domainSubTypeName,
        int siteId,
        int dimensionId,
        string eventSourceName)
    {
        Id = id;
        DomainSubTypeName = domainSubTypeName;
        SiteId = siteId;
        DimensionId = dimensionId;
        EventSourceName = eventSourceName;
    }

    public int Id { get; }

    public string DomainSubTypeName { get; }

    /// <summary>
    /// Excluded from JSON so that only DomainSubTypeName is serialized; the lookup by name runs on
    /// every access.
    /// </summary>
    [JsonIgnore]
    public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

    public int SiteId { get; }

    public int DimensionId { get; }

    public string EventSourceName { get; }

    /// <summary>
    /// A zero DimensionId omits the dimension from the key. The sub type name sits in second
    /// position, where the material and external variants put a domain type.
    /// </summary>
    public string DomainKey =>
        DimensionId != 0
            ? OverwritableObject.CreateDomainKey(Id, DomainSubTypeName, SiteId, DimensionId)
            : OverwritableObject.CreateDomainKey(Id, DomainSubTypeName, SiteId);
}
