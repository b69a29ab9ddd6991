using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas;

/// <summary>
/// Interaction logic for ServingCreateNewView.xaml
/// </summary>
public partial class ServingCreateNewView : NorrorelUserControl
{
    public ServingCreateNewView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
