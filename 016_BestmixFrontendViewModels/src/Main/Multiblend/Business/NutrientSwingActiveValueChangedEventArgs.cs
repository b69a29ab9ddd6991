using Norrorel.Framework.Core;
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Business;


/// <summary>
/// Represents the event arguments when any value of any nutrient constraint has been changed.
/// </summary>
public class NutrientSwingActiveValueChangedEventArgs : EventArgs
{
  /// <summary>
  /// The main formula id must not be null; the nutrient is given by a plain int id.
  /// </summary>
  public NutrientSwingActiveValueChangedEventArgs(NorrorelTypedId mainFormulaTypedId, int nutrientId)
  {
    MainFormulaTypedId = mainFormulaTypedId ?? throw new ArgumentNullException("mainFormulaTypedId");
    NutrientId = nutrientId;
  }

  public NorrorelTypedId MainFormulaTypedId { get; }
  public int NutrientId { get; }
}
