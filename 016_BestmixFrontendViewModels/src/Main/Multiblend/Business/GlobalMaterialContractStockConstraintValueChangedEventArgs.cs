/*
 * Payload for an edited contract stock constraint on a material, identified by material,
 * concentrate flag, site and optional dimension, with the field name, new value and event source.
 * The sub type is not a constructor argument: it is fixed to the Stock sub type name, so every
 * instance keys into the stock sub type.
 */
using System;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

public class GlobalMaterialContractStockConstraintValueChangedEventArgs : EventArgs
{
    public GlobalMaterialContractStockConstraintValueChangedEventArgs(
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
        // Always set to the Stock sub type name whatever the caller passes, so DomainSubTypeName
        // is never Contract in this payload.
        DomainSubTypeName = BestmixStockSubType.Stock.Name;
        EventSourceName = eventSourceName;
    }

    public NorrorelTypedId MaterialTypedId { get; }

    public bool IsConcentrate { get; }

    public int SiteId { get; }

    public int DimensionId { get; }

    public string FieldName { get; }

    public object NewValue { get; }

    public string DomainSubTypeName { get; }

    public string EventSourceName { get; }

    /// <summary>
    /// The sub type name comes before the site. A zero DimensionId drops the dimension part.
    /// </summary>
    public string DomainKey =>
        DimensionId != 0
            ? OverwritableObject.CreateDomainKey(MaterialTypedId.Id, MaterialTypedId.DomainTypeName, DomainSubTypeName, SiteId, DimensionId)
            : OverwritableObject.CreateDomainKey(MaterialTypedId.Id, MaterialTypedId.DomainTypeName, DomainSubTypeName, SiteId);
}
