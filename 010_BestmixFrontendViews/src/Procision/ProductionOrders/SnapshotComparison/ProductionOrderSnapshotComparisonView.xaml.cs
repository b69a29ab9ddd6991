using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.ProductionOrders.SnapshotComparison;

/// <summary>
/// Interaction logic for ProductionOrderSnapshotComparisonView.xaml
/// </summary>
public partial class ProductionOrderSnapshotComparisonView : NorrorelUserControl
{
    public ProductionOrderSnapshotComparisonView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
