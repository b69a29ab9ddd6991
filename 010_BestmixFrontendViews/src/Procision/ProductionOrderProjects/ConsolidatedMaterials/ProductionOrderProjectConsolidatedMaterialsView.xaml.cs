using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.ProductionOrderProjects.ConsolidatedMaterials;

/// <summary>
/// Interaction logic for ProductionOrderProjectConsolidatedMaterialsView.xaml
/// </summary>
public partial class ProductionOrderProjectConsolidatedMaterialsView : NorrorelUserControl
{
    public ProductionOrderProjectConsolidatedMaterialsView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
