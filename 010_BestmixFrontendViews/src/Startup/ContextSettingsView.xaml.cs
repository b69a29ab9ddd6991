using Norrorel.Framework.Frontend.WpfControls.Controls;
using System.Windows;
using Bestmix.Frontend.ViewModels.Startup;

namespace Bestmix.Frontend.Views.Startup;

/// <summary>
/// ContextSettingsView
/// </summary>
public partial class ContextSettingsView : NorrorelUserControl
{
    // The user settings button opens its flyout through the flyout's OpenCommand; the view model
    // enables the flyout again on each opening.
    private void UserSettings_Click(object sender, RoutedEventArgs e)
    {
        (DataContext as ContextSettingsViewModel)?.OnOpeningUserSettings();
    }
}
