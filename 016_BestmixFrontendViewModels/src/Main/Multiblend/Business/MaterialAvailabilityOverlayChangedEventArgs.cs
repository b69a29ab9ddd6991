using System;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

/// <summary>
/// Represents the event arguments when availability of materials should be recalculated.
/// </summary>
public class MaterialAvailabilityOverlayChangedEventArgs : EventArgs
{
  // NOTE: Currently we do not need other information than what took place before calling this event
  public MaterialAvailabilityOverlayChangedEventArgs()
  {
  }

}
