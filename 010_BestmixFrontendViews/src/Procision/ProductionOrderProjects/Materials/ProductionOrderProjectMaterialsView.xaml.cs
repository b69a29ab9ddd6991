using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.ProductionOrderProjects.Materials;

/// <summary>
/// Interaction logic for ProductionOrderProjectMaterialsView.xaml
/// </summary>
public partial class ProductionOrderProjectMaterialsView : NorrorelUserControl
{
    public ProductionOrderProjectMaterialsView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
