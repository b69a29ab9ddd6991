using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Multiblend.Parameters;

/// <summary>
/// Interaction logic for MultiblendParametersSettingsControlView.xaml
/// </summary>
public partial class MultiblendParametersSettingsControlView : NorrorelUserControl
{
    public MultiblendParametersSettingsControlView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
