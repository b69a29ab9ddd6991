using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.ProductionOrderProjects;

/// <summary>
/// Interaction logic for ProductionOrderProjectEditView.xaml
/// </summary>
public partial class ProductionOrderProjectEditView : NorrorelUserControl
{
    public ProductionOrderProjectEditView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
