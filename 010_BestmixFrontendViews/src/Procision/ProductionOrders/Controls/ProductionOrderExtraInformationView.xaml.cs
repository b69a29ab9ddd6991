using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.ProductionOrders.Controls;

/// <summary>
/// Interaction logic for ProductionOrderExtraInformationView.xaml
/// </summary>
public partial class ProductionOrderExtraInformationView : NorrorelUserControl
{
    public ProductionOrderExtraInformationView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
