/*
 * Code-behind of a NorrorelUserControl; its parameterless constructor only loads the XAML-declared
 * element tree.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.ProductionOrderProjects.ProductionOrders;

/// <summary>
/// Interaction logic for ProductionOrderProjectProductionOrdersOverviewView.xaml
/// </summary>
public partial class ProductionOrderProjectProductionOrdersOverviewView : NorrorelUserControl
{
    public ProductionOrderProjectProductionOrdersOverviewView()
    {
        // Skipping it leaves the control with no children.
        InitializeComponent();
    }
}
