using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Multiblend;

/// <summary>
/// Interaction logic for RecipeMultiblendSelectedFormulaToggleViewControlView.xaml
/// </summary>
public partial class RecipeMultiblendSelectedFormulaToggleViewControlView : NorrorelUserControl
{
    public RecipeMultiblendSelectedFormulaToggleViewControlView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
