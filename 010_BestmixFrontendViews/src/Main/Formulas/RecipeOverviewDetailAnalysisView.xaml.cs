/*
 * Code-behind for RecipeOverviewDetailAnalysisView; the constructor's only step builds the
 * XAML-declared content.
 */
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas;

/// <summary>
/// Interaction logic for RecipeOverviewDetailAnalysisView.xaml
/// </summary>
public partial class RecipeOverviewDetailAnalysisView : NorrorelUserControl
{
    public RecipeOverviewDetailAnalysisView()
    {
        // Generated method creating and connecting the markup's elements.
        InitializeComponent();
    }
}
