/*
 * WPF view class for RecipeChangeNutrientConstraintsProcessingView, a NorrorelUserControl whose
 * constructor only loads its paired XAML markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessingPerf.FormulaNutrientConstraints;

/// <summary>
/// Interaction logic for RecipeChangeNutrientConstraintsProcessingView.xaml
/// </summary>
public partial class RecipeChangeNutrientConstraintsProcessingView : NorrorelUserControl
{
    public RecipeChangeNutrientConstraintsProcessingView()
    {
        // Any code that touches named XAML elements must be placed after this call.
        InitializeComponent();
    }
}
