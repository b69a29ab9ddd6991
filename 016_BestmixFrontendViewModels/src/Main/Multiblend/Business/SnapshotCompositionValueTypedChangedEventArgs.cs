namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

/// <summary>
/// Represents the event arguments when snapshot composition value has been changed.
/// </summary>
public class SnapshotCompositionValueTypedChangedEventArgs : EventArgs
{
  /// <summary>
  /// Only the name of the new composition value type is passed.
  /// </summary>
  public SnapshotCompositionValueTypedChangedEventArgs(string compositionValueTypeName)
  {
    CompositionValueTypeName = compositionValueTypeName;
  }

  public string CompositionValueTypeName { get; }
}
