using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.Query;

/// <summary>
/// Interaction logic for SaveQueryDefinitionView.xaml
/// </summary>
public partial class SaveQueryDefinitionView : NorrorelUserControl
{
    public SaveQueryDefinitionView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
