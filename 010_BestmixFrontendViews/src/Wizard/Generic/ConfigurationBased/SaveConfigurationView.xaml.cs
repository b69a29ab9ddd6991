using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.Generic.ConfigurationBased;

/// <summary>
/// Interaction logic for SaveConfigurationView.xaml
/// </summary>
public partial class SaveConfigurationView : NorrorelUserControl
{
    public SaveConfigurationView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
