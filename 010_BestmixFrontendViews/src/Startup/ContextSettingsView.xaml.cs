using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Startup;

/// <summary>
/// ContextSettingsView
/// </summary>
public partial class ContextSettingsView : NorrorelUserControl
{
}
