using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Ingredients;

/// <summary>
/// Interaction logic for IngredientEditView.xaml
/// </summary>
public partial class IngredientEditView : NorrorelUserControl
{
    public IngredientEditView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
