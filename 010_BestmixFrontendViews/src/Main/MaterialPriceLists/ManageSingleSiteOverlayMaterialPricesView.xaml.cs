/*
 * Partial NorrorelUserControl whose only job is to instantiate the content declared in its XAML
 * file.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.MaterialPriceLists;

/// <summary>
/// Interaction logic for ManageSingleSiteOverlayMaterialPricesView.xaml
/// </summary>
public partial class ManageSingleSiteOverlayMaterialPricesView : NorrorelUserControl
{
    public ManageSingleSiteOverlayMaterialPricesView()
    {
        // Fills in the named-element fields too.
        InitializeComponent();
    }
}
