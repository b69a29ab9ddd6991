using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Multiblend;

/// <summary>
/// Interaction logic for RecipeMultiblendSelectedFormulaControlView.xaml
/// </summary>
public partial class RecipeMultiblendSelectedFormulaControlView : NorrorelUserControl
{
    public RecipeMultiblendSelectedFormulaControlView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
