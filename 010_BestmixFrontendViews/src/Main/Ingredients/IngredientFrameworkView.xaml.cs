/*
 * Code-behind for IngredientFrameworkView, a NorrorelUserControl with no members beyond its
 * constructor.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Ingredients;

/// <summary>
/// Interaction logic for IngredientFrameworkView.xaml
/// </summary>
public partial class IngredientFrameworkView : NorrorelUserControl
{
    public IngredientFrameworkView()
    {
        // Generated from the XAML; creates the element tree.
        InitializeComponent();
    }
}
