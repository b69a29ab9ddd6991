/*
 * Carries a changed stock constraint value to subscribers, with every value set once in the
 * constructor. The sub-type is always the Stock sub-type name rather than a parameter.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

/// <summary>
/// Represents the event arguments when any value of any material stock constraint has been changed.
/// </summary>
public class GlobalMaterialStockConstraintValueChangedEventArgs : EventArgs
{
  public GlobalMaterialStockConstraintValueChangedEventArgs(NorrorelTypedId materialTypedId, bool isConcentrate, int siteId, int dimensionId, string fieldName, object newValue, string eventSourceName)
  {
    MaterialTypedId = materialTypedId;
    IsConcentrate = isConcentrate;
    SiteId = siteId;
    DimensionId = dimensionId;
    FieldName = fieldName;
    NewValue = newValue;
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
  /// The dimension joins the key only when it is nonzero. DimensionId 0 builds the key from id,
  /// type name, sub-type and site alone, while DimensionId 4 appends 4 after the site.
  /// </summary>
  public string DomainKey => DimensionId != 0
    ? OverwritableObject.CreateDomainKey(MaterialTypedId.Id, MaterialTypedId.DomainTypeName, DomainSubTypeName, SiteId, DimensionId)
    : OverwritableObject.CreateDomainKey(MaterialTypedId.Id, MaterialTypedId.DomainTypeName, DomainSubTypeName, SiteId);

}
