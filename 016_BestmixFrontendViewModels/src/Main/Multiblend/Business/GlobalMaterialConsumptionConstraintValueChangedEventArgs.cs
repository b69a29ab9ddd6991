/*
 * Payload for an edited global material consumption constraint, identified by material,
 * concentrate flag, site and optional dimension, with the field name, new value and event source.
 * DomainKey builds the key from the material's id and domain type name, so reading it requires a
 * non-null MaterialTypedId.
 */
using System;
using Norrorel.Framework.Core;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

public class GlobalMaterialConsumptionConstraintValueChangedEventArgs : EventArgs
{
    public GlobalMaterialConsumptionConstraintValueChangedEventArgs(
        NorrorelTypedId materialTypedId,
        bool isConcentrate,
        int siteId,
        int dimensionId,
        string fieldName,
        object newValue,
        string eventSourceName)
    {
        MaterialTypedId = materialTypedId;
        IsConcentrate = isConcentrate;
        SiteId = siteId;
        DimensionId = dimensionId;
        FieldName = fieldName;
        NewValue = newValue;
        EventSourceName = eventSourceName;
    }

    public NorrorelTypedId MaterialTypedId { get; }

    public bool IsConcentrate { get; }

    public int SiteId { get; }

    public int DimensionId { get; }

    public string FieldName { get; }

    public object NewValue { get; }

    public string EventSourceName { get; }

    /// <summary>
    /// With DimensionId 0 the key has three parts (material id, domain type name, site), and with
    /// any other value a fourth part, the dimension.
    /// </summary>
    public string DomainKey =>
        DimensionId != 0
            ? OverwritableObject.CreateDomainKey(MaterialTypedId.Id, MaterialTypedId.DomainTypeName, SiteId, DimensionId)
            : OverwritableObject.CreateDomainKey(MaterialTypedId.Id, MaterialTypedId.DomainTypeName, SiteId);
}
