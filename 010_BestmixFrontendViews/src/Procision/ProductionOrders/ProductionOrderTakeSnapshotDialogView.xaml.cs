using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.ProductionOrders;

/// <summary>
/// Interaction logic for ProductionOrderTakeSnapshotDialogView.xaml
/// </summary>
public partial class ProductionOrderTakeSnapshotDialogView : NorrorelUserControl
{
    public ProductionOrderTakeSnapshotDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
