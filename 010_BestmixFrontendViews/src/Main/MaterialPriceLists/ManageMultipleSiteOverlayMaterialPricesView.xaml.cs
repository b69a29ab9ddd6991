/*
 * User control code-behind for a WPF view; layout, bindings and commands, if any, live in the
 * XAML, not here.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.MaterialPriceLists;

/// <summary>
/// Interaction logic for ManageMultipleSiteOverlayMaterialPricesView.xaml
/// </summary>
public partial class ManageMultipleSiteOverlayMaterialPricesView : NorrorelUserControl
{
    public ManageMultipleSiteOverlayMaterialPricesView()
    {
        // Loads that markup.
        InitializeComponent();
    }
}
