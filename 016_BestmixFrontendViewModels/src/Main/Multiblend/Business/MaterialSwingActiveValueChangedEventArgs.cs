using Norrorel.Framework.Core;
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

/// <summary>
/// Represents the event arguments when any value of any material constraint has been changed.
/// </summary>
public class MaterialSwingActiveValueChangedEventArgs : EventArgs
{
  /// <summary>
  /// Only the main formula id is checked for null; a null material id is accepted.
  /// </summary>
  public MaterialSwingActiveValueChangedEventArgs(NorrorelTypedId mainFormulaTypedId, NorrorelTypedId materialTypedId)
  {
    MainFormulaTypedId = mainFormulaTypedId ?? throw new ArgumentNullException("mainFormulaTypedId");
    MaterialTypedId = materialTypedId;
  }

  public NorrorelTypedId MainFormulaTypedId { get; }
  public NorrorelTypedId MaterialTypedId { get; }
}
