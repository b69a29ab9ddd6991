/*
 * Payload for an edited consumption transfer constraint of a material moving between two
 * dimensions at one site, with a transfer type name. DomainKey picks between two key shapes based
 * on whether the transfer type is a stock type. Both dimension ids are always part of the key,
 * even when zero.
 */
using System;
using Norrorel.Framework.Core;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

public class GlobalMaterialConsumptionTransferConstraintValueChangedEventArgs : EventArgs
{
    public GlobalMaterialConsumptionTransferConstraintValueChangedEventArgs(
        NorrorelTypedId materialTypedId,
        bool isConcentrate,
        string transferTypeName,
        int siteId,
        int fromDimensionId,
        int toDimensionId,
        string fieldName,
        object newValue,
        string eventSourceName)
    {
        MaterialTypedId = materialTypedId;
        IsConcentrate = isConcentrate;
        TransferTypeName = transferTypeName;
        SiteId = siteId;
        FromDimensionId = fromDimensionId;
        ToDimensionId = toDimensionId;
        FieldName = fieldName;
        NewValue = newValue;
        EventSourceName = eventSourceName;
    }

    public NorrorelTypedId MaterialTypedId { get; }

    public bool IsConcentrate { get; }

    public string TransferTypeName { get; }

    public int SiteId { get; }

    public int FromDimensionId { get; }

    public int ToDimensionId { get; }

    public string FieldName { get; }

    public object NewValue { get; }

    public string EventSourceName { get; }

    public string DomainKey
    {
        get
        {
            // Stock-type transfers get a stock sub type inserted into the key between the site and
            // the dimensions.
            if (Bestmix.Domain.NorrorelEnums.MultiblendTransferType.IsStock(TransferTypeName))
            {
                // Only an exact match with the Stock transfer type name maps to the Stock sub
                // type. Every other stock-type name maps to Contract.
                var dbSubType = TransferTypeName == Bestmix.Domain.NorrorelEnums.MultiblendTransferType.Stock.Name
                    ? Bestmix.Domain.NorrorelEnums.BestmixStockSubType.Stock.Name
                    : Bestmix.Domain.NorrorelEnums.BestmixStockSubType.Contract.Name;
                return OverwritableObject.CreateDomainKey(MaterialTypedId.Id, MaterialTypedId.DomainTypeName, SiteId, dbSubType, FromDimensionId, ToDimensionId);
            }

            // Non-stock transfers use a five-part key with no sub type: material id, domain type
            // name, site, from dimension and to dimension.
            return OverwritableObject.CreateDomainKey(MaterialTypedId.Id, MaterialTypedId.DomainTypeName, SiteId, FromDimensionId, ToDimensionId);
        }
    }
}
