/*
 * Code-behind for IngredientGhsView; its constructor only loads the control's XAML markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Ingredients;

/// <summary>
/// Interaction logic for IngredientGhsView.xaml
/// </summary>
public partial class IngredientGhsView : NorrorelUserControl
{
    public IngredientGhsView()
    {
        // Creates the elements the markup declares.
        InitializeComponent();
    }
}
