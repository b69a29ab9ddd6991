using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management;

/// <summary>
/// Interaction logic for UserSettingsTableEditView.xaml
/// </summary>
public partial class UserSettingsTableEditView : NorrorelUserControl
{
    public UserSettingsTableEditView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
