using Norrorel.Framework.Frontend.Interfaces.ViewModels;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

/// <summary>
/// Is this a pop out window ?
/// </summary>
public interface ICanPopOut
{
    /// <summary>
    /// True while the screen is in its own window instead of a tab.
    /// </summary>
    bool IsPoppedOut { get; }

    /// <summary>
    /// Converts the viewmodel into a poppedout window
    /// </summary>
    IPoppedOutContainerViewModel PopOut();

    /// <summary>
    /// Takes the viewmodel in a pop out window and restores it to a tab
    /// </summary>
    void PopIn();

    /// <summary>
    /// True once the screen has been closed.
    /// </summary>
    bool IsClosed { get; }
}
