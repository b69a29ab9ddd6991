/*
 * Holds one ingredient and nutrient pairing with old and new values, difference fields and overlay
 * labels; it has no logic, and its setters raise change notifications for bound views.
 */
using Bestmix.Domain.ListObjects;
using PropertyChanged;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientAnalysis;

[AddINotifyPropertyChangedInterface]
public class EquationPreviewDto
{
  public ListIngredient Ingredient { get; set; }
  public int NutrientId { get; set; }
  public string? NutrientDescription { get; set; }
  public string? Unit { get; set; }
  public int UnitSystemId { get; set; }
  public int NumberOfDecimals { get; set; }
  /// <summary>
  /// Nullable, so an absent value stays distinct from zero.
  /// </summary>
  public double? OldValue { get; set; }
  public double? NewValue { get; set; }
  public double? Difference { get; set; }
  public double? DiffPercent { get; set; }
  public string? OverlayCustomer { get; set; }
  public string? OverlaySite { get; set; }
}
