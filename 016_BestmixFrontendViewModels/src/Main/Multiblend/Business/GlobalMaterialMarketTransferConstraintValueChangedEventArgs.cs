/*
 * Carries a changed market transfer constraint value to subscribers, with every value fixed at
 * construction. The material, site and from and to dimensions identify the constraint, and
 * FieldName and NewValue say what changed.
 */
using Norrorel.Framework.Core;
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
/// <summary>
/// Represents the event arguments when any value of any material market transfer constraint has been changed.
/// </summary>
public class GlobalMaterialMarketTransferConstraintValueChangedEventArgs : EventArgs
{
  public GlobalMaterialMarketTransferConstraintValueChangedEventArgs(NorrorelTypedId materialTypedId, bool isConcentrate, int siteId, int fromDimensionId, int toDimensionId, string fieldName, object newValue, string eventSourceName)
  {
    MaterialTypedId = materialTypedId;
    IsConcentrate = isConcentrate;
    SiteId = siteId;
    FromDimensionId = fromDimensionId;
    ToDimensionId = toDimensionId;
    FieldName = fieldName;
    NewValue = newValue;
    EventSourceName = eventSourceName;
  }

  public NorrorelTypedId MaterialTypedId { get; }
  public bool IsConcentrate { get; }
  public int SiteId { get; }
  public int FromDimensionId { get; }
  public int ToDimensionId { get; }
  public string FieldName { get; }
  public object NewValue { get; }
  public string EventSourceName { get; }
  /// <summary>
  /// The key is rebuilt on each read from the material id, domain type name, site and both
  /// dimensions; unlike the stock transfer key, it has no sub-type part.
  /// </summary>
  public string DomainKey => OverwritableObject.CreateDomainKey(MaterialTypedId.Id, MaterialTypedId.DomainTypeName, SiteId, FromDimensionId, ToDimensionId);

}
