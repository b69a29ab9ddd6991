using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Ingredients;

/// <summary>
/// Interaction logic for IngredientCreateDialogView.xaml
/// </summary>
public partial class IngredientCreateDialogView : NorrorelUserControl
{
    public IngredientCreateDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
