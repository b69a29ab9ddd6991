using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessingPerf.FormulaNutrientDeviation;

/// <summary>
/// Interaction logic for RecipeNutrientDeviationDataView.xaml
/// </summary>
public partial class RecipeNutrientDeviationDataView : NorrorelUserControl
{
    public RecipeNutrientDeviationDataView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
