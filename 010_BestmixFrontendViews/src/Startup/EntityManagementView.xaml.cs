using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Startup;

/// <summary>
/// EntityManagementView: one work area of the shell (navigation on the left, its tabs on the right).
/// </summary>
public partial class EntityManagementView : NorrorelUserControl
{
}
