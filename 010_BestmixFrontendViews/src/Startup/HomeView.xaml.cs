using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Startup;

/// <summary>
/// HomeView: the dashboard tab of the shell.
/// </summary>
public partial class HomeView : NorrorelUserControl
{
}
