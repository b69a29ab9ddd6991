/*
 * Code-behind carrying no state or handlers; constructing it simply builds the visual tree from
 * the matching XAML.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.MaterialPriceLists;

/// <summary>
/// Interaction logic for ManageSingleCustomerOverlayMaterialPricesView.xaml
/// </summary>
public partial class ManageSingleCustomerOverlayMaterialPricesView : NorrorelUserControl
{
    public ManageSingleCustomerOverlayMaterialPricesView()
    {
        // Keep any added element access after this call.
        InitializeComponent();
    }
}
