using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main;

/// <summary>
/// Interaction logic for ConfigurationCrossReferenceTableView.xaml
/// </summary>
public partial class ConfigurationCrossReferenceTableView : NorrorelUserControl
{
    public ConfigurationCrossReferenceTableView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
