/*
 * Code-behind for RecipeOverviewDetailCompositionView, a NorrorelUserControl whose constructor
 * only loads its markup.
 */
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas;

/// <summary>
/// Interaction logic for RecipeOverviewDetailCompositionView.xaml
/// </summary>
public partial class RecipeOverviewDetailCompositionView : NorrorelUserControl
{
    public RecipeOverviewDetailCompositionView()
    {
        // Without this call the XAML content never exists.
        InitializeComponent();
    }
}
