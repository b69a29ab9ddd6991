/*
 * Code-behind for CompareIngredientView; its constructor only builds the XAML-declared content.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Ingredients.CompareIngredient;

/// <summary>
/// Interaction logic for CompareIngredientView.xaml
/// </summary>
public partial class CompareIngredientView : NorrorelUserControl
{
    public CompareIngredientView()
    {
        // Generated method that creates the markup's visual tree.
        InitializeComponent();
    }
}
