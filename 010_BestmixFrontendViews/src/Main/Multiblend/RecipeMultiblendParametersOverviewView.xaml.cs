/*
 * Bare code-behind for a XAML view derived from NorrorelUserControl, with construction as its only
 * behavior.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Multiblend;

/// <summary>
/// Interaction logic for RecipeMultiblendParametersOverviewView.xaml
/// </summary>
public partial class RecipeMultiblendParametersOverviewView : NorrorelUserControl
{
    public RecipeMultiblendParametersOverviewView()
    {
        // Runs the generated markup load.
        InitializeComponent();
    }
}
