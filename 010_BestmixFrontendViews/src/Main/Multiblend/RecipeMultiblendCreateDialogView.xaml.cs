using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Multiblend;

/// <summary>
/// Interaction logic for RecipeMultiblendCreateDialogView.xaml
/// </summary>
public partial class RecipeMultiblendCreateDialogView : NorrorelUserControl
{
    public RecipeMultiblendCreateDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
