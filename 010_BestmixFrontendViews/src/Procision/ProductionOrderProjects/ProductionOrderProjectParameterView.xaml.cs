using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.ProductionOrderProjects;

/// <summary>
/// Interaction logic for ProductionOrderProjectParameterView.xaml
/// </summary>
public partial class ProductionOrderProjectParameterView : NorrorelUserControl
{
    public ProductionOrderProjectParameterView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
