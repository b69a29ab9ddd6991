/*
 * Code-behind for IngredientPricelistEditView; its constructor only loads the control's XAML
 * markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.IngredientPricelists;

/// <summary>
/// Interaction logic for IngredientPricelistEditView.xaml
/// </summary>
public partial class IngredientPricelistEditView : NorrorelUserControl
{
    public IngredientPricelistEditView()
    {
        // Without this call the markup content is never built.
        InitializeComponent();
    }
}
