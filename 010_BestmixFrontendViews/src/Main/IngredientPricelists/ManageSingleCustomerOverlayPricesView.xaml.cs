/*
 * Code-behind for ManageSingleCustomerOverlayPricesView; all visuals come from XAML loaded in the
 * constructor.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.IngredientPricelists;

/// <summary>
/// Interaction logic for ManageSingleCustomerOverlayPricesView.xaml
/// </summary>
public partial class ManageSingleCustomerOverlayPricesView : NorrorelUserControl
{
    public ManageSingleCustomerOverlayPricesView()
    {
        // Any later constructor code must come after this call.
        InitializeComponent();
    }
}
