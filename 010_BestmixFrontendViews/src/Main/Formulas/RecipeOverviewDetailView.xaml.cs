/*
 * Code-behind for RecipeOverviewDetailView; all visuals come from XAML loaded here.
 */
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas;

/// <summary>
/// Interaction logic for RecipeOverviewDetailView.xaml
/// </summary>
public partial class RecipeOverviewDetailView : NorrorelUserControl
{
    public RecipeOverviewDetailView()
    {
        // Later constructor code must follow this call.
        InitializeComponent();
    }
}
