/*
 * Code-behind for RecipeChangeCompositionProportionallyDialogView, a NorrorelUserControl whose
 * constructor only loads its XAML markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas;

/// <summary>
/// Interaction logic for RecipeChangeCompositionProportionallyDialogView.xaml
/// </summary>
public partial class RecipeChangeCompositionProportionallyDialogView : NorrorelUserControl
{
    public RecipeChangeCompositionProportionallyDialogView()
    {
        // Without this call none of the markup's elements are created.
        InitializeComponent();
    }
}
