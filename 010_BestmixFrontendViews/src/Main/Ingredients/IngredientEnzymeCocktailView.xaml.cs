/*
 * Code-behind for IngredientEnzymeCocktailView; the constructor's only step loads the
 * XAML-declared content.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Ingredients;

/// <summary>
/// Interaction logic for IngredientEnzymeCocktailView.xaml
/// </summary>
public partial class IngredientEnzymeCocktailView : NorrorelUserControl
{
    public IngredientEnzymeCocktailView()
    {
        // Creates the visual content declared in markup before use.
        InitializeComponent();
    }
}
