using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Ingredients;

/// <summary>
/// Interaction logic for IngredientIntermediateView.xaml
/// </summary>
public partial class IngredientIntermediateView : NorrorelUserControl
{
    public IngredientIntermediateView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
