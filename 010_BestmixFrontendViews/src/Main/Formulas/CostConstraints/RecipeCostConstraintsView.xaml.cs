using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas.CostConstraints;

/// <summary>
/// Interaction logic for RecipeCostConstraintsView.xaml
/// </summary>
public partial class RecipeCostConstraintsView : NorrorelUserControl
{
    public RecipeCostConstraintsView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
