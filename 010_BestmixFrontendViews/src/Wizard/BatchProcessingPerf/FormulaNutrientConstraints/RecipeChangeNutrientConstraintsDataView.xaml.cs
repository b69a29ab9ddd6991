using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessingPerf.FormulaNutrientConstraints;

/// <summary>
/// Interaction logic for RecipeChangeNutrientConstraintsDataView.xaml
/// </summary>
public partial class RecipeChangeNutrientConstraintsDataView : NorrorelUserControl
{
    public RecipeChangeNutrientConstraintsDataView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
