using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Multiblend.Materials;

/// <summary>
/// Interaction logic for RecipeMultiblendMaterialsView.xaml
/// </summary>
public partial class RecipeMultiblendMaterialsView : NorrorelUserControl
{
    public RecipeMultiblendMaterialsView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
