using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Ingredients;

/// <summary>
/// Interaction logic for IngredientGeneralView.xaml
/// </summary>
public partial class IngredientGeneralView : NorrorelUserControl
{
    public IngredientGeneralView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
