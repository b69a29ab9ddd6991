using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management;

/// <summary>
/// UserSettingsProfileRestoreView: the restore part of the user settings dialog (profile choice,
/// setting categories, restore button).
/// </summary>
public partial class UserSettingsProfileRestoreView : NorrorelUserControl
{
}
