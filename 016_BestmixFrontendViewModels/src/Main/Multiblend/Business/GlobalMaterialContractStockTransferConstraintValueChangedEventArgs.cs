/*
 * Payload for an edited contract stock transfer constraint of a material between two dimensions at
 * one site, with the field name, new value and event source. The sub type is fixed to the Stock
 * sub type name. The domain key always includes both dimension ids, with no branch for zero.
 */
using System;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

public class GlobalMaterialContractStockTransferConstraintValueChangedEventArgs : EventArgs
{
    public GlobalMaterialContractStockTransferConstraintValueChangedEventArgs(
        NorrorelTypedId materialTypedId,
        bool isConcentrate,
        int siteId,
        int fromDimensionId,
        int toDimensionId,
        string fieldName,
        object newValue,
        string eventSourceName)
    {
        MaterialTypedId = materialTypedId;
        IsConcentrate = isConcentrate;
        SiteId = siteId;
        FromDimensionId = fromDimensionId;
        ToDimensionId = toDimensionId;
        FieldName = fieldName;
        NewValue = newValue;
        // Hard-coded to the Stock sub type name; callers cannot choose Contract through this
        // payload.
        DomainSubTypeName = BestmixStockSubType.Stock.Name;
        EventSourceName = eventSourceName;
    }

    public NorrorelTypedId MaterialTypedId { get; }

    public bool IsConcentrate { get; }

    public int SiteId { get; }

    public int FromDimensionId { get; }

    public int ToDimensionId { get; }

    public string FieldName { get; }

    public object NewValue { get; }

    public string DomainSubTypeName { get; }

    public string EventSourceName { get; }

    /// <summary>
    /// The sub type goes after the site here, matching the stock branch of the consumption transfer
    /// key, whereas the non-transfer contract stock key places it before the site.
    /// </summary>
    public string DomainKey =>
        OverwritableObject.CreateDomainKey(
            MaterialTypedId.Id,
            MaterialTypedId.DomainTypeName,
            SiteId,
            DomainSubTypeName,
            FromDimensionId,
            ToDimensionId);
}
