/*
 * Code-behind for a NorrorelUserControl; its constructor does nothing beyond loading the
 * XAML-declared content.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.ProductionOrderProjects.ConsolidatedMaterials;

/// <summary>
/// Interaction logic for ProductionOrderProjectConsolidatedMaterialsDetailView.xaml
/// </summary>
public partial class ProductionOrderProjectConsolidatedMaterialsDetailView : NorrorelUserControl
{
    /// <summary>
    /// Public and parameterless, so markup can instantiate the control.
    /// </summary>
    public ProductionOrderProjectConsolidatedMaterialsDetailView()
    {
        InitializeComponent();
    }
}
