/*
 * WPF view class for RecipeMultiblendChangeNutrientConstraintsView, a NorrorelUserControl whose
 * constructor only loads the matching XAML markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessing.Multiblend;

/// <summary>
/// Interaction logic for RecipeMultiblendChangeNutrientConstraintsView.xaml
/// </summary>
public partial class RecipeMultiblendChangeNutrientConstraintsView : NorrorelUserControl
{
    public RecipeMultiblendChangeNutrientConstraintsView()
    {
        // Named elements from the markup exist only once this has returned.
        InitializeComponent();
    }
}
