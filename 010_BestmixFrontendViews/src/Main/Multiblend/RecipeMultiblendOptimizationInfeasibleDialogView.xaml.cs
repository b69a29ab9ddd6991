using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Multiblend;

/// <summary>
/// Interaction logic for RecipeMultiblendOptimizationInfeasibleDialogView.xaml
/// </summary>
public partial class RecipeMultiblendOptimizationInfeasibleDialogView : NorrorelUserControl
{
    public RecipeMultiblendOptimizationInfeasibleDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
