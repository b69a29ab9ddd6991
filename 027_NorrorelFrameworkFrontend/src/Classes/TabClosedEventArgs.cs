using System;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;

namespace Norrorel.Framework.Frontend.Classes;

/// <summary>
/// Raised by the tab manager after a tab's view model was closed.
/// </summary>
public class TabClosedEventArgs(INorrorelViewModel viewModel) : EventArgs
{
    public INorrorelViewModel ViewModel { get; } = viewModel;
}
