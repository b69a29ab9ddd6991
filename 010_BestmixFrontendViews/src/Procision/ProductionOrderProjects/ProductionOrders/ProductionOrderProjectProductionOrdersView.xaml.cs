using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.ProductionOrderProjects.ProductionOrders;

/// <summary>
/// Interaction logic for ProductionOrderProjectProductionOrdersView.xaml
/// </summary>
public partial class ProductionOrderProjectProductionOrdersView : NorrorelUserControl
{
    public ProductionOrderProjectProductionOrdersView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
