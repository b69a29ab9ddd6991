/*
 * Payload for an edited global material contract constraint, identified by contract id, contract
 * constraint type name, site and optional dimension, with the field name, new value and event
 * source. The constraint type is stored as a name. Its enum value is looked up on demand and
 * excluded from JSON. The domain key includes the constraint type name, so two constraint types on
 * the same contract and site get distinct keys.
 */
using System;
using System.Text.Json.Serialization;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

public class GlobalMaterialContractConstraintValueChangedEventArgs : EventArgs
{
    public GlobalMaterialContractConstraintValueChangedEventArgs(
        NorrorelTypedId contractTypedId,
        int siteId,
        int dimensionId,
        string fieldName,
        object newValue,
        string contractConstraintTypeName,
        string eventSourceName)
    {
        ContractTypedId = contractTypedId;
        SiteId = siteId;
        DimensionId = dimensionId;
        FieldName = fieldName;
        NewValue = newValue;
        ContractConstraintTypeName = contractConstraintTypeName;
        EventSourceName = eventSourceName;
    }

    public NorrorelTypedId ContractTypedId { get; }

    public int SiteId { get; }

    public int DimensionId { get; }

    public string FieldName { get; }

    public object NewValue { get; }

    public string ContractConstraintTypeName { get; }

    public string EventSourceName { get; }

    /// <summary>
    /// Resolved by name on every read and not serialized, so the JSON carries only
    /// ContractConstraintTypeName.
    /// </summary>
    [JsonIgnore]
    public MultiblendGlobalConstraintType GlobalConstraintType => MultiblendGlobalConstraintType.GetByName(ContractConstraintTypeName);

    /// <summary>
    /// The constraint type name goes before the site. A DimensionId of 0 leaves the dimension out,
    /// so the key has four parts instead of five.
    /// </summary>
    public string DomainKey =>
        DimensionId != 0
            ? OverwritableObject.CreateDomainKey(ContractTypedId.Id, ContractTypedId.DomainTypeName, ContractConstraintTypeName, SiteId, DimensionId)
            : OverwritableObject.CreateDomainKey(ContractTypedId.Id, ContractTypedId.DomainTypeName, ContractConstraintTypeName, SiteId);
}
