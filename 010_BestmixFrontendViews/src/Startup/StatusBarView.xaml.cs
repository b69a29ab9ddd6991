using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Startup;

/// <summary>
/// StatusBarView: the status line at the bottom of the shell.
/// </summary>
public partial class StatusBarView : NorrorelUserControl
{
}
