using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.ProductionOrderProjects.ProductionOrders;

/// <summary>
/// Interaction logic for ProductionOrderProjectExtraInformationView.xaml
/// </summary>
public partial class ProductionOrderProjectExtraInformationView : NorrorelUserControl
{
    public ProductionOrderProjectExtraInformationView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
