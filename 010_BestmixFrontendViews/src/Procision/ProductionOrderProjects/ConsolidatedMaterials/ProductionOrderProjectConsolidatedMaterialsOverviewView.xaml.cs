/*
 * WPF user control on NorrorelUserControl whose only code loads the element tree declared in its
 * XAML.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.ProductionOrderProjects.ConsolidatedMaterials;

/// <summary>
/// Interaction logic for ProductionOrderProjectConsolidatedMaterialsOverviewView.xaml
/// </summary>
public partial class ProductionOrderProjectConsolidatedMaterialsOverviewView : NorrorelUserControl
{
    public ProductionOrderProjectConsolidatedMaterialsOverviewView()
    {
        // Omitting this leaves the control without content.
        InitializeComponent();
    }
}
