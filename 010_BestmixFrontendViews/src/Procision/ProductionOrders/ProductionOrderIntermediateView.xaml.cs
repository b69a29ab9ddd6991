/*
 * Code-behind of a NorrorelUserControl; the constructor only loads the element tree from its XAML.
 */
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.ProductionOrders;

/// <summary>
/// Interaction logic for ProductionOrderIntermediateView.xaml
/// </summary>
public partial class ProductionOrderIntermediateView : NorrorelUserControl
{
    public ProductionOrderIntermediateView()
    {
        // Needed for any content.
        InitializeComponent();
    }
}
