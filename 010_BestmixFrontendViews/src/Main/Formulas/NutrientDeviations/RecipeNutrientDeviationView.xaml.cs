/*
 * Code-behind for RecipeNutrientDeviationView; all visuals come from XAML loaded in the
 * constructor.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas.NutrientDeviations;

/// <summary>
/// Interaction logic for RecipeNutrientDeviationView.xaml
/// </summary>
public partial class RecipeNutrientDeviationView : NorrorelUserControl
{
    public RecipeNutrientDeviationView()
    {
        // Any constructor code added later belongs after this call.
        InitializeComponent();
    }
}
