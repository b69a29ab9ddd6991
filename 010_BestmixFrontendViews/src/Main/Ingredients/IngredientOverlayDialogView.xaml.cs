/*
 * Code-behind for IngredientOverlayDialogView; all visuals come from XAML loaded in the
 * constructor.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Ingredients;

/// <summary>
/// Interaction logic for IngredientOverlayDialogView.xaml
/// </summary>
public partial class IngredientOverlayDialogView : NorrorelUserControl
{
    public IngredientOverlayDialogView()
    {
        // Generated method that creates the markup's visual tree.
        InitializeComponent();
    }
}
