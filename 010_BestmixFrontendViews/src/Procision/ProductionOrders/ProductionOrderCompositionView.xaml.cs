using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.ProductionOrders;

/// <summary>
/// Interaction logic for ProductionOrderCompositionView.xaml
/// </summary>
public partial class ProductionOrderCompositionView : NorrorelUserControl
{
    public ProductionOrderCompositionView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
