using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.ProductionOrderProjects;

/// <summary>
/// Interaction logic for ProductionOrderProjectGeneralView.xaml
/// </summary>
public partial class ProductionOrderProjectGeneralView : NorrorelUserControl
{
    public ProductionOrderProjectGeneralView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
