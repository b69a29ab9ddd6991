using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas;

/// <summary>
/// Interaction logic for RecipeOverviewView.xaml
/// </summary>
public partial class RecipeOverviewView : NorrorelUserControl
{
    public RecipeOverviewView()
    {
        InitializeComponent();
    }
}
