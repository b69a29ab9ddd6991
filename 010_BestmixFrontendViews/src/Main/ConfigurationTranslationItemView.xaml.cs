using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main;

/// <summary>
/// Interaction logic for ConfigurationTranslationItemView.xaml
/// </summary>
public partial class ConfigurationTranslationItemView : NorrorelUserControl
{
    public ConfigurationTranslationItemView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
