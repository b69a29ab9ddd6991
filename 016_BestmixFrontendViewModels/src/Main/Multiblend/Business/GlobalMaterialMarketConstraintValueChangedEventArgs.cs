/*
 * Payload for an edited global material market constraint, identified by material, concentrate
 * flag, site and optional dimension, with the field name, new value and event source. DomainKey
 * reads MaterialTypedId's id and domain type name, so it needs a non-null material id.
 */
using System;
using Norrorel.Framework.Core;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

public class GlobalMaterialMarketConstraintValueChangedEventArgs : EventArgs
{
    public GlobalMaterialMarketConstraintValueChangedEventArgs(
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
    /// A DimensionId of 0 yields a three-part key of material id, domain type name and site. Any
    /// other value appends the dimension.
    /// </summary>
    public string DomainKey =>
        DimensionId != 0
            ? OverwritableObject.CreateDomainKey(MaterialTypedId.Id, MaterialTypedId.DomainTypeName, SiteId, DimensionId)
            : OverwritableObject.CreateDomainKey(MaterialTypedId.Id, MaterialTypedId.DomainTypeName, SiteId);
}
