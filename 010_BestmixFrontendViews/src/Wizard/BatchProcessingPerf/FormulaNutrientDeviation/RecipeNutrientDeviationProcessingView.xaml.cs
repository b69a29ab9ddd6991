/*
 * WPF view class for RecipeNutrientDeviationProcessingView; the constructor just loads the
 * matching XAML markup, adding no logic.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessingPerf.FormulaNutrientDeviation;

/// <summary>
/// Interaction logic for RecipeNutrientDeviationProcessingView.xaml
/// </summary>
public partial class RecipeNutrientDeviationProcessingView : NorrorelUserControl
{
    public RecipeNutrientDeviationProcessingView()
    {
        // Named elements from the markup are unset until this returns.
        InitializeComponent();
    }
}
