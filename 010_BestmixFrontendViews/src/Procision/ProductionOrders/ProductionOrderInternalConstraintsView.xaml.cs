using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.ProductionOrders;

/// <summary>
/// Interaction logic for ProductionOrderInternalConstraintsView.xaml
/// </summary>
public partial class ProductionOrderInternalConstraintsView : NorrorelUserControl
{
    public ProductionOrderInternalConstraintsView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
