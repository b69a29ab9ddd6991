using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.ProductionOrders;

/// <summary>
/// Interaction logic for ProductionOrderParameterView.xaml
/// </summary>
public partial class ProductionOrderParameterView : NorrorelUserControl
{
    public ProductionOrderParameterView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
