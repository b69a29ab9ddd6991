/*
 * Code-behind for ManageMultipleSiteOverlayPricesView, a NorrorelUserControl whose constructor
 * only builds its XAML content.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.IngredientPricelists;

/// <summary>
/// Interaction logic for ManageMultipleSiteOverlayPricesView.xaml
/// </summary>
public partial class ManageMultipleSiteOverlayPricesView : NorrorelUserControl
{
    public ManageMultipleSiteOverlayPricesView()
    {
        // Generated from the XAML; creates and connects its elements.
        InitializeComponent();
    }
}
