namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

/// <summary>
/// A screen that is closed by its own flow: the ribbon gets no close or save-and-close button
/// for it.
/// </summary>
public interface ICannotCloseViaRibbon
{
}
