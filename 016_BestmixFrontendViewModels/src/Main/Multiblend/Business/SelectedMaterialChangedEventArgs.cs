using Norrorel.Framework.Core;
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

/// <summary>
/// Represents the event arguments when a material has been selected in the formula material view.
/// </summary>
public class SelectedMaterialChangedEventArgs : EventArgs
{
  /// <summary>
  /// The concentrate flag goes with the material id, as in the constraint events.
  /// </summary>
  public SelectedMaterialChangedEventArgs(NorrorelTypedId materialTypedId, bool isConcentrate = false)
  {
    MaterialTypedId = materialTypedId;
    IsConcentrate = isConcentrate;
  }

  public NorrorelTypedId MaterialTypedId { get; }
  public bool IsConcentrate { get; }
}
