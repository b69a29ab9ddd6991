/*
 * Code-behind for a NorrorelUserControl; the constructor only builds the element tree declared in
 * its markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.ProductionOrders.Controls.NutrientControl;

/// <summary>
/// Interaction logic for ProductionOrderNutrientControlConsolidatedLotCompositionView.xaml
/// </summary>
public partial class ProductionOrderNutrientControlConsolidatedLotCompositionView : NorrorelUserControl
{
    public ProductionOrderNutrientControlConsolidatedLotCompositionView()
    {
        // Without this call the control stays empty.
        InitializeComponent();
    }
}
