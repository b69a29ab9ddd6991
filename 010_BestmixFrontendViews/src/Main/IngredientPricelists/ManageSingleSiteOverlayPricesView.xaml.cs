/*
 * Code-behind for ManageSingleSiteOverlayPricesView, a NorrorelUserControl with no members beyond
 * its constructor.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.IngredientPricelists;

/// <summary>
/// Interaction logic for ManageSingleSiteOverlayPricesView.xaml
/// </summary>
public partial class ManageSingleSiteOverlayPricesView : NorrorelUserControl
{
    public ManageSingleSiteOverlayPricesView()
    {
        // Loads the XAML; named elements exist only once this returns.
        InitializeComponent();
    }
}
