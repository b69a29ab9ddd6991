using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.ProductionOrderProjects.ProductionOrders.ProductionOrderDetail;

/// <summary>
/// Interaction logic for ProductionOrderProjectProductionOrderDetailView.xaml
/// </summary>
public partial class ProductionOrderProjectProductionOrderDetailView : NorrorelUserControl
{
    public ProductionOrderProjectProductionOrderDetailView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
