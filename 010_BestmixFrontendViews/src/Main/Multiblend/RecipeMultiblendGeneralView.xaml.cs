using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Multiblend;

/// <summary>
/// Interaction logic for RecipeMultiblendGeneralView.xaml
/// </summary>
public partial class RecipeMultiblendGeneralView : NorrorelUserControl
{
    public RecipeMultiblendGeneralView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
