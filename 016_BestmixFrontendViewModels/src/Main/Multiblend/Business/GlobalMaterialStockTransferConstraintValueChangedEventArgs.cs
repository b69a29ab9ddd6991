/*
 * Carries a changed stock transfer constraint value to subscribers, with every value fixed at
 * construction. The sub-type is always set to the Stock sub-type name.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

/// <summary>
/// Represents the event arguments when any value of any material stock transfer constraint has been changed.
/// </summary>
public class GlobalMaterialStockTransferConstraintValueChangedEventArgs : EventArgs
{
  public GlobalMaterialStockTransferConstraintValueChangedEventArgs(NorrorelTypedId materialTypedId, bool isConcentrate, int siteId, int fromDimensionId, int toDimensionId, string fieldName, object newValue, string eventSourceName)
  {
    MaterialTypedId = materialTypedId;
    IsConcentrate = isConcentrate;
    SiteId = siteId;
    FromDimensionId = fromDimensionId;
    ToDimensionId = toDimensionId;
    FieldName = fieldName;
    NewValue = newValue;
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
  /// Key parts follow the order material id, type name, site, sub-type, from dimension, to
  /// dimension, so here the site comes before the sub-type. Reordering the arguments changes the
  /// key produced.
  /// </summary>
  public string DomainKey => OverwritableObject.CreateDomainKey(MaterialTypedId.Id, MaterialTypedId.DomainTypeName, SiteId, DomainSubTypeName, FromDimensionId, ToDimensionId);

}
