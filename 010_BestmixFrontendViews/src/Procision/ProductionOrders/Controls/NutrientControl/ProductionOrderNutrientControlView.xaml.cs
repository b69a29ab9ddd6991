using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.ProductionOrders.Controls.NutrientControl;

/// <summary>
/// Interaction logic for ProductionOrderNutrientControlView.xaml
/// </summary>
public partial class ProductionOrderNutrientControlView : NorrorelUserControl
{
    public ProductionOrderNutrientControlView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
