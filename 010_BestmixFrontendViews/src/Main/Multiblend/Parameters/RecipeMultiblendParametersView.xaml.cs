using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Multiblend.Parameters;

/// <summary>
/// Interaction logic for RecipeMultiblendParametersView.xaml
/// </summary>
public partial class RecipeMultiblendParametersView : NorrorelUserControl
{
    public RecipeMultiblendParametersView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
