using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.ProductionOrderProjects;

/// <summary>
/// Interaction logic for ProductionOrderProjectCreateDialogView.xaml
/// </summary>
public partial class ProductionOrderProjectCreateDialogView : NorrorelUserControl
{
    public ProductionOrderProjectCreateDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
